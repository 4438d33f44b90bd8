/*
 * Wraps another cost model with one extra free level in front, so level n here is level n − 1 of
 * the inner model. A bulk range starting at level 0 drops that free level and asks the inner model
 * for one level fewer. Affordable counts from level 0 add one for the free level. Mode support
 * follows the inner model.
 */
namespace ExponentialIdle
{
	public class FirstFreeCostModel : ICostModel
	{
		private ICostModel _costModel;
		private bool _isAdditive;

		public FirstFreeCostModel(ICostModel costModel) : this(costModel, true) { }

		public FirstFreeCostModel(ICostModel costModel, bool isAdditive)
		{
			_costModel = costModel;
			_isAdditive = isAdditive;
		}

		/// <summary>
		/// Level 0 is always free, and a later level is free when the inner model's shifted level
		/// is free.
		/// </summary>
		public bool IsFree(int level) => level == 0 || _costModel.IsFree(level - 1);

		public BigNumber GetCost(int level)
		{
			if (level > 0)
			{
				return _costModel.GetCost(level - 1);
			}
			else
			{
				// The free level costs the neutral value of the chosen mode: 0 for sums and 1 for
				// products.
				if (_isAdditive)
				{
					return BigNumber.Zero;
				}
				else
				{
					return BigNumber.One;
				}
			}
		}

		public bool SupportsAdditive() => _costModel.SupportsAdditive();
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount)
		{
			if (baseLevel == 0 && amount <= 1)
			{
				return 0;
			}
			else if (baseLevel == 0)
			{
				return _costModel.GetCumulativeCostAdd(0, amount - 1);
			}
			else
			{
				return _costModel.GetCumulativeCostAdd(baseLevel - 1, amount);
			}
		}
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			if (baseLevel == 0)
            {
				// Example: an inner cost of 10 per level and currency 25 buy 2 paid levels plus
				// the free one, giving 3.
				return _costModel.GetMaxAffordableAmountAdd(currency, 0) + 1;
			}
			else
            {
				return _costModel.GetMaxAffordableAmountAdd(currency, baseLevel - 1);
			}
		}

		public bool SupportsMultiplicative() => _costModel.SupportsMultiplicative();
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount)
		{
			if (baseLevel == 0 && amount <= 1)
			{
				return BigNumber.One;
			}
			else if (baseLevel == 0)
			{
				return _costModel.GetCumulativeCostMult(0, amount - 1);
			}
			else
			{
				return _costModel.GetCumulativeCostMult(baseLevel - 1, amount);
			}
		}
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel)
		{
			if (baseLevel == 0)
			{
				return _costModel.GetMaxAffordableAmountMult(currency, 0) + 1;
			}
			else
			{
				return _costModel.GetMaxAffordableAmountMult(currency, baseLevel - 1);
			}
		}
	}
}
