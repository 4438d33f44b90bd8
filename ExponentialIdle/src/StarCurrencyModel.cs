/*
 * Additive ★ currency over Stars that spends by raising UsedAmount.
 */
namespace ExponentialIdle
{
	public class StarCurrencyModel : AdditiveCurrencyModel
	{
		private Stars _stars;
		/// <summary>
		/// Reads are rounded, but the setter works from the unrounded amount; setting 7 when 10 is
		/// usable adds 3 to UsedAmount.
		/// </summary>
		public override BigNumber Value { get => _stars.UsableAmount.Round(); set => _stars.UsedAmount += _stars.UsableAmount - value; }

		public StarCurrencyModel(Stars stars) : base("★", "\\star", typeof(StarCurrencyModel).Name, false, 0, 1)
		{
			_stars = stars;
		}
	}
}
