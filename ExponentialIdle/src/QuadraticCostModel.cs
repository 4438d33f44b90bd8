/*
 * Charges initialCost·(1 + progress·level)², so progress 0.5 makes level 2 cost 4 times the
 * initial cost. Neither bulk mode is supported: range sums return 0, range products return 1 and
 * counts return 0.
 */
namespace ExponentialIdle
{
	/// <summary>
	/// N * (1 + r * level)^2
	/// </summary>
	public class QuadraticCostModel : ICostModel
	{
		private readonly BigNumber _initialCost;
		private readonly double _progress;

		public QuadraticCostModel(BigNumber initialCost, double progress)
		{
			_initialCost = initialCost;
			_progress = progress;
		}

		public bool IsFree(int level) => false;
		public BigNumber GetCost(int level) => _initialCost * BigNumber.From(1 + level * _progress).Square();

		public bool SupportsAdditive() => false;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => BigNumber.Zero;
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => 0;

		public bool SupportsMultiplicative() => false;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => BigNumber.One;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 0;
	}
}
