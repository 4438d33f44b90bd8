/*
 * Describes a currency: a BigNumber value, its zero, units, formatting settings, and its own Add
 * and Subtract.
 */
namespace ExponentialIdle
{
    public interface ICurrencyModel
    {
        BigNumber Value { get; set; }
        BigNumber Zero { get; }

        string Units { get; }
        string UnitsLaTeX { get; }

        string TypeName { get; }
        bool IsMultiplicative { get; }
        bool LeftSide { get; }
        int Decimals { get; }
        int MaxDepth { get; }

        BigNumber Add(BigNumber lhs, BigNumber rhs);
        BigNumber Subtract(BigNumber lhs, BigNumber rhs);

        /// <summary>
        /// This is a separate member from Value, so implementers must define both.
        /// </summary>
        BigNumber value { get; set; }
    }
}
