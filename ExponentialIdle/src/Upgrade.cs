namespace ExponentialIdle
{
	/// <summary>
	/// An upgrade of the main equation, bought with f, μ or ψ. Its levels survive the resets
	/// narrower than the one given at construction.
	/// </summary>
	public class Upgrade : Buyable
	{
		private readonly ResetType _clearedBy;

		/// <summary>
		/// What the upgrade applies at its current level: a multiplier, an exponent or a count.
		/// </summary>
		public BigNumber Power { get; set; } = BigNumber.One;

		public Upgrade(int id, ICurrencyModel currencyModel, ICostModel costModel, ResetType clearedBy) : base(id, currencyModel, costModel)
		{
			_clearedBy = clearedBy;
		}

		/// <summary>
		/// ResetType runs from the narrowest reset to the widest, so every reset from _clearedBy on
		/// zeroes the levels.
		/// </summary>
		public override void Reset(ResetType resetType)
		{
			base.Reset(resetType);

			if (resetType >= _clearedBy)
			{
				BoughtLevel = 0;
			}
		}
	}
}
