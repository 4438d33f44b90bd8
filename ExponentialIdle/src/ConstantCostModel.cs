/*
 * Charges the same cost for every level. A sum over a range is therefore that cost times the
 * count, and a product is the cost raised to the count.
 */
namespace ExponentialIdle
{
	/// <summary>
	/// Linear cost progression N.
	/// </summary>
	public class ConstantCostModel : ICostModel
	{
		private readonly BigNumber _cost;

		public ConstantCostModel(double cost) : this(BigNumber.From(cost)) { }
		public ConstantCostModel(BigNumber cost)
		{
			// A negative cost is clamped to zero, and a zero cost makes every level free.
			_cost = cost.Max(0);
		}

		public bool IsFree(int level) => _cost.IsZero;
		public BigNumber GetCost(int level) => _cost;

		public bool SupportsAdditive() => true;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => amount * _cost;
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel)
		{
			if (currency.Sign < 0)
			{
				return 0;
			}
			var maxAffordableAmount = currency / _cost;
			// The count is capped at int.MaxValue before conversion. Otherwise it is the truncated
			// quotient, so 25 with a cost of 10 gives 2.
			if (maxAffordableAmount > BigNumber.MaxInt)
			{
				return int.MaxValue;
			}
			else
			{
				return (int)maxAffordableAmount.ToDouble();
			}
		}

		public bool SupportsMultiplicative() => true;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => _cost.Pow(amount);
		/// <summary>
		/// The count is LogB of the currency with the cost as base, truncated.
		/// </summary>
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => (int)(currency.LogB(_cost)).ToDouble();
	}
}
