/*
 * Charges 2^(2^(L + Progress·level)), where L is log2(log2(initialCost)), so level 0 costs
 * initialCost. Only the multiplicative mode is supported. A product of costs over a range
 * collapses to one power of two, and the count is recovered by inverting that power.
 */
using System;
namespace ExponentialIdle
{
	public class DoubleExponentialCostModel : ICostModel
	{
		public double InitialLevel { get; private set; }
		public double Progress { get; private set; }

		private BigNumber _p;
		private BigNumber _costCoefficient;
		private BigNumber _twoPowCoeff;

		private double _initialLevelOffset;
		private double _progressOffset;

		public DoubleExponentialCostModel(BigNumber initialCost, double progress)
		{
			InitialLevel = initialCost.Log2().Log2().ToDouble();
			Progress = progress;

			var a = Math.Log10(Math.Log10(2));
			var b = Math.Log10(2);

			// These offsets make the double Exp10 in GetCost match that formula, because 10^(b·(L
			// + Progress·level) + a) equals 2^(L + Progress·level)·log10(2).
			_initialLevelOffset = b * InitialLevel + a;
			_progressOffset = Progress * b;

			var r = BigNumber.Two.Pow(BigNumber.From(InitialLevel));
			_p = BigNumber.Two.Pow(BigNumber.From(Progress));
			// The exponents form a geometric series in p = 2^Progress. A product over a range is
			// therefore 2^(coefficient·(p^(base+amount) − p^base)).
			_costCoefficient = r / (_p - 1);
			_twoPowCoeff = BigNumber.Two.Pow(_costCoefficient);
		}

		public bool IsFree(int level) => false;
		public BigNumber GetCost(int level) => BigNumber.From(level * _progressOffset + _initialLevelOffset).Exp10().Exp10();

		public bool SupportsAdditive() => false;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => 0;
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => 0;

		public bool SupportsMultiplicative() => true;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount)
		{
			BigNumber pBase = _p.Pow(baseLevel);
			BigNumber pNext = _p.Pow(baseLevel + amount);
			return _twoPowCoeff.Pow(pNext - pBase);
		}

		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel)
		{
			BigNumber pBase = _p.Pow(baseLevel);
			BigNumber res = currency.Log2();
			res /= _costCoefficient;
			res += pBase;
			// Solves that product for base+amount using log2(currency)/coefficient + p^base. It
			// then subtracts the base level and truncates.
			res = res.LogB(_p);
			return (int)res.ToDouble() - baseLevel;
		}
	}
}
