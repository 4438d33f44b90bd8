/*
 * Holds one layer value; Reset zeroes it for every reset type, and the parameterless constructor
 * leaves it null.
 */
namespace ExponentialIdle
{
	public class FunctionLayer
	{
		public FunctionLayer()
		{
		}

		public FunctionLayer(BigNumber value)
		{
			Value = value;
		}

		public void Reset(ResetType resetType)
		{
			Value = BigNumber.Zero;
		}

		public BigNumber Value { get; set; }
	}
}
