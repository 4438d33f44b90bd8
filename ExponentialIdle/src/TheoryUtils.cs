using System.Text;

namespace ExponentialIdle
{
	public static class TheoryUtils
	{
		/// <summary>
		/// Wraps LaTeX in the inline math delimiters that the labels render.
		/// </summary>
		public static string GetMath(string value) => "\\(" + value + "\\)";

		/// <summary>
		/// Shows a value changing into another, e.g. the effect of buying more levels.
		/// </summary>
		public static string GetMathTo(string from, string to) => "\\(" + from + "\\: \\rightarrow\\: " + to + "\\)";

		/// <summary>
		/// Value of an upgrade whose i-th bought level (i from 0) adds basePower^(i / stepLength):
		/// the gain per level is multiplied by basePower every stepLength levels. The fourth
		/// argument is the value at level 0. Example: base 2, step 10
		/// gives 10 at level 10, 12 at level 11 and 30 at level 20.
		/// </summary>
		public static BigNumber GetStepwisePowerSum(int level, double basePower, int stepLength, int offset = 0)
		{
			int fullSteps = level / stepLength;
			int remainder = level - fullSteps * stepLength;
			var power = BigNumber.From(basePower).Pow(BigNumber.From(fullSteps));

			// Whole steps sum to the geometric series stepLength * (b^k - 1) / (b - 1).
			var sum = BigNumber.From(stepLength) * (power - BigNumber.One) / BigNumber.From(basePower - 1);
			return sum + BigNumber.From(remainder) * power + BigNumber.From(offset);
		}

		/// <summary>
		/// Appends the factor n^m to an equation: n alone when m is 1, and nothing when m is 0 and
		/// omitWhenOne is set, since the factor is then 1.
		/// </summary>
		public static void AppendNPowM(StringBuilder builder, int n, int m, bool omitWhenOne)
		{
			AppendNPowM(builder, n.ToString(), m, "0", omitWhenOne);
		}

		public static void AppendNPowM(StringBuilder builder, string n, double m, string format, bool omitWhenOne)
		{
			if (m == 0)
			{
				if (!omitWhenOne)
				{
					builder.Append('1');
				}
			}
			else if (m == 1)
			{
				builder.Append(n);
			}
			else
			{
				builder.Append(n);
				builder.Append("^{");
				builder.Append(m.ToString(format));
				builder.Append('}');
			}
		}
	}
}
