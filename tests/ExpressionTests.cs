/*
 * Drives the expression language through Bundle. TestContext supplies a clock and one variable x
 * that the test controls, and Create parses a text into a bundle. Eval sets the clock and x,
 * evaluates, and returns the last result as a double, or null while a result is not ready. The
 * tests cover precedence, booleans, built-in functions, functions that need earlier evaluations,
 * errors at parse and at evaluation, and how resets and new texts clear that history.
 */
using ExponentialIdle;
using ExponentialIdle.Expressions;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// A context with a clock and one variable x, updated the way ExpressionContext is.
        /// </summary>
        private class TestContext : Context
        {
            public double Now;
            public double X;

            /// <summary>
            /// Time is written after base.Update, so the clock the test chose is the last value
            /// set.
            /// </summary>
            public override void Update()
            {
                base.Update();
                Time = BigNumber.From(Now);
            }

            public override BigNumber GetVariable(string name)
            {
                return name == "x" ? BigNumber.From(X) : base.GetVariable(name);
            }
        }

        /// <summary>
        /// Setting ExpressionString parses at once. A text that fails to parse leaves Expression
        /// null and Exception set, as the error test checks.
        /// </summary>
        private static Bundle Create(string text, TestContext context = null, ResetType resetType = ResetType.Prestige)
        {
            var bundle = new Bundle(context ?? new TestContext(), resetType);
            bundle.ExpressionString = text;
            return bundle;
        }

        private static double? Eval(Bundle bundle, double now = 0, double x = 0)
        {
            var context = (TestContext)bundle.Context;
            context.Now = now;
            context.X = x;
            bundle.Evaluate();
            // Eval fails the test on any evaluation error, so tests that expect an error call
            // Evaluate directly.
            Assert.Null(bundle.Exception);
            return bundle.Expression.LastResult?.ToDouble();
        }

        private static double? Eval(string text) => Eval(Create(text));

        [Fact]
        public void PrecedenceAndParentheses()
        {
            // 3 ^ 2 = 9 is taken first, then × 2 = 18, then + 1 = 19.
            Assert.Equal(19, Eval("1 + 2 * 3 ^ 2").Value, 9);
            Assert.Equal(9, Eval("(1 + 2) * 3").Value, 9);
            // The result −4 means the power is applied before the unary minus.
            Assert.Equal(-4, Eval("-2^2").Value, 9);
            // 512 = 2^9, so ^ groups from the right; the next two lines show − and / grouping from
            // the left.
            Assert.Equal(512, Eval("2^3^2").Value, 6);
            Assert.Equal(3, Eval("10 - 4 - 3").Value, 9);
            Assert.Equal(2, Eval("8 / 2 / 2").Value, 9);
            Assert.Equal(0.25, Eval("2^-2").Value, 9);
            Assert.Equal(1500.5, Eval("1.5e3 + .5").Value, 6);
        }

        [Fact]
        public void ComparisonsAndLogicGiveBooleans()
        {
            var bundle = Create("1 < 2 && 3 >= 1 + 2");
            Assert.Equal(1, Eval(bundle));
            // LastIsBool marks a result made by a comparison or a logic operator, with 1 and 0 as
            // its values.
            Assert.True(bundle.Expression.LastIsBool);

            bundle.ExpressionString = "2 <= 1 || 1 > 2";
            Assert.Equal(0, Eval(bundle));
            Assert.True(bundle.Expression.LastIsBool);

            bundle.ExpressionString = "(1 < 2) + 1";
            Assert.Equal(2, Eval(bundle));
            // Once a boolean enters arithmetic, the result is an ordinary number: true + 1 = 2.
            Assert.False(bundle.Expression.LastIsBool);
        }

        [Fact]
        public void Functions()
        {
            Assert.Equal(1, Eval("ln(e)").Value, 9);
            Assert.Equal(3, Eval("log10(1000) * log2(8) / sqrt(9)").Value, 9);
            Assert.Equal(3, Eval("abs(-3)").Value, 9);
            // min(3, 1, 2) = 1 and max(1, 5) = 5 give 6, so these functions take more than two
            // arguments.
            Assert.Equal(6, Eval("min(3, 1, 2) + max(1, 5)").Value, 9);
            Assert.Equal(5, Eval("floor(2.7) + ceiling(2.1)").Value, 9);
            Assert.Equal(3.14159, Eval("pi").Value, 5);

            // smooth gives the value at first, then a running average over the period.
            var smooth = Create("smooth(x, 10)");
            // The three calls are at clock 0, 1 and 2, with x = 4, 10 and 0.
            Assert.Equal(4, Eval(smooth, 0, 4));
            Assert.Equal(10, Eval(smooth, 1, 10));
            Assert.Equal(5, Eval(smooth, 2, 0));
        }

        [Fact]
        public void HistoryFunctionsAreNotReadyUntilTheyHaveHistory()
        {
            var d = Create("d(x)");
            Assert.Null(Eval(d, 1, 1));
            // x went from 1 to 5 while the clock went from 1 to 3: (5 − 1) / (3 − 1) = 2.
            Assert.Equal(2, Eval(d, 3, 5));

            var tr = Create("tr");
            Assert.Null(Eval(tr, 1));
            // The second evaluation, 2 later on the clock, gives 0.5.
            Assert.Equal(0.5, Eval(tr, 3));

            // True when first seen: the timer starts but is not ready. False sets it back to 0.
            var timer = Create("timer(x > 2)");
            Assert.Null(Eval(timer, 1, 3));
            // The condition has held since clock 1, so at 4 the timer reads 3. It is set back at 5
            // and reads 2 by 7.
            Assert.Equal(3, Eval(timer, 4, 3));
            Assert.Equal(0, Eval(timer, 5, 0));
            Assert.Equal(2, Eval(timer, 7, 3));
        }

        [Fact]
        public void BadExpressionsGiveAnException()
        {
            // These texts fail when they are parsed, as ExpressionString is assigned, so no
            // Expression exists.
            foreach (var text in new[] { "1 +", "(1", "1)", "2 ** 3", "1 & 2", "f(1, )", "()", "1 2", "+1" })
            {
                var bundle = Create(text);
                Assert.Null(bundle.Expression);
                Assert.NotNull(bundle.Exception);
            }
            // These parse but fail when evaluated, on unknown names or wrong argument counts, and
            // they leave no result.
            foreach (var text in new[] { "foo", "bar(1)", "sqrt(1, 2)", "smooth(1)", "min()" })
            {
                var bundle = Create(text);
                bundle.Evaluate();
                Assert.NotNull(bundle.Exception);
                Assert.Null(bundle.Expression.LastResult);
            }
            var division = Create("1 / (x - x)");
            division.Evaluate();
            // x − x is zero. The division raises the BigNumber exception, which the bundle keeps
            // in Exception instead of throwing.
            Assert.IsType<BigNumber.BigNumberException>(division.Exception);

            var empty = Create("  ");
            empty.Evaluate();
            Assert.Null(empty.Expression);
            // Blank text is neither an expression nor an error.
            Assert.Null(empty.Exception);
        }

        [Fact]
        public void ResetForgetsHistory()
        {
            var bundle = Create("d(x)", resetType: ResetType.Supremacy);
            Eval(bundle, 1, 1);
            // Using the history from the first call: (2 − 1) / (2 − 1) = 1.
            Assert.Equal(1, Eval(bundle, 2, 2));

            // A weaker reset does not reach the context.
            bundle.Reset(ResetType.Prestige);
            Assert.Equal(1, Eval(bundle, 3, 3));

            // A reset of the bundle's own type clears the last result and the history, so the next
            // call is not ready again.
            bundle.Reset(ResetType.Supremacy);
            Assert.Null(bundle.Expression.LastResult);
            Assert.Null(Eval(bundle, 4, 4));
            Assert.Equal(1, Eval(bundle, 5, 5));

            // A new text starts without history.
            bundle.ExpressionString = "d(x) + 0";
            // A changed text discards the old history, even though the clock has kept running.
            Assert.Null(Eval(bundle, 6, 6));
        }
    }
}
