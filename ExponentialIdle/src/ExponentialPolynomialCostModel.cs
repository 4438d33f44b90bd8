/*
 * Charges initialCost·2^(progress·level^exponent). For example, progress 1 and exponent 2 make
 * level 3 cost 512 times the initial cost. Neither bulk mode is supported: range sums return 0,
 * range products return 1 and counts return 0.
 */
using System;

namespace ExponentialIdle
{
	public class ExponentialPolynomialCostModel : ICostModel
	{
		private readonly BigNumber _initialCost;
		private readonly double _progress;
		private readonly double _exponent;

		public ExponentialPolynomialCostModel(BigNumber initialCost, double progress, double exponent)
		{
			_initialCost = initialCost;
			_progress = progress;
			_exponent = exponent;
		}

		public bool IsFree(int level) => false;
		public BigNumber GetCost(int level) => _initialCost * BigNumber.Two.Pow(BigNumber.From(Math.Pow(level, _exponent) * _progress));

		public bool SupportsAdditive() => false;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => BigNumber.Zero;
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => 0;

		public bool SupportsMultiplicative() => false;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;
	}
}
