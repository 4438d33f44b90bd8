namespace ExponentialIdle
{
	/// <summary>
	/// The current selected buy amounts.
	/// </summary>
	public class BuyAmounts
	{
		/// <summary>
		/// Each category keeps its own selection, and all start at one.
		/// </summary>
		public BuyAmount Variables { get; } = new BuyAmount();
		public BuyAmount Upgrades { get; } = new BuyAmount();
		public BuyAmount StarBonuses { get; } = new BuyAmount();
		public BuyAmount Researches { get; } = new BuyAmount();
	}
}
