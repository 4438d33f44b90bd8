/*
 * Base for currencies whose amounts combine by multiplication: One is the identity, Add multiplies
 * and Subtract divides, so adding 3 to 2 gives 6 and subtracting 3 from 6 gives 2.
 */
namespace ExponentialIdle
{
	public abstract class MultiplicativeCurrencyModel : CurrencyModel
	{
		public MultiplicativeCurrencyModel(string units, string unitsLaTeX, string typeName, bool leftSide, int decimals, int maxDepth) : base(BigNumber.One, units, unitsLaTeX, typeName, leftSide, decimals, maxDepth)
		{
		}

		public override BigNumber Add(BigNumber lhs, BigNumber rhs) => lhs * rhs;
		public override BigNumber Subtract(BigNumber lhs, BigNumber rhs) => lhs / rhs;
		public override bool IsMultiplicative => true;
	}
}
