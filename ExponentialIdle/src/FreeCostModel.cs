/*
 * Makes every level cost zero. Both modes report a count of 1 regardless of currency, with a range
 * sum of 0 and a range product of 1.
 */
namespace ExponentialIdle
{
	/// <summary>
	/// 0
	/// </summary>
	public class FreeCostModel : ICostModel
	{
		public bool IsFree(int level) => true;

		public BigNumber GetCost(int level) => BigNumber.Zero;

		public bool SupportsAdditive() => true;
		public BigNumber GetCumulativeCostAdd(int baseLevel, int amount) => BigNumber.Zero;
		public int GetMaxAffordableAmountAdd(BigNumber currency, int baseLevel) => 1;

		public bool SupportsMultiplicative() => true;
		public BigNumber GetCumulativeCostMult(int baseLevel, int amount) => 1;
		public int GetMaxAffordableAmountMult(BigNumber currency, int baseLevel) => 1;
	}
}
