/*
 * Cost model whose cost grows as 2^2^2^(progress × level + offset). The offset is the triple log2
 * of the initial cost, so level 0 reproduces that cost, and bulk purchases are not supported.
 */
using System;

namespace ExponentialIdle
{
    public class TripleExponentialCostModel : ICostModel
    {
        public TripleExponentialCostModel(BigNumber initialCost, double progress)
        {
            _initialLevel = initialCost.Log2().Log2().Log2().ToDouble();
            _progress = progress;
        }

        public bool IsFree(int level) => false;

        public BigNumber GetCost(int level)
        {
            var exponent = Math.Pow(level, 1);
            // With an initial cost of 65536, taking log2 three times gives 16, 4, then 2. Progress
            // 0.5 at level 2 gives 3, then 8, then 256, so the cost is 2^256.
            return BigNumber.Two.Pow(BigNumber.Two.Pow(BigNumber.Two.Pow(BigNumber.From(_progress * exponent + _initialLevel))));
        }

        public bool SupportsAdditive() => false;
        public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => BigNumber.Zero;
        public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => 0;

        public bool SupportsMultiplicative() => false;
        public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
        public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;

        private readonly double _initialLevel;
        private readonly double _progress;
    }
}
