/*
 * Builds the parameter-count phrase for exception messages, for example count 2 gives "with 2
 * parameters".
 */
namespace ExponentialIdle.Js
{
	static partial class FunctionCallHelper
	{
		private static string GetExceptionParameterText(int count)
		{
			switch (count)
			{
				case 0: return "without parameters";
				case 1: return "with 1 parameter";
				default: return $"with {count.ToString()} parameters";
			}
		}
	}
}
