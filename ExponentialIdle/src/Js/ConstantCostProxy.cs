/*
 * Script-facing cost that stays the same at every level, given as a non-negative BigNumber or
 * number.
 */
namespace ExponentialIdle.Js
{
    /// <inheritdoc/>
    public class ConstantCostProxy : CostProxy
    {
        /// <summary>
        /// A plain number is wrapped first, so it goes through the same non-negative check.
        /// </summary>
        public ConstantCostProxy(double cost) : this(new BigNumberProxy(cost))
        {
        }

        public ConstantCostProxy(BigNumberProxy cost) : base(new ConstantCostModel(ToNonNegative(nameof(cost), cost)))
        {
        }
    }
}
