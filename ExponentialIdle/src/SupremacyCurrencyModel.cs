/*
 * Additive currency backed by PrestigeCurrency.Supremacy, shown as ψ with two decimals and a
 * maximum script depth of 1.
 */
namespace ExponentialIdle
{
	public class SupremacyCurrencyModel : AdditiveCurrencyModel
	{
		private PrestigeCurrency _prestigeCurrency;

		public override BigNumber Value { get => _prestigeCurrency.Supremacy; set => _prestigeCurrency.Supremacy = value; }

		public SupremacyCurrencyModel(PrestigeCurrency prestigeCurrency) : base("ψ", "\\psi", typeof(SupremacyCurrencyModel).Name, false, 2, 1)
		{
			_prestigeCurrency = prestigeCurrency;
		}
	}
}
