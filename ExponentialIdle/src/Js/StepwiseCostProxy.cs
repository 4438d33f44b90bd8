namespace ExponentialIdle.Js
{
    /// <summary>
    /// Each run of stepLength levels costs one level of the given model.
    /// </summary>
    public class StepwiseCostProxy : CostProxy
    {
        public StepwiseCostProxy(CostProxy cost, int stepLength) : base(GetCostModel(cost, stepLength))
        {
        }

        private static ICostModel GetCostModel(CostProxy cost, int stepLength)
        {
            if (stepLength < 1)
            {
                ExceptionHelper.Throw("'stepLength' must be greater or equal to 1.");
            }

            return new StepwiseCostModel(ToCostModel(nameof(cost), cost), stepLength);
        }
    }
}
