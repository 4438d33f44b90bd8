/*
 * Prices levels below a boundary with a first cost model and levels from the boundary on with a
 * second model, whose levels restart at zero. Each method checks whether the range lies wholly on
 * one side and delegates if it does. A range that crosses the boundary is split into the part up
 * to the boundary and the rest, counted from level zero of the second model. A mode is supported
 * only when both inner models support it.
 */
namespace ExponentialIdle
{
	public class CompositeCostModel : ICostModel
	{
		private int _maxLevel;
		private ICostModel _firstCostModel;
		private ICostModel _secondCostModel;

		private bool _supportsAdditive;
		private bool _supportsMultiplicative;

		public CompositeCostModel(int maxLevel, ICostModel firstModel, ICostModel secondCostModel)
		{
			_maxLevel = maxLevel;
			_firstCostModel = firstModel;
			_secondCostModel = secondCostModel;

			_supportsAdditive = _firstCostModel.SupportsAdditive() && _secondCostModel.SupportsAdditive();
			_supportsMultiplicative = _firstCostModel.SupportsMultiplicative() && _secondCostModel.SupportsMultiplicative();
		}

		public BigNumber GetCost(int level)
		{
			// Example: with a boundary of 10, level 12 is priced as level 2 of the second model.
			if (level >= _maxLevel)
			{
				return _secondCostModel.GetCost(level - _maxLevel);
			}
			return _firstCostModel.GetCost(level);
		}

		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount)
		{
			if (baseLevel >= _maxLevel)
			{
				return _secondCostModel.GetCumulativeCostAdd(baseLevel - _maxLevel, amount);
			}
			else if (baseLevel + amount <= _maxLevel)
			{
				return _firstCostModel.GetCumulativeCostAdd(baseLevel, amount);
			}
			// Example: boundary 10, base 8 and amount 5 give levels 8 and 9 from the first model
			// plus levels 0 to 2 from the second.
			return _firstCostModel.GetCumulativeCostAdd(baseLevel, _maxLevel - baseLevel) + _secondCostModel.GetCumulativeCostAdd(0, baseLevel + amount - _maxLevel);
		}

		public BigNumber GetCumulativeCostMult(int baseLevel, int amount)
		{
			if (baseLevel >= _maxLevel)
			{
				return _secondCostModel.GetCumulativeCostMult(baseLevel - _maxLevel, amount);
			}
			else if (baseLevel + amount <= _maxLevel)
			{
				return _firstCostModel.GetCumulativeCostMult(baseLevel, amount);
			}
			// In multiplicative mode the two parts combine by product instead of sum.
			return _firstCostModel.GetCumulativeCostMult(baseLevel, _maxLevel - baseLevel) * _secondCostModel.GetCumulativeCostMult(0, baseLevel + amount - _maxLevel);
		}

		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			if (baseLevel >= _maxLevel)
			{
				return _secondCostModel.GetMaxAffordableAmountAdd(currency, baseLevel - _maxLevel);
			}

			// The first model knows nothing of the boundary, so its answer may run past it. Only
			// when it does is the second model consulted.
			var maxFirst = _firstCostModel.GetMaxAffordableAmountAdd(currency, baseLevel);
			if (baseLevel + maxFirst <= _maxLevel)
			{
				return maxFirst;
			}

			// First pays for finishing the levels before the boundary. Whatever is left then buys
			// second-model levels starting from zero.
			var leftoverCurrency = currency - GetCumulativeCostAdd(baseLevel, _maxLevel - baseLevel);

			var remaining = _secondCostModel.GetMaxAffordableAmountAdd(leftoverCurrency, 0);
			var offset = _maxLevel - baseLevel;
			// Guards the addition of the levels before the boundary, so the count caps at
			// int.MaxValue instead of overflowing.
			if (int.MaxValue - offset < remaining)
			{
				return int.MaxValue;
			}
			return remaining + offset;
		}

		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel)
		{
			if (baseLevel >= _maxLevel)
			{
				return _secondCostModel.GetMaxAffordableAmountMult(currency, baseLevel - _maxLevel);
			}
			var maxFirst = _firstCostModel.GetMaxAffordableAmountMult(currency, baseLevel);
			if (baseLevel + maxFirst <= _maxLevel)
			{
				return maxFirst;
			}

			// Multiplicative mode removes the cost already paid by division rather than
			// subtraction.
			var leftoverCurrency = currency / GetCumulativeCostMult(baseLevel, _maxLevel - baseLevel);

			var remaining = _secondCostModel.GetMaxAffordableAmountMult(leftoverCurrency, 0);
			var offset = _maxLevel - baseLevel;
			if (int.MaxValue - offset < remaining)
			{
				return int.MaxValue;
			}
			return remaining + offset;
		}

		public bool IsFree(int level)
		{
			if (level >= _maxLevel)
			{
				return _secondCostModel.IsFree(level - _maxLevel);
			}
			return _firstCostModel.IsFree(level);
		}

		public bool SupportsAdditive() => _supportsAdditive;
		public bool SupportsMultiplicative() => _supportsMultiplicative;
	}
}
