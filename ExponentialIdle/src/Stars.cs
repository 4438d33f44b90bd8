using System;

namespace ExponentialIdle
{
	/// <summary>
	/// Stars come from taps, ticks, minigames and achievements, and are spent on star bonuses.
	/// </summary>
	public class Stars
	{
		/// <summary>
		/// The chance of a star for one tap, or for one unit of game time (one second at dt 1).
		/// </summary>
		private const double BaseProbability = 0.01;

		public Stars()
		{
			Reset(ResetType.FullReset);
		}

		/// <summary>
		/// Stars are kept through every reset but a full one.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				TapAmount = BigNumber.Zero;
				TickAmount = BigNumber.Zero;
				MinigameAmount = BigNumber.Zero;
				AchievementAmount = BigNumber.Zero;
				UsedAmount = BigNumber.Zero;
				PermanentUsedAmount = BigNumber.Zero;
			}
		}

		/// <summary>
		/// The expected number of stars for rate seconds (or taps) at the given dt. The chance
		/// grows with the number of digits of dt, since dt doubles with each upgrade level and reaches sizes
		/// where a linear rule would pay billions of stars a tick. It can exceed 1; StarManager
		/// grants the whole part and draws the fraction. Example: 50 seconds at dt 1000 give 2.
		/// </summary>
		public double GetEffectiveProbability(double rate, double dt) => BaseProbability * rate * (1 + Math.Log10(Math.Max(1, dt)));

		public BigNumber TapAmount { get; set; }
		public BigNumber TickAmount { get; set; }
		public BigNumber MinigameAmount { get; set; }
		public BigNumber AchievementAmount { get; set; }
		public BigNumber UsedAmount { get; set; }
		/// <summary>
		/// Stars spent for good, such as the minigames unlocked in RewardsPopup. Star bonuses,
		/// the permanent variable levels among them, are paid from UsedAmount.
		/// </summary>
		public BigNumber PermanentUsedAmount { get; set; }

		public BigNumber Amount => TapAmount + TickAmount + MinigameAmount + AchievementAmount;
		public BigNumber TotalUsedAmount => UsedAmount + PermanentUsedAmount;
		public BigNumber UsableAmount => Amount - TotalUsedAmount;
	}
}
