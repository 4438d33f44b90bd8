namespace ExponentialIdle
{
	/// <summary>
	/// A bonus bought with stars. Its levels last until a full reset.
	/// </summary>
	public class StarBonus : Buyable
	{
		public StarBonus(int id, ICurrencyModel currencyModel, ICostModel costModel) : base(id, currencyModel, costModel)
		{

		}

		public override void Reset(ResetType resetType)
		{
			base.Reset(resetType);

			if (resetType == ResetType.FullReset)
			{
				BoughtLevel = 0;
			}
		}
	}
}
