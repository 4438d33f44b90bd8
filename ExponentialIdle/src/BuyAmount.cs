/*
 * Steps the selected buy quantity through 1, 10, 25, 100 and Max on each Next call. Max is stored
 * as the sentinel -1, which IsMax checks for.
 */
namespace ExponentialIdle
{
	public class BuyAmount : NotifyPropertyChangedBase
	{
		public const int One = 1;
		public const int Ten = 10;
		public const int TwentyFive = 25;
		public const int Hundred = 100;
		public const int Max = -1;

		private int _amount = 1;
		public int Amount
		{
			get => _amount;
			set => SetField(ref _amount, value);
		}

		public bool IsMax => _amount == Max;

		public void Next()
		{
			if (Amount == One)
			{
				Amount = Ten;
			}
			else if (Amount == Ten)
			{
				Amount = TwentyFive;
			}
			else if (Amount == TwentyFive)
			{
				Amount = Hundred;
			}
			else if (Amount == Hundred)
			{
				Amount = Max;
			}
			else
			{
				// This branch covers Max and any value outside the cycle, such as 50, and sends
				// both back to 1.
				Amount = One;
			}
		}
	}
}
