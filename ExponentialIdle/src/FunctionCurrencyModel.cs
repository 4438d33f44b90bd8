/*
 * Multiplicative currency shown as a left-side $ with two decimals, reading and writing
 * Function.Value directly.
 */
namespace ExponentialIdle
{
	public class FunctionCurrencyModel : MultiplicativeCurrencyModel
	{
		private readonly Function _function;
		public override BigNumber Value { get => _function.Value; set => _function.Value = value; }

		public FunctionCurrencyModel(Function function) : base("$", "\\$", typeof(FunctionCurrencyModel).Name, true, 2, 2)
		{
			_function = function;
		}
	}
}
