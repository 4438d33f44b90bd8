namespace ExponentialIdle
{
	/// <summary>
	/// An upgrade bought inside a theory. Milestone upgrades are made with neither currency nor
	/// cost: Theory.AddMilestoneUpgrade sets both. The theory clears the levels on a full reset.
	/// </summary>
	public class TheoryUpgrade : Buyable
	{
		public TheoryUpgrade(int id) : this(id, null, null)
		{

		}

		public TheoryUpgrade(int id, ICurrencyModel currencyModel, ICostModel costModel) : base(id, currencyModel, costModel)
		{

		}
	}
}
