/*
 * Script-facing cost model for upgrades that cost nothing at any level.
 */
namespace ExponentialIdle.Js
{
    /// <inheritdoc/>
    public class FreeCostProxy : CostProxy
    {
        public FreeCostProxy() : base(new FreeCostModel())
        {
        }
    }
}
