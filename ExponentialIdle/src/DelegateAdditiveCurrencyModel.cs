/*
 * Additive currency whose balance lives elsewhere: each read of Value calls the supplied getter,
 * and each write calls the supplied setter.
 */
using System;

namespace ExponentialIdle
{
	public class DelegateAdditiveCurrencyModel : AdditiveCurrencyModel
	{
		private static int _uniqueId = 0;

		public override BigNumber Value { get => _getCurrency(); set => _setCurrency(value); }

		/// <summary>
		/// The id counter is separate from CustomAdditiveCurrencyModel's, so the first instance
		/// here is DeleAddCurrModel0.
		/// </summary>
		public DelegateAdditiveCurrencyModel(string symbol, string latexSymbol, int decimals, Func<BigNumber> getCurrency, Action<BigNumber> setCurrency) : base(symbol, latexSymbol, "DeleAddCurrModel" + _uniqueId.ToString(), false, decimals, 2)
		{
			_uniqueId++;

			_getCurrency = getCurrency;
			_setCurrency = setCurrency;
		}

		private Func<BigNumber> _getCurrency;
		private Action<BigNumber> _setCurrency;
	}
}
