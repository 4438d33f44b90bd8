/*
 * Wraps caller-supplied delegates as a cost model. It always gives a per-level cost, but gives
 * additive sums and counts only when both optional delegates are supplied. Multiplicative mode is
 * never supported and answers with 1 and 0.
 */
using System;
using System.Numerics;

namespace ExponentialIdle
{
	public class CustomCostModel : ICostModel
	{
		private readonly Func<int, BigNumber> _getCost;
		private readonly Func<int, int, BigNumber> _getCumulativeCostAdd;
		private readonly Func<int, BigNumber, int> _getMaxAffordableAmountAdd;
		/// <summary>
		/// Holds -1 until the first level is checked, since IsFree caches only the last level asked
		/// about.
		/// </summary>
		private int _currentLevelFreeCalc = -1;
		private bool _isCurrentLevelFree;
		private bool _supportsAdditive;

		public CustomCostModel(Func<int, BigNumber> getCost) : this(getCost, null, null) { }
		public CustomCostModel(Func<int, BigNumber> getCost, Func<int, int, BigNumber> getCumulativeCostAdd, Func<int, BigNumber, int> getMaxAffordableAmountAdd)
		{
			_getCost = getCost;
			_getCumulativeCostAdd = getCumulativeCostAdd;
			_getMaxAffordableAmountAdd = getMaxAffordableAmountAdd;

			_supportsAdditive = getCumulativeCostAdd != null && getMaxAffordableAmountAdd != null;
		}

		public bool IsFree(int level)
		{
			// Recomputes only when the level differs from the previous call, so repeated checks of
			// one level call getCost only once.
			if (_currentLevelFreeCalc != level)
			{
				_currentLevelFreeCalc = level;
				_isCurrentLevelFree = GetCost(level).IsZero;
			}
			return _isCurrentLevelFree;
		}
		public BigNumber GetCost(int level) => _getCost(level);

		public bool SupportsAdditive() => _supportsAdditive;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => _getCumulativeCostAdd(baseLevel, amount);
		/// <summary>
		/// The delegate takes the level first and the currency second, the reverse of this method's
		/// parameters.
		/// </summary>
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => _getMaxAffordableAmountAdd(baseLevel, currency);

		public bool SupportsMultiplicative() => false;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;
	}
}
