/*
 * Additive currency that holds its own balance, which starts at zero.
 */
namespace ExponentialIdle
{
	public class CustomAdditiveCurrencyModel : AdditiveCurrencyModel
	{
		private static int _uniqueId = 0;

		public override BigNumber Value { get; set; } = BigNumber.Zero;

		/// <summary>
		/// TypeName reads the counter before it is incremented, so the first instance is
		/// CustAddCurrModel0.
		/// </summary>
		public CustomAdditiveCurrencyModel(string symbol, string latexSymbol, int decimals) : base(symbol, latexSymbol, "CustAddCurrModel" + _uniqueId.ToString(), false, decimals, 2)
		{
			_uniqueId++;
		}
	}
}
