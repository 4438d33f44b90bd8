/*
 * Checks each ICostModel against its price per level. GetCost prices one level, the cumulative
 * methods price a run of levels, and the max-affordable methods invert that into how many levels a
 * currency buys from a base level. Additive models sum prices and multiplicative ones multiply
 * them. The helpers compare each closed form with a plain loop over GetCost. Stepwise, FirstFree
 * and Composite are tested over simpler models, including runs that cross their block or switch
 * points.
 */
using System;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class CostModelTests
    {
        static void Near(double expected, BigNumber actual) => Assert.Equal(expected, actual.ToDouble(), 6);

        // Sum of GetCost over the levels baseLevel .. baseLevel+amount-1, the definition the
        // cumulative and max-affordable formulas must agree with.
        static double Sum(ICostModel model, int baseLevel, int amount)
        {
            double sum = 0;
            for (int i = 0; i < amount; i++) { sum += model.GetCost(baseLevel + i).ToDouble(); }
            return sum;
        }

        // The additive pair must agree: the max affordable amount is the largest n whose
        // cumulative cost fits the currency.
        static void AffordsExactly(ICostModel model, int baseLevel, int amount)
        {
            var cost = model.GetCumulativeCostAdd(baseLevel, amount);
            Near(Sum(model, baseLevel, amount), cost);
            // A millionth more currency than the cost buys exactly amount levels, and a millionth
            // less buys one fewer, so the inverse has no off-by-one at the boundary.
            Assert.Equal(amount, model.GetMaxAffordableAmountAdd(cost * 1.000001, baseLevel));
            Assert.Equal(amount - 1, model.GetMaxAffordableAmountAdd(cost * 0.999999, baseLevel));
        }

        [Fact]
        public void ExponentialDoublesPerProgressUnit()
        {
            // Price 10·2^(progress·level): level 3 costs 10·8 = 80, and with progress 1.5 level 4
            // costs 10·2^6.
            var model = new ExponentialCostModel(10, 1);
            Near(10, model.GetCost(0));
            Near(80, model.GetCost(3));
            Near(10 * Math.Pow(2, 1.5 * 4), new ExponentialCostModel(10, 1.5).GetCost(4));
            AffordsExactly(model, 0, 3);
            AffordsExactly(model, 5, 7);
            // Negative currency buys nothing.
            Assert.Equal(0, model.GetMaxAffordableAmountAdd(BigNumber.From(-5), 0));
            // Far past double range the price keeps its exponent: 10 * 2^10000.
            Assert.Equal(1 + 10000 * Math.Log10(2), model.GetCost(10000).Log10().ToDouble(), 6);
            Assert.False(model.IsFree(0));
        }

        [Fact]
        public void LinearAddsProgressPerLevel()
        {
            // Price 10 + 2·level: level 3 costs 16, and levels 0..2 cost 10 + 12 + 14 = 36.
            var model = new LinearCostModel(10, 2);
            Near(16, model.GetCost(3));
            Near(36, model.GetCumulativeCostAdd(0, 3));
            AffordsExactly(model, 0, 3);
            AffordsExactly(model, 5, 12);
            // With step 0 every level costs 30, so 1000 buys floor(1000/30) = 33 whatever the base
            // level.
            Assert.Equal(33, new LinearCostModel(30, 0).GetMaxAffordableAmountAdd(BigNumber.From(1000), 4));

            // A base price of 0 makes only level 0 free when each level adds 2; with step 0 as
            // well, every level is free.
            Assert.True(new LinearCostModel(0, 2).IsFree(0));
            Assert.False(new LinearCostModel(0, 2).IsFree(1));
            Assert.True(new LinearCostModel(0, 0).IsFree(5));
            Assert.False(model.IsFree(0));
        }

        [Fact]
        public void StepwiseKeepsOnePricePerBlock()
        {
            // Blocks of 10 levels share the inner price at the block index: levels 0–9 cost 1,
            // 10–19 cost 2, 20–29 cost 4.
            var model = new StepwiseCostModel(new ExponentialCostModel(1, 1), 10);
            Near(1, model.GetCost(9));
            Near(2, model.GetCost(10));
            Near(4, model.GetCost(25));
            // Within a block, into the next one, and across whole blocks.
            Near(3, model.GetCumulativeCostAdd(2, 3));
            Near(5 + 2 * 2, model.GetCumulativeCostAdd(5, 7));
            // From level 5, 27 levels means 5 left in the first block at 1, two full blocks at 2
            // and 4, then 2 levels at 8, for a total of 81.
            Near(5 * 1 + 10 * 2 + 10 * 4 + 2 * 8, model.GetCumulativeCostAdd(5, 27));
            AffordsExactly(model, 5, 27);
            AffordsExactly(model, 13, 4);
            // 81.5 covers exactly those 81, so 27 levels.
            Assert.Equal(27, model.GetMaxAffordableAmountAdd(BigNumber.From(81.5), 5));

            var mult = new StepwiseCostModel(new ConstantCostModel(3), 2);
            // Multiplied, five levels at 3 give 3^5 = 243.
            Near(Math.Pow(3, 5), mult.GetCumulativeCostMult(1, 5));
            // Whole blocks bought multiplicatively: the currency is rooted by the block length.
            var blocks = new StepwiseCostModel(new DoubleExponentialCostModel(BigNumber.From(4), 1), 2);
            var cost = blocks.GetCumulativeCostMult(1, 7);
            Assert.Equal(7, blocks.GetMaxAffordableAmountMult(cost * 1.000001, 1));
            Assert.Equal(6, blocks.GetMaxAffordableAmountMult(cost * 0.999999, 1));
        }

        [Fact]
        public void FirstFreePutsAFreeLevelInFront()
        {
            // Level 0 is free, and each later level pays the inner price of the level before it:
            // level 3 costs 10 + 2·2 = 14, and levels 0..2 cost 0 + 10 + 12 = 22.
            var model = new FirstFreeCostModel(new LinearCostModel(10, 2));
            Assert.True(model.IsFree(0));
            Assert.False(model.IsFree(1));
            Near(0, model.GetCost(0));
            Near(14, model.GetCost(3));
            Near(0, model.GetCumulativeCostAdd(0, 1));
            Near(22, model.GetCumulativeCostAdd(0, 3));
            Near(26, model.GetCumulativeCostAdd(2, 2));
            Assert.Equal(3, model.GetMaxAffordableAmountAdd(BigNumber.From(22.001), 0));
            Assert.Equal(2, model.GetMaxAffordableAmountAdd(BigNumber.From(21), 0));
            // With no currency, the free level still counts as one bought.
            Assert.Equal(1, model.GetMaxAffordableAmountAdd(BigNumber.From(0), 0));
            Assert.Equal(2, model.GetMaxAffordableAmountAdd(BigNumber.From(26.001), 2));

            // With false, the first level costs 1 instead of 0, the neutral value when costs
            // multiply: 1·3·3 = 9.
            var mult = new FirstFreeCostModel(new ConstantCostModel(3), false);
            Near(1, mult.GetCost(0));
            Near(9, mult.GetCumulativeCostMult(0, 3));
            Assert.Equal(3, mult.GetMaxAffordableAmountMult(BigNumber.From(9.5), 0));
        }

        [Fact]
        public void CompositeSwitchesModelAtMaxLevel()
        {
            // Levels below 3 use the constant 10. From level 3 on, the exponential model counts
            // from the switch: level 3 costs 100, level 5 costs 100·2² = 400.
            var model = new CompositeCostModel(3, new ConstantCostModel(10), new ExponentialCostModel(100, 1));
            Near(10, model.GetCost(2));
            Near(100, model.GetCost(3));
            Near(400, model.GetCost(5));
            Near(20, model.GetCumulativeCostAdd(0, 2));
            Near(10 + 10 + 100 + 200, model.GetCumulativeCostAdd(1, 4));
            Near(300, model.GetCumulativeCostAdd(3, 2));
            AffordsExactly(model, 1, 4);
            // 25 from level 1 buys levels 1 and 2 at 10 each, but not level 3 at 100.
            Assert.Equal(2, model.GetMaxAffordableAmountAdd(BigNumber.From(25), 1));
            Assert.True(model.SupportsAdditive());
            Assert.False(model.SupportsMultiplicative());
        }

        [Fact]
        public void DoubleExponentialSquaresEachLevel()
        {
            // 16 = 2^(2^2); each level doubles the inner exponent with progress 1.
            var model = new DoubleExponentialCostModel(BigNumber.From(16), 1);
            Near(16, model.GetCost(0));
            Near(256, model.GetCost(1));
            Near(65536, model.GetCost(2));
            // The cumulative cost is the product of the level prices: 16·256 from level 0,
            // 256·65536 from level 1.
            Near(16 * 256, model.GetCumulativeCostMult(0, 2));
            Near(256 * 65536, model.GetCumulativeCostMult(1, 2));
            Assert.Equal(2, model.GetMaxAffordableAmountMult(BigNumber.From(16 * 256 * 1.001), 0));
            Assert.Equal(1, model.GetMaxAffordableAmountMult(BigNumber.From(16 * 256 * 0.999), 0));
            // Level 10 is 2^(2^12), whose log10 is 4096·log10(2); that is far beyond double range
            // but kept by its log.
            Assert.Equal(Math.Pow(2, 12) * Math.Log10(2), model.GetCost(10).Log10().ToDouble(), 6);
            Assert.False(model.SupportsAdditive());
        }

        [Fact]
        public void ConstantMultipliesInMultiplicativeMode()
        {
            var model = new ConstantCostModel(10);
            // Three levels at 10 multiply to 1000, and 1500 buys 3 since 10^4 exceeds it.
            Near(1000, model.GetCumulativeCostMult(4, 3));
            Assert.Equal(3, model.GetMaxAffordableAmountMult(BigNumber.From(1500), 0));
            // Additively, 1e300 against a constant price is reported as int.MaxValue levels.
            Assert.Equal(int.MaxValue, model.GetMaxAffordableAmountAdd(BigNumber.From(1e300), 0));
            // A negative price counts as free.
            Assert.True(new ConstantCostModel(-5).IsFree(0));
        }
    }
}
