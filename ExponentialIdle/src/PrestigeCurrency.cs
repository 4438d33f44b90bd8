/*
 * Holds the two prestige currencies, mu as Prestige and psi as Supremacy; a supremacy zeroes
 * Prestige only, a graduation or full reset zeroes both, and a plain prestige keeps both.
 */
namespace ExponentialIdle
{
	public class PrestigeCurrency : NotifyPropertyChangedBase
	{
		private BigNumber _prestige = BigNumber.Zero;
		private BigNumber _supremacy = BigNumber.Zero;

		public BigNumber Prestige
		{ 
			get => _prestige; 
			set => SetField(ref _prestige, value); 
		}

		public BigNumber Supremacy
		{
			get => _supremacy;
			set => SetField(ref _supremacy, value);
		}

		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.Supremacy)
			{
				Prestige = BigNumber.Zero;
			}

			if (resetType == ResetType.Graduation || resetType == ResetType.FullReset)
			{
				Prestige = BigNumber.Zero;
				Supremacy = BigNumber.Zero;
			}
		}
    }
}
