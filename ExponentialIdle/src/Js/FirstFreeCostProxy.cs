namespace ExponentialIdle.Js
{
    /// <summary>
    /// Level 0 is free; level k costs what level k - 1 costs in the given model.
    /// </summary>
    public class FirstFreeCostProxy : CostProxy
    {
        public FirstFreeCostProxy(CostProxy cost) : base(new FirstFreeCostModel(ToCostModel(nameof(cost), cost)))
        {
        }

        public FirstFreeCostProxy(CostProxy cost, bool isAdditive) : base(new FirstFreeCostModel(ToCostModel(nameof(cost), cost), isAdditive))
        {
        }
    }
}
