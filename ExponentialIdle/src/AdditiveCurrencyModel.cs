/*
 * Base for currencies whose amounts combine by plain addition and subtraction; it passes
 * BigNumber.Zero up as the identity and reports itself as not multiplicative.
 */
namespace ExponentialIdle
{
	public abstract class AdditiveCurrencyModel : CurrencyModel
	{
		public AdditiveCurrencyModel(string units, string unitsLaTeX, string typeName, bool leftSide, int decimals, int maxDepth) : base(BigNumber.Zero, units, unitsLaTeX, typeName, leftSide, decimals, maxDepth)
		{
		}

		public override BigNumber Add(BigNumber lhs, BigNumber rhs) => lhs + rhs;
		public override BigNumber Subtract(BigNumber lhs, BigNumber rhs) => lhs - rhs;
		public override bool IsMultiplicative => false;
	}
}
