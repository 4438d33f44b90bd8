using System;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Prices each level with a script function of the level, which returns a BigNumber or a
    /// number. The function runs in the context of the theory being built (Services.Instance); a
    /// call that fails leaves its error there and prices the level at zero.
    /// </summary>
    public class CustomCostProxy : CostProxy
    {
        public CustomCostProxy(object getCost) : base(new CustomCostModel(GetCostFunction(getCost)))
        {
        }

        private static Func<int, BigNumber> GetCostFunction(object getCost)
        {
            AssertionHelper.AssertNotNull(nameof(getCost), getCost);

            var context = Services.Instance.Context;
            Func<int, object> safeGetCost = null;
            FunctionCallHelper.CreateFunc<int, object>(context, nameof(getCost), getCost, c => safeGetCost = c, () => null);

            return level =>
            {
                switch (safeGetCost(level))
                {
                    case BigNumberProxy cost:
                        return cost.ToBigNumber();
                    case double cost:
                        return BigNumber.From(cost);
                    case null:
                        return BigNumber.Zero;
                    case var cost:
                        context.SetError("getCost: Expected type: Number or BigNumber. Actual type: " + CSharpRepresentation.Get(cost));
                        return BigNumber.Zero;
                }
            };
        }
    }
}
