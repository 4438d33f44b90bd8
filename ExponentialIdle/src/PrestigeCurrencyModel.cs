/*
 * Additive currency backed by PrestigeCurrency.Prestige, shown as μ with two decimals and a
 * maximum script depth of 1.
 */
namespace ExponentialIdle
{
	public class PrestigeCurrencyModel : AdditiveCurrencyModel
	{
		private readonly PrestigeCurrency _prestigeCurrency;
		public override BigNumber Value { get => _prestigeCurrency.Prestige; set => _prestigeCurrency.Prestige = value; }

		public PrestigeCurrencyModel(PrestigeCurrency prestigeCurrency) : base("μ", "\\mu", typeof(PrestigeCurrencyModel).Name, false, 2, 1)
		{
			_prestigeCurrency = prestigeCurrency;
		}
	}
}
