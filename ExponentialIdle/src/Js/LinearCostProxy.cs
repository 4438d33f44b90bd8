/*
 * Script-facing linear cost, built from an initial cost and a progress, each a number or a
 * BigNumber.
 */
namespace ExponentialIdle.Js
{
    /// <inheritdoc/>
    public class LinearCostProxy : CostProxy
    {
        /// <summary>
        /// The three mixed overloads wrap their plain numbers and all reach the BigNumber
        /// constructor.
        /// </summary>
        public LinearCostProxy(double initialCost, double progress) : this(new BigNumberProxy(initialCost), new BigNumberProxy(progress))
        {
        }

        public LinearCostProxy(double initialCost, BigNumberProxy progress) : this(new BigNumberProxy(initialCost), progress)
        {
        }

        public LinearCostProxy(BigNumberProxy initialCost, double progress) : this(initialCost, new BigNumberProxy(progress))
        {
        }

        /// <summary>
        /// Both values must be non-null and non-negative. initialCost is checked first, so its
        /// error is the one reported when both fail.
        /// </summary>
        public LinearCostProxy(BigNumberProxy initialCost, BigNumberProxy progress)
            : base(new LinearCostModel(ToNonNegative(nameof(initialCost), initialCost), ToNonNegative(nameof(progress), progress)))
        {
        }
    }
}
