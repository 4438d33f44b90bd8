/*
 * Keeps each inner price for a run of levels: level L costs the inner model's level L / steps, so
 * with steps 10, levels 0 to 9 share inner level 0. Bulk methods split a range into a partial
 * first chunk, whole chunks in between and a partial last chunk. Whole chunks are priced through
 * the inner model's bulk methods scaled by steps. Mode support follows the inner model.
 */
namespace ExponentialIdle
{
	/// <summary>
	/// Cost is constant AT EVERY N levels, then increase
	/// </summary>
	public class StepwiseCostModel : ICostModel
	{
		private ICostModel _costModel;
		private int _steps;
		private BigNumber _stepsBigNumber;
		private int _maxChunkAmount;

		public StepwiseCostModel(ICostModel costModel, int steps)
		{
			_costModel = costModel;
			_steps = steps;
			_stepsBigNumber = BigNumber.From(_steps);
			_maxChunkAmount = int.MaxValue / _steps;
		}

		public BigNumber GetCost(int level)
		{
            return _costModel.GetCost(level / _steps);
		}

		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount)
		{

			int newLevel = baseLevel + amount;
			int oldChunk = baseLevel / _steps;
			int newChunk = newLevel / _steps;

			// When the whole range lies within one chunk, the cost is one price times the amount.
			if (oldChunk == newChunk)
			{
				return BigNumber.From(amount) * _costModel.GetCost(oldChunk);
			}

			int oldStep = baseLevel - (oldChunk * _steps);
			int newStep = newLevel - (newChunk * _steps);
			if (oldChunk + 1 == newChunk)
			{
				return (BigNumber.From(_steps - oldStep) * _costModel.GetCost(oldChunk)) + (BigNumber.From(newStep) * _costModel.GetCost(newChunk));
			}
			// Example: steps 10, base 7 and amount 25 give a newLevel of 32. That is 3 levels at
			// chunk 0, 2 levels at chunk 3, and 10 levels each for chunks 1 and 2, taken from the
			// inner sum over those two chunks.
			return (BigNumber.From(_steps - oldStep) * _costModel.GetCost(oldChunk)) + (BigNumber.From(newStep) * _costModel.GetCost(newChunk)) + (_stepsBigNumber * (_costModel.GetCumulativeCostAdd(oldChunk + 1, newChunk - oldChunk - 1)));
		}

		public BigNumber GetCumulativeCostMult(int baseLevel, int amount)
		{
			int newLevel = baseLevel + amount;
			int oldChunk = baseLevel / _steps;
			int newChunk = newLevel / _steps;

			if (oldChunk == newChunk)
			{
				return _costModel.GetCost(oldChunk).Pow(amount);
			}

			int oldStep = baseLevel - (oldChunk * _steps);
			int newStep = newLevel - (newChunk * _steps);
			if (oldChunk + 1 == newChunk)
			{
				return (_costModel.GetCost(oldChunk).Pow(_steps - oldStep)) * (_costModel.GetCost(newChunk).Pow(newStep));
			}
			// Uses the same split with products: partial chunks become powers, and the inner
			// product over whole chunks is raised to the power steps.
			return (_costModel.GetCost(oldChunk).Pow(_steps - oldStep)) * (_costModel.GetCost(newChunk).Pow(newStep)) * (_costModel.GetCumulativeCostMult(oldChunk + 1, newChunk - oldChunk - 1).Pow(_stepsBigNumber));
		}

		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			int chunk = baseLevel / _steps;
			int step = baseLevel - chunk * _steps;
			BigNumber cost = _costModel.GetCost(chunk);
			// If the current chunk is free, the method returns 1 at once.
			if (cost.IsZero) return 1;

			int maxFirstPassAmount = (int)System.Math.Min(int.MaxValue, (currency / cost).ToDouble());
			// Stops here if the currency runs out before the current chunk ends.
			if (maxFirstPassAmount <= _steps - step) return maxFirstPassAmount;
			maxFirstPassAmount = _steps - step;
			currency -= BigNumber.From(maxFirstPassAmount) * cost;
			// Each whole chunk costs steps times one inner level, so dividing by steps lets the
			// inner model count whole chunks directly.
			BigNumber secondPassCurrency = currency / _stepsBigNumber;

			int maxSecondPassChunkAmount = _costModel.GetMaxAffordableAmountAdd(secondPassCurrency, chunk + 1);

			if(maxSecondPassChunkAmount > 0) currency -= _costModel.GetCumulativeCostAdd(chunk + 1, maxSecondPassChunkAmount) * _stepsBigNumber;

			// This is the first chunk not wholly bought. A third pass buys part of it with what is
			// left, capped at steps.
			int lastChunk = chunk + maxSecondPassChunkAmount + 1;
			var lastStepCost = _costModel.GetCost(lastChunk);
			var maxThirdPassAmount = (int)System.Math.Min(int.MaxValue, (currency / lastStepCost).ToDouble());
			// Sums in long and caps at int.MaxValue. Example with inner costs k + 1, steps 10,
			// base 7 and currency 100: 3 levels cost 3, then 9.7 per level buys chunks 1 to 3 for
			// 90, then the remaining 7 buys 1 level at 5. The total is 34.
			return (int)System.Math.Min(int.MaxValue, maxFirstPassAmount + (long)maxSecondPassChunkAmount * _steps + System.Math.Min(maxThirdPassAmount, _steps));
		}

		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel)
		{
			int chunk = baseLevel / _steps;
			int step = baseLevel - chunk * _steps;
			BigNumber cost = _costModel.GetCost(chunk);
			if (cost.IsZero) return 1;

			int maxFirstPassAmount = (int)System.Math.Min(int.MaxValue, currency.LogB(cost).ToDouble());
			if (maxFirstPassAmount <= _steps - step) return maxFirstPassAmount;
			maxFirstPassAmount = _steps - step;
			currency /= cost.Pow(maxFirstPassAmount);
			// In the multiplicative version, the steps-th root takes the place of the division by
			// steps.
			BigNumber secondPassCurrency = currency.Pow(BigNumber.One / _stepsBigNumber);

			int maxSecondPassChunkAmount = _costModel.GetMaxAffordableAmountMult(secondPassCurrency, chunk + 1);
			if (maxSecondPassChunkAmount > 0) currency /= _costModel.GetCumulativeCostMult(chunk + 1, maxSecondPassChunkAmount).Pow(_stepsBigNumber);

			int lastChunk = chunk + maxSecondPassChunkAmount + 1;
			var lastStepCost = _costModel.GetCost(lastChunk);
			var maxThirdPassAmount = (int)System.Math.Min(int.MaxValue, currency.LogB(lastStepCost).ToDouble());
			return (int)System.Math.Min(int.MaxValue, maxFirstPassAmount + (long)maxSecondPassChunkAmount * _steps + System.Math.Min(maxThirdPassAmount, _steps));
		}

		public bool IsFree(int level) => _costModel.IsFree(level / _steps);

		public bool SupportsAdditive() => _costModel.SupportsAdditive();
		public bool SupportsMultiplicative() => _costModel.SupportsMultiplicative();
	}
}
