namespace ExponentialIdle
{
	/// <summary>
	/// The game time t and its step dt. The upgrades set Delta, the star bonuses FreeDelta, the
	/// rewards DeltaMultiplier and the acceleration button AccelerationMultiplier.
	/// </summary>
	public class Time
	{
		public Time()
		{
			Reset(ResetType.FullReset);
		}

		/// <summary>
		/// t starts again at every reset. The steps and multipliers clear only on a full reset:
		/// what sets them puts them back after each reset (Upgrades.Reset, StarBonuses.Update and
		/// Rewards.Update run after this one in Prestige.Perform).
		/// </summary>
		public void Reset(ResetType resetType)
		{
			Value = BigNumber.Zero;

			if (resetType == ResetType.FullReset)
			{
				Delta = BigNumber.One;
				FreeDelta = BigNumber.Zero;
				DeltaMultiplier = BigNumber.One;
				AccelerationEnabled = false;
				AccelerationActive = false;
				AccelerationMultiplier = BigNumber.One;
				AccelerationGracePeriod = 0;
				// Any positive length lets the first release enter the grace period, where
				// TimeUpdater draws a new length in (1,2] seconds.
				AccelerationMaxGracePeriod = 2;
			}
		}

		public BigNumber Value { get; set; }
		public BigNumber Delta { get; set; }
		public BigNumber FreeDelta { get; set; }
		public BigNumber DeltaMultiplier { get; set; }

		/// <summary>
		/// The free dt adds to the bought one. Example: Delta 2 and FreeDelta 1 give 3.
		/// </summary>
		public BigNumber BaseDelta => Delta + FreeDelta;

		/// <summary>
		/// The reward multiplier times the acceleration. Example: 1.5 and 2 give 3.
		/// </summary>
		public BigNumber DeltaMultipliers => DeltaMultiplier * AccelerationMultiplier;

		/// <summary>
		/// The dt of one second of game. Example: a base dt of 3 and multipliers of 3 give 9.
		/// </summary>
		public BigNumber EffectiveDelta => BaseDelta * DeltaMultipliers;

		public bool AccelerationEnabled { get; set; }
		public bool AccelerationActive { get; set; }
		public BigNumber AccelerationMultiplier { get; set; }
		public double AccelerationGracePeriod { get; set; }
		public double AccelerationMaxGracePeriod { get; set; }
	}
}
