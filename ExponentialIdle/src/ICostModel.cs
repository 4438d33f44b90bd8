namespace ExponentialIdle
{
    // Common cost model interface
    // =============================================================================================
    // CM_Const: returns the same fixed value, i.e. does not support additive or multiplicative
    // CM_Add:   adding the same value to the current cost each level, i.e. supports additive
    // CM_Mult:  ensures that you get a fixed constant difference in the value computer by other
    //           model, i.e. supports multiplicative
    //
    // If level is required it will be passed as 1-based. Requiring a level smaller than 1 is
    // considered an invalid operation and can throw an exception.
    public interface ICostModel
    {
        /// <summary>
        /// Levels are 1-based throughout; a level below 1 is invalid and may throw.
        /// </summary>
        bool IsFree(int level);
        BigNumber GetCost(int level);

        bool SupportsAdditive();
        bool SupportsMultiplicative();

        /// <summary>
        /// Only meaningful when SupportsAdditive is true; amount counts levels bought after
        /// baseLevel.
        /// </summary>
        BigNumber GetCumulativeCostAdd(int baseLevel, int amount);
        int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel);

        /// <summary>
        /// Only meaningful when SupportsMultiplicative is true; CM_Const supports neither path.
        /// </summary>
        BigNumber GetCumulativeCostMult(int baseLevel, int amount);
        int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel);
    }
}
