using System;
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
            context.MessageLogged = m => logged = m;
            context.SetValue("Vector3", context.CreateTypeReference(typeof(Vector3Proxy)));

            context.Execute(context.ParseScript("const name = 'Test'; var v = new Vector3(1, 2, 3) + new Vector3(1, 1, 1) * 2; log(v.x);"));

            Assert.Equal("Test", context.GetValue("name").ToString());
            Assert.Equal(5d, ((Vector3Proxy)context.GetValue("v").ToObject()).z);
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
            FunctionCallHelper.CreateFunc<bool>(context, "unlockCondition", context.GetValue("cond").ToObject(), c => cond = c, () => false);
            FunctionCallHelper.CreateFunc<double>(context, "progress", context.GetValue("progress").ToObject(), c => progress = c, () => 0d);

            Assert.False(cond());
            Assert.Equal("unlockCondition: missing is not defined (line 2, column 10)", context.Error);
            Assert.Equal(0d, progress());
            Assert.StartsWith("unlockCondition", context.Error);
            Assert.Throws<JavaScriptException>(() => FunctionCallHelper.CreateFunc<bool>(context, "x", 3d, c => { }, () => false));
        }

        [Fact]
        public void WrongReturnTypeIsReported()
        {
            var context = new Context();
            context.Execute(context.ParseScript("var progress = () => 'a';"));
            Func<double> progress = null;
            FunctionCallHelper.CreateFunc<double>(context, "progress", context.GetValue("progress").ToObject(), c => progress = c, () => -1d);

            Assert.Equal(-1d, progress());
            Assert.Equal("progress: Expected type: Number. Actual type: String", context.Error);
        }

        [Fact]
        public void ForceStopEndsEndlessLoop()
        {
            var context = new Context();
            var script = context.ParseScript("while (true) {}");
            var run = Task.Run(() => context.Execute(script));
            while (context.GetStatementCount() == 0) { }

            context.ForceStop();

            var e = Assert.Throws<AggregateException>(() => run.Wait(TimeSpan.FromSeconds(10)));
            Assert.IsType<ExecutionCanceledException>(e.InnerException);
        }

        [Fact]
        public void SyntaxErrorMessageHasPosition()
        {
            var context = new Context();
            var e = Assert.ThrowsAny<Exception>(() => context.ParseScript("var x = 1;\nvar y = ;"));
            Assert.Equal("Unexpected token ';' (line 2, column 9)", context.GetErrorMessage(e));
        }
    }
}
