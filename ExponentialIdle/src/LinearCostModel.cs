/*
 * Charges initialCost + progress·level, with both values clamped to zero or more, and supports
 * only the additive mode. Range sums are arithmetic series, and counts come from solving that
 * series as a quadratic.
 */
using System;

namespace ExponentialIdle
{
	/// <summary>
	/// N + r * level
	/// </summary>
	public class LinearCostModel : ICostModel
	{
		private readonly BigNumber _initialCost;
		private readonly BigNumber _progress;

		public LinearCostModel(double initialCost, double progress) : this(BigNumber.From(initialCost), BigNumber.From(progress)) { }
		public LinearCostModel(double initialCost, BigNumber progress) : this(BigNumber.From(initialCost), progress) { }
		public LinearCostModel(BigNumber initialCost, double progress) : this(initialCost, BigNumber.From(progress)) { }
		public LinearCostModel(BigNumber initialCost, BigNumber progress)
		{
			_initialCost = initialCost.Max(0);
			_progress = progress.Max(0);
		}

		public bool IsFree(int level)
		{
			// A level is free only when the initial cost is zero and the level is either level 0
			// or the progress is zero too.
			if (_initialCost.IsZero)
			{
				if (level == 0)
				{
					return true;
				}
				else if (_progress.IsZero)
				{
					return true;
				}
			}
			return false;
		}

		public BigNumber GetCost(int level) => _initialCost + BigNumber.From(level) * _progress;
		
		public bool SupportsAdditive() => true;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount)
		{
			var a = BigNumber.From(baseLevel);
			var n = BigNumber.From(amount);
			var r = _progress;
			var n_0 = _initialCost;
			// Sums amount terms of an arithmetic series as amount·(initialCost + progress·(base +
			// (amount − 1)/2)). For example, costs 10, 12 and 14 give 3·(10 + 2·1) = 36.
			return (r * (a + BigNumber.From(amount - 1) * BigNumber.Half) + n_0) * n;
		}
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			if (currency.Sign < 0)
			{
				return 0;
			}
			if (_progress.IsZero)
			{
				if (_initialCost.IsZero)
				{
					return 0;
				}
				else
				{
					return (int)Math.Min(int.MaxValue, (currency / _initialCost).ToDouble());
				}
			}

			var a = BigNumber.From(baseLevel);
			var r = _progress;
			var n_0 = _initialCost;
			var x = currency;
			var twoR = 2 * r;
			// Takes the larger root of (progress/2)·n² + (initialCost + progress·(base − 1/2))·n −
			// currency = 0. With the example above and currency 36, it gives (2 − 20 + 2·15)/4 =
			// 3.
			BigNumber result = (r - 2 * n_0 - twoR * a + 2 * (twoR * x + (n_0 + r * (a - BigNumber.Half)).Square()).Sqrt()) / twoR;
			return (int)Math.Min(int.MaxValue, result.ToDouble());
		}

		public bool SupportsMultiplicative() => false;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;
	}
}
