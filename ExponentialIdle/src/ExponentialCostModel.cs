/*
 * Charges InitialCost·2^(Progress·level) and supports only the additive mode. Range sums use the
 * closed form of a geometric series, and counts invert that form with a logarithm in base r =
 * 2^Progress.
 */
using System;

namespace ExponentialIdle
{
	/// <summary>
	/// N * r^level
	/// </summary>
	public class ExponentialCostModel : ICostModel
	{
		private static double _log10Term = Math.Log10(2);

		public BigNumber InitialCost { get; private set; }
		public BigNumber Log10InitialCost { get; private set; }
		public BigNumber Progress { get; private set; }
		private BigNumber _r;

		public ExponentialCostModel(double initialCost, double progress) : this(BigNumber.From(initialCost), BigNumber.From(progress)) { }
		public ExponentialCostModel(double initialCost, BigNumber progress) : this(BigNumber.From(initialCost), progress) { }
		public ExponentialCostModel(BigNumber initialCost, double progress) : this(initialCost, BigNumber.From(progress)) { }
		public ExponentialCostModel(BigNumber initialCost, BigNumber progress)
		{
			InitialCost = initialCost.Max(1e-15); // we have an issue with low values
			Log10InitialCost = InitialCost.Log10();
			Progress = progress.Max(1e-15);
			_r = BigNumber.Two.Pow(Progress);
		}

		public bool IsFree(int level) => false;
		/// <summary>
		/// Works in log10 space, adding level·Progress·log10(2) to log10(InitialCost) before a
		/// single Exp10.
		/// </summary>
		public BigNumber GetCost(int level) => (_log10Term * level * Progress + Log10InitialCost).Exp10();
		
		public bool SupportsAdditive() => true;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount)
		{
			if (Progress.IsZero)
			{
				return amount * InitialCost;
			}
			// Example: InitialCost 10, Progress 1 (so r = 2), base 0 and amount 3 give 10·(1 −
			// 8)/(1 − 2) = 70. That is the sum of 10, 20 and 40.
			return InitialCost * (_r.Pow(baseLevel) - _r.Pow(baseLevel + amount)) / (1 - _r);
		}

		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			if (currency.Sign < 0)
			{
				return 0;
			}

			if (Progress.IsZero)
			{
				var maxAffordableAmount = currency / InitialCost;
				if (maxAffordableAmount > BigNumber.MaxInt)
				{
					return int.MaxValue;
				}
				else
				{
					return (int)maxAffordableAmount.ToDouble();
				}
			}
			var a = 1 - _r;
			// Solves that sum for the end level. With currency 70 and base 0, 1 − 70·(−1)/10 = 8,
			// whose base-2 log is 3.
			var logB = (_r.Pow(baseLevel) - currency * a / InitialCost).LogB(_r);

			// Caps the end level at int.MaxValue before truncating, then subtracts the base level
			// to give the count.
			return (int)Math.Min(int.MaxValue, logB.ToDouble()) - baseLevel;
		}

		public bool SupportsMultiplicative() => false;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;
	}
}
