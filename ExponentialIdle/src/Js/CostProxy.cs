namespace ExponentialIdle.Js
{
    /// <summary>
    /// Script-facing cost model. Levels count from 0, the level about to be bought. The sum and
    /// the affordable amount are the model's additive ones, so they are 0 for a model without
    /// them.
    /// </summary>
    public class CostProxy
    {
        private readonly ICostModel _costModel;

        internal CostProxy(ICostModel costModel)
        {
            _costModel = costModel;
        }

        internal ICostModel ToCostModel() => _costModel;

        public BigNumberProxy getCost(int level) => new BigNumberProxy(_costModel.GetCost(level));

        /// <summary>
        /// Cost of the levels from fromLevel up to, not including, toLevel.
        /// </summary>
        public BigNumberProxy getSum(int fromLevel, int toLevel) => new BigNumberProxy(_costModel.GetCumulativeCostAdd(fromLevel, toLevel - fromLevel));

        public int getMax(int fromLevel, BigNumberProxy currency)
        {
            AssertionHelper.AssertNotNull(nameof(currency), currency);
            return _costModel.GetMaxAffordableAmountAdd(currency.ToBigNumber(), fromLevel);
        }

        /// <summary>
        /// Shared by the cost classes' constructors, which take a proxy or a plain number.
        /// </summary>
        internal static BigNumber ToNonNegative(string name, BigNumberProxy value)
        {
            if (value is null)
            {
                ExceptionHelper.Throw($"'{name}' cannot be null.");
            }

            if (value < BigNumberProxy.ZERO)
            {
                ExceptionHelper.Throw($"'{name}' must be greater or equal to zero.");
            }

            return value.ToBigNumber();
        }

        internal static ICostModel ToCostModel(string name, CostProxy cost)
        {
            AssertionHelper.AssertNotNull(name, cost);
            return cost.ToCostModel();
        }
    }
}
