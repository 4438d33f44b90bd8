namespace ExponentialIdle.Js
{
    /// <summary>
    /// The first model prices the levels below maxLevel; the second prices the rest, from its own
    /// level 0.
    /// </summary>
    public class CompositeCostProxy : CostProxy
    {
        public CompositeCostProxy(int maxLevel, CostProxy firstCost, CostProxy secondCost)
            : base(new CompositeCostModel(maxLevel, ToCostModel(nameof(firstCost), firstCost), ToCostModel(nameof(secondCost), secondCost)))
        {
        }
    }
}
