/*
 * Runs scripts as real custom theories and checks that the proxies a script uses change the models
 * behind them. Every Start registers its descriptor under the same id "test", so a later Start in
 * one test replaces the earlier descriptor and its theory becomes the active one. xUnit builds a
 * new instance for each test, which gives each test its own App, and disposes it afterwards.
 */
using System;
using System.Linq;
using ExponentialIdle.Js;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// Custom theories started as the game starts them: a descriptor in App.CustomTheories, then
    /// CustomTheories.StartTheory, which builds the script's services and runs the script.
    /// </summary>
    public class JsProxiesTests : IDisposable
    {
        private readonly App _app = new App();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// The permissions string goes onto the descriptor as given, and the empty default leaves
        /// the script unable to change automation settings.
        /// </summary>
        internal static CustomTheory Start(App app, string script, string permissions = "")
        {
            app.CustomTheories.AddOrReplaceDescriptor(new CustomTheoryDescriptor
            {
                Url = "local", Id = "test", Name = "Test", Script = script, Permissions = permissions
            });
            app.CustomTheories.StartTheory("test");
            // StartTheory does not return the theory; it is read back as ActiveCustomTheory.
            return app.CustomTheories.ActiveCustomTheory;
        }

        private CustomTheory Start(string script, string permissions = "") => Start(_app, script, permissions);

        [Fact]
        public void ScriptBuildsItsTheoryThroughTheProxies()
        {
            var theory = Start(
                "var name = 'Proxies';\n" +
                "var rho = theory.createCurrency(), q = theory.createCurrency('q', 'q');\n" +
                "var costs = [new FreeCost(), new ConstantCost(7), new LinearCost(10, 2), new FirstFreeCost(new ExponentialCost(10, 1)),\n" +
                "  new StepwiseCost(new ExponentialCost(1, 1), 2), new CompositeCost(2, new ConstantCost(1), new ConstantCost(100)),\n" +
                "  new CustomCost(level => BigNumber.from(level * level + 3))];\n" +
                "costs.forEach((c, i) => theory.createUpgrade(i, i % 2 ? q : rho, c));\n" +
                "theory.createAchievement(1, 'Rich', 'Get 5 rho.', () => rho.value >= 5);\n" +
                "theory.createStoryChapter(2, 'Start', 'First line\\nSecond line', () => true);\n" +
                "var automation = game.automation;\n" +
                "var read = [automation.isAutoPrestigeActive, automation.autoPrestigeMode == AutoResetMode.RATIO,\n" +
                "  automation.autoSupremacyMode == AutoResetMode.TIME, game.buyAmounts.variables];\n");

            Assert.Null(theory.Services.Context.Error);
            // Upgrades 0 to 3 are priced at level 2 and the rest at level 3. LinearCost(10, 2)
            // gives 10 + 2 * 2 = 14, FirstFreeCost charges its inner level 1 price of 20,
            // StepwiseCost(…, 2) at level 3 charges its inner level 1 price of 2, CompositeCost(2,
            // …) uses its second cost from level 2 on, and CustomCost gives 3 * 3 + 3 = 12.
            Assert.Equal(new[] { "0", "7", "14", "20", "2", "100", "12" },
                theory.UpgradeList.Select((u, i) => u.CostModel.GetCost(i < 4 ? 2 : 3).ToString(0)));
            // Odd indices pick q, so upgrade 1 is paid in the second currency.
            Assert.Same(theory.CurrencyList[1], theory.UpgradeList[1].CurrencyModel);
            // The defaults read back as auto prestige off, a ratio prestige mode, a supremacy mode
            // other than time, and a variables amount of 1, which comes back as a double.
            Assert.Equal(new object[] { false, true, false, 1d }, (object[])theory.Services.Context.GetValue("read").ToObject());

            var achievement = theory.AchievementList.Single();
            Assert.False(achievement.TryUnlock());
            theory.CurrencyList[0].Value = BigNumber.From(5);
            // The achievement's condition is the script's lambda, so it unlocks only once rho
            // holds 5.
            Assert.True(achievement.TryUnlock());
            // The escaped newline in the script's text splits the chapter into two lines.
            Assert.Equal(new[] { "First line", "Second line" }, theory.StoryChapterList.Single().Lines);
        }

        [Fact]
        public void AutomationSettingsNeedTheGameActionsPermission()
        {
            var theory = Start("var name = 'Automation';", PermissionsProxy.PERFORM_GAME_ACTIONS);
            var context = theory.Services.Context;

            context.Evaluate("var a = game.automation; a.autoPrestigeMode = AutoResetMode.TIME; a.autoPrestigeTime = 90;" +
                "a.autoSupremacyRatio = BigNumber.from(2.5); a.isUpgradeAutoBuyerActive = false;");

            var automation = _app.Automation;
            // With the permission each write reaches App.Automation, and the BigNumber ratio reads
            // back as the string "2.5".
            Assert.Equal((Automation.PrestigeModes.Time, 90L, "2.5", false),
                (automation.PrestigeMode, automation.PrestigeTime, automation.SupremacyRatioString, automation.UpgradeAutoBuyer.IsActive));
            // Each of these three writes is refused and throws.
            Assert.ThrowsAny<Exception>(() => context.Evaluate("a.autoSupremacyMode = AutoResetMode.TIME"));
            Assert.ThrowsAny<Exception>(() => context.Evaluate("a.autoPrestigeRatio = 0.05"));
            Assert.ThrowsAny<Exception>(() => context.Evaluate("a.isAutoPrestigeEnabled = true"));

            // A second Start without permissions replaces the theory. Its write throws, so the
            // prestige flag stays off.
            var denied = Start("var name = 'Denied';").Services.Context;
            Assert.ThrowsAny<Exception>(() => denied.Evaluate("game.automation.isAutoPrestigeActive = true"));
            Assert.False(automation.PrestigeActive);
        }
    }
}
