/*
 * Tests the script engine wrapper in three layers: a bare Context that parses and runs scripts
 * with proxy types registered by SetValue, the static descriptor parser that reads a theory's
 * header variables, and full custom theories started through JsProxiesTests.Start on a fresh App.
 * Script failures take two routes. Direct Execute, Evaluate and ParseScript calls throw, while
 * wrapped functions and theory ticks catch the failure and leave a message on Context.Error. Error
 * texts carry a 1-based line and column, and ForceStop ends a script running on another thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ExponentialIdle.Js;
using Jint;
using Jint.Runtime;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class JsEngineTests
    {
        [Fact]
        public void RunsScriptAndReadsTopLevelDeclarations()
        {
            var context = new Context();
            string logged = null;
            // MessageLogged receives the text of each log call from the script, so the logged
            // number 3 arrives as the string "3".
            context.MessageLogged = m => logged = m;
            // The type reference lets the script call new Vector3(...), and the expected values
            // show that + and * act on each component.
            context.SetValue("Vector3", context.CreateTypeReference(typeof(Vector3Proxy)));

            // Multiplication binds first, so (1, 2, 3) + (1, 1, 1) * 2 gives (3, 4, 5): x is 3 and
            // z is 5.
            context.Execute(context.ParseScript("const name = 'Test'; var v = new Vector3(1, 2, 3) + new Vector3(1, 1, 1) * 2; log(v.x);"));

            Assert.Equal("Test", context.GetValue("name").ToString());
            Assert.Equal(5d, ((Vector3Proxy)context.GetValue("v").ToObject()).z);
            // A name the script never declared reads back as undefined rather than throwing.
            Assert.True(context.GetValue("missing").IsUndefined());
            Assert.Equal("3", logged);
            Assert.True(context.GetStatementCount() > 0);
        }

        [Fact]
        public void ScriptErrorInWrappedFunctionIsKeptOnContext()
        {
            var context = new Context();
            context.Execute(context.ParseScript("function cond() {\n  return missing.x;\n}\nfunction progress() { return 'a'; }"));
            Func<bool> cond = null;
            Func<double> progress = null;
            // CreateFunc passes the wrapper to the setter callback instead of returning it. The
            // last argument is what the wrapper returns when the script fails, and the name
            // becomes the prefix of the message left on Error.
            FunctionCallHelper.CreateFunc<bool>(context, "unlockCondition", context.GetValue("cond").ToObject(), c => cond = c, () => false);
            FunctionCallHelper.CreateFunc<double>(context, "progress", context.GetValue("progress").ToObject(), c => progress = c, () => 0d);

            Assert.False(cond());
            Assert.Equal("unlockCondition: missing is not defined (line 2, column 10)", context.Error);
            // progress returns a string where a number is expected, so it falls back to 0. Error
            // still starts with unlockCondition, which shows the earlier message is kept rather
            // than replaced.
            Assert.Equal(0d, progress());
            Assert.StartsWith("unlockCondition", context.Error);
            // A value that is not a script function is refused at once with a JavaScriptException,
            // and no wrapper is made.
            Assert.Throws<JavaScriptException>(() => FunctionCallHelper.CreateFunc<bool>(context, "x", 3d, c => { }, () => false));
        }

        [Fact]
        public void WrongReturnTypeIsReported()
        {
            var context = new Context();
            context.Execute(context.ParseScript("var progress = () => 'a';"));
            Func<double> progress = null;
            // An arrow function assigned with var is wrapped like a declared one. Its string
            // result fails the Number check, so the fallback -1 is returned and the message names
            // both types.
            FunctionCallHelper.CreateFunc<double>(context, "progress", context.GetValue("progress").ToObject(), c => progress = c, () => -1d);

            Assert.Equal(-1d, progress());
            Assert.Equal("progress: Expected type: Number. Actual type: String", context.Error);
        }

        [Fact]
        public void ForceStopEndsEndlessLoop()
        {
            var context = new Context();
            var script = context.ParseScript("while (true) {}");
            // The script never ends by itself. The short sleep gives the pool thread time to enter
            // the loop before ForceStop is called from this thread.
            var run = Task.Run(() => context.Execute(script));
            Thread.Sleep(50);

            context.ForceStop();

            // Task.Wait wraps the engine's cancellation in an AggregateException, and the
            // ten-second bound keeps the test from hanging.
            var e = Assert.Throws<AggregateException>(() => run.Wait(TimeSpan.FromSeconds(10)));
            Assert.IsType<ExecutionCanceledException>(e.InnerException);
        }

        [Fact]
        public void BigNumberArithmeticMixesWithScriptNumbers()
        {
            var context = new Context();
            context.SetValue("BigNumber", context.CreateTypeReference(typeof(BigNumberProxy)));
            context.SetValue("Rounding", context.CreateTypeReference(typeof(BigNumberRoundingRuleProxy)));

            // Script numbers mix with BigNumber on either side of the operators: (2 * 10 + 1)^2 /
            // 3 - 1 = 441 / 3 - 1 = 146.
            context.Execute(context.ParseScript(
                "var a = (2 * BigNumber.TEN + 1).pow(2) / 3 - BigNumber.ONE;" +
                "var big = BigNumber.from(1e300).pow(10).toString(1, 2, Rounding.DOWN);" +
                "var cmp = [BigNumber.ONE < 2, 2 <= BigNumber.ONE, BigNumber.TWO == BigNumber.from(2)];"));

            Assert.Equal(146d, ((BigNumberProxy)context.GetValue("a").ToObject()).toNumber(), 9);
            // 1e300 to the tenth power is 1e3000, far past the double range, yet it still formats
            // as text.
            Assert.Equal("1.0e3000", context.GetValue("big").ToString());
            // A plain number works on either side of a comparison. Two separately built twos are
            // equal under ==.
            Assert.Equal(new object[] { true, false, true }, (object[])context.GetValue("cmp").ToObject());
            var e = Assert.ThrowsAny<Exception>(() => context.Evaluate("BigNumber.from(NaN)"));
            // GetErrorMessage turns the thrown exception into the text that is shown for it.
            Assert.StartsWith("Double precision floating point NaN", context.GetErrorMessage(e));
        }

        [Fact]
        public void CurrencyAndCostProxiesReachTheModels()
        {
            var context = new Context();
            var model = new CustomAdditiveCurrencyModel("x", "x", 2);
            context.SetValue("rho", new CurrencyProxy(model, false));
            // Both proxies wrap the same model. The one built with true is the one whose write
            // fails below.
            context.SetValue("locked", new CurrencyProxy(model, true));
            context.SetValue("ExponentialCost", context.CreateTypeReference(typeof(ExponentialCostProxy)));
            context.SetValue("FirstFreeCost", context.CreateTypeReference(typeof(FirstFreeCostProxy)));
            context.SetValue("ConstantCost", context.CreateTypeReference(typeof(ConstantCostProxy)));

            context.Execute(context.ParseScript(
                "rho.value = rho.value + 5;" +
                "var cost = new FirstFreeCost(new ExponentialCost(10, 1));" +
                "var costs = [cost.getCost(0).toString(0), cost.getCost(3).toString(0), new ExponentialCost(10, 1).getSum(0, 3).toString(0)];"));

            Assert.Equal(5d, model.Value.ToDouble(), 9);
            // The values show ExponentialCost(10, 1) costing 10, 20 and 40 at levels 0, 1 and 2.
            // FirstFreeCost makes level 0 free and charges the inner level 2 price at level 3, and
            // getSum(0, 3) is 10 + 20 + 40 = 70.
            Assert.Equal(new object[] { "0", "40", "70" }, (object[])context.GetValue("costs").ToObject());
            Assert.Throws<JavaScriptException>(() => context.Evaluate("locked.value = 1"));
            Assert.Throws<JavaScriptException>(() => context.Evaluate("new ConstantCost(-1)"));
            // Neither refused call reaches the model, so it keeps the 5 added by the script.
            Assert.Equal(5d, model.Value.ToDouble(), 9);
        }

        [Fact]
        public void BuyAmountsAcceptOnlyTheListedAmountsWhenAllowed()
        {
            var context = new Context();
            var amounts = new BuyAmounts();
            // Both proxies share one BuyAmounts, and only the one built with true may write to it.
            context.SetValue("allowed", new BuyAmountsProxy(amounts, true));
            context.SetValue("denied", new BuyAmountsProxy(amounts, false));

            context.Execute(context.ParseScript("allowed.upgrades = -1; allowed.researches = 25;"));

            // -1 stands for the maximum amount and 25 is an accepted amount, so both writes land.
            Assert.True(amounts.Upgrades.IsMax);
            Assert.Equal(25, amounts.Researches.Amount);
            // 2 is not an accepted amount, and the denied proxy refuses even 10, so variables
            // keeps its default of 1.
            Assert.Throws<JavaScriptException>(() => context.Evaluate("allowed.variables = 2"));
            Assert.Throws<JavaScriptException>(() => context.Evaluate("denied.variables = 10"));
            Assert.Equal(1, amounts.Variables.Amount);
        }

        [Fact]
        public void DescriptorParserReadsTheScriptHeader()
        {
            // The header may sit next to an import line and calls on theory, and the parser still
            // returns the header's values.
            var d = CustomTheoryDescriptorJsParser.Parse(
                "import { theory } from './api/Theory';\n" +
                "var id = 'my-theory';\nvar name = 'My theory';\nvar description = `First line\nsecond` + ' line.';\n" +
                "var authors = 'someone';\nvar version = 3;\nvar releaseOrder = '7';\n" +
                "var permissions = Permissions.PERFORM_GAME_ACTIONS;\nvar currency = theory.createCurrency();");

            // The description is the evaluated expression, a template literal joined to a string.
            // The string '7' comes back as the number 7, and the permissions constant comes back
            // as "|PGA|".
            Assert.Equal(("my-theory", "My theory", "First line\nsecond line.", "someone", 3, 7, "|PGA|"),
                (d.Id, d.Name, d.Description, d.Authors, d.Version, d.ReleaseOrder, d.Permissions));
        }

        [Fact]
        public void DescriptorParserAsksGetNameForTheActiveLanguage()
        {
            var d = CustomTheoryDescriptorJsParser.Parse(
                "var id = 'x'; var name = 'Fallback'; const names = { en: 'English name' };\n" +
                "var currency = theory.createCurrency();\n" +
                "var getName = (language) => names[language];\nfunction getDescription(language) { return undefined; }\n" +
                "var description = 'Static';");

            // getName receives the active language, here en, so its result wins over the static
            // name. getDescription returns undefined, so the static description stays, and a
            // script without a version reads as 1.
            Assert.Equal("English name", d.Name);
            Assert.Equal("Static", d.Description);
            Assert.Equal(1, d.Version);
        }

        [Fact]
        public void DescriptorParserRejectsScriptsThatAreNoTheory()
        {
            var noName = Assert.ThrowsAny<Exception>(() => CustomTheoryDescriptorJsParser.Parse("var id = 'x';"));
            Assert.Equal("The theory must either provide 'name' or 'getName'", noName.Message);
            // A script that has a name but no id is refused as well.
            Assert.ThrowsAny<Exception>(() => CustomTheoryDescriptorJsParser.Parse("var name = 'x';"));
            var malformed = Assert.ThrowsAny<Exception>(() => CustomTheoryDescriptorJsParser.Parse("var id = 'x';\nvar name = ;"));
            Assert.Equal("Unexpected token ';' (line 2, column 12)", new Context().GetErrorMessage(malformed));
        }

        [Fact]
        public void SyntaxErrorMessageHasPosition()
        {
            var context = new Context();
            var e = Assert.ThrowsAny<Exception>(() => context.ParseScript("var x = 1;\nvar y = ;"));
            // The ';' is the ninth character of the second line.
            Assert.Equal("Unexpected token ';' (line 2, column 9)", context.GetErrorMessage(e));
        }

        [Fact]
        public void SmallTheoryTicksBuysAndPublishes()
        {
            using var app = new App();
            var theory = JsProxiesTests.Start(app,
                "var name = 'Small';\n" +
                "var rho = theory.createCurrency();\n" +
                "var c1 = theory.createUpgrade(0, rho, new ExponentialCost(5, 1));\n" +
                "var publication = theory.createPublicationUpgrade(1, rho, 100);\n" +
                "var tick = (elapsedTime, multiplier) => rho.value += (1 + c1.level) * elapsedTime * multiplier;\n" +
                "var getPublicationMultiplier = (tau) => tau.pow(0.5);\n" +
                "var getPublicationMultiplierFormula = (symbol) => '\\\\sqrt{' + symbol + '}';\n" +
                "var getTau = () => rho.value;\n", PermissionsProxy.PERFORM_GAME_ACTIONS);
            var rho = theory.CurrencyList[0];

            theory.DoTick(10, 1);
            theory.Services.Context.Evaluate("c1.buy(1)");
            theory.DoTick(10, 1);

            Assert.Equal(1, theory.UpgradeList[0].Level);
            // The first tick adds (1 + 0) * 10 * 1 = 10. c1 costs 5 at level 0, leaving 5, and the
            // second tick adds (1 + 1) * 10 = 20, so rho ends at 25.
            Assert.Equal(25d, rho.Value.ToDouble(), 9);
            rho.Value = BigNumber.From(500);
            theory.Services.Context.Evaluate("publication.buy(1)");
            theory.DoTick(0, 1);
            theory.Services.Context.Evaluate("theory.publish()");
            Assert.Null(theory.Services.Context.Error);
            Assert.Equal(0d, rho.Value.ToDouble());
            // The publication upgrade takes 100 of the 500, so at publish tau is 400 and the bonus
            // is 400^0.5 = 20. Publishing resets rho to 0.
            Assert.Equal(20d, theory.GetBonus(theory.LastPublication).ToDouble(), 9);
        }

        [Fact]
        public void ScriptErrorsAreReportedOnTheContext()
        {
            using var app = new App();
            var theory = JsProxiesTests.Start(app, "var name = 'Broken';\nvar tick = () => {\n  missing.value = 1;\n};");
            theory.DoTick(1, 1);
            // A theory's own error carries no name prefix. The failing assignment sits at column 3
            // after the indent.
            Assert.Equal("missing is not defined (line 3, column 3)", theory.Services.Context.Error);

            // Start does not throw for a script the descriptor parser refuses; the reason is left
            // on the new theory's context.
            Assert.Equal("The theory must either provide 'name' or 'getName'",
                JsProxiesTests.Start(app, "var id = 'x';").Services.Context.Error);
        }

        [Fact]
        public void EndlessLoopIsStopped()
        {
            using var app = new App();
            var theory = JsProxiesTests.Start(app, "var name = 'Loop';\nvar tick = () => { while (true) {} };");
            var run = Task.Run(() => theory.DoTick(1, 1));
            Thread.Sleep(50);

            theory.Services.Context.ForceStop();

            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            // The tick catches the cancellation itself, so the task completes and the message
            // lands on Error instead of an ExecutionCanceledException.
            Assert.Equal("The script execution was canceled.", theory.Services.Context.Error);
        }
    }
}
