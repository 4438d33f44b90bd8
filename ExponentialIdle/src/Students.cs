namespace ExponentialIdle
{
	/// <summary>
	/// Students (sigma) are earned by graduating and spent on researches.
	/// </summary>
	public class Students
	{
		public Students()
		{
			Reset(ResetType.FullReset);
		}

		/// <summary>
		/// Only a full reset clears them: a graduation writes the new amount after its resets, and
		/// the research levels they bought survive it.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				Amount = BigNumber.Zero;
				UsedAmount = BigNumber.Zero;
			}
		}

		public BigNumber Amount { get; set; }
		public BigNumber UsedAmount { get; set; }
		public BigNumber UsableAmount => Amount - UsedAmount;
	}
}
