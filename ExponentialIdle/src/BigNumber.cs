/*
 * Represents numbers far beyond double range as a sign, a double Exponent and a nesting Depth. At
 * Depth 0 the value is Sign * Exponent, and at Depth 1 it is Sign * 10^(Exponent + 6). Normalize
 * moves any Exponent of 1e6 or more up a level by taking log10(Exponent / 1e6), and moves a
 * negative Exponent back down. Arithmetic uses plain double math when depths are small, log or
 * log-log space in between, and keeps only the larger operand when the gap is too wide. Operators
 * copy the left operand and call the InPlace methods, which mutate and return this.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace ExponentialIdle
{

	public class BigNumber
	{
		/// <summary>
		/// One shared exception instance is thrown for every undefined case: division by zero, the
		/// log of a value that is not positive, and a negative base or a zero base with a power
		/// that is not positive.
		/// </summary>
		public class BigNumberException : Exception { }
		static BigNumberException _exception = new BigNumberException();

		/// <summary>
		/// Normalize raises Depth until Exponent is below this bound.
		/// </summary>
		const double _limit = 1_000_000.0;
		/// <summary>
		/// This is the offset subtracted from a Depth 1 Exponent, so Exponent + 6 is the value's
		/// log10.
		/// </summary>
		const double _logLimit = 6; // == Log(_limit);

		/// <summary>
		/// IsZero and the zero checks in arithmetic look only at this field, so Sign 0 means zero
		/// whatever Exponent and Depth hold.
		/// </summary>
		public int Sign { get; set; }
		public double Exponent { get; set; }
		/// <summary>
		/// 0 is a plain value and 1 is one log10 less the 6 offset; each further level comes from
		/// one more log10(x / 1e6) in Normalize.
		/// </summary>
		public int Depth { get; set; }

		[JsonIgnore]
		public bool IsZero { get { return Sign == 0; } }

		public static BigNumber From(int value) { return new BigNumber(value); }
		public static BigNumber From(double value) { return new BigNumber(value); }
		/// <summary>
		/// A string that does not parse gives zero rather than an error.
		/// </summary>
		public static BigNumber From(string value) { BigNumber.TryParse(value, out var result); return result; }
		public static bool TryParse(string value, out BigNumber result)
		{
			if (TryParse(value, out var sign, out var exponent, out var depth))
			{
				result = new BigNumber(sign, exponent, depth);
				return true;
			}
			// On failure, result is the shared static Zero itself, not a copy.
			result = BigNumber.Zero;
			return false;
		}

		/// <summary>
		/// Fills the three fields from text in one of three forms, told apart by how many parts a
		/// split on 'e' gives. The caller's constructor then normalizes them.
		/// </summary>
		public static bool TryParse(string valueString, out int sign, out double exponent, out int depth)
		{
			sign = 0;
			exponent = 0;
			depth = 0;

			var split = valueString.Split('e');
			if (split.Length == 1)
			{
				// Old format = sign + exponent
				if (double.TryParse(split[0], out var exponentD) && IsDoubleFinite(exponentD))
				{
					// A bare number such as -123.5 becomes sign -1 and Exponent 123.5 at Depth 0,
					// and Normalize lifts it if it is 1e6 or more.
					sign = Math.Sign(exponentD);
					exponent = Math.Abs(exponentD);
					return true;
				}
			}
			else if (split.Length == 2)
			{
				// New format = signedBase + "e" + exponent

				// fix "[empty/-]e^{n}x" case
				if (string.IsNullOrEmpty(split[0])) { split[0] = "1"; }
				else if (split[0] == "-") { split[0] = "-1"; }

				// "e^{n}x" new format when depth > 2
				if (split[1].StartsWith("^{"))
				{
					// For "e^{3}5", the parts after "^{" are "3" and "5", which give depth 3 and
					// exponent 5.
					var split2 = split[1].Substring(2).Split('}');
					if (split2.Length == 2 && int.TryParse(split2[0], out depth) && double.TryParse(split2[1], out exponent) && IsDoubleFinite(exponent))
					{
						// Only a leading minus in the part before 'e' is read; any digits there
						// are ignored.
						sign = split[0].Length >= 1 && split[0][0] == '-' ? -1 : 1;
						// The 6 offset applies at every depth above 0, so "e^{3}5" becomes depth 3
						// with exponent -1. Normalize then turns that into depth 2 with exponent
						// 1e6 * 10^-1 - 6 = 99994.
						if (depth > 0) { exponent += -_logLimit; }
						return true;
					}
				}
				else
				{
					// "4.44e999" new format when depth < 2
					//note: can be "[-]a[.b]e[+/-]c[.d]"  //a, b, c and d can be any positive non-zero integer
					if (double.TryParse(split[0], out var left) && double.TryParse(split[1], out var right) && IsDoubleFinite(left) && IsDoubleFinite(right))
					{
						// A zero mantissa leaves sign 0, which is the zero value.
						sign = Math.Sign(left);
						if (sign != 0)
						{
							// For "4.44e999" the exponent becomes 999 + log10(4.44) - 6 = 993.647
							// at depth 1. A negative power such as "2.5e-3" is computed directly
							// to the plain 0.0025 at depth 0.
							if (right >= 0)
							{
								// Exponent is positive
								exponent = right + Math.Log10(Math.Abs(left)) - _logLimit;
								depth = 1;
							}
							else
							{
								// Exponent is negative
								exponent = Math.Pow(10.0, right) * Math.Abs(left);
							}
						}
						return true;
					}
				}
			}
			else
			{
				// "[-]ee" format: depth is the number of 'e' separators
				if (double.TryParse(split[2], out exponent) && IsDoubleFinite(exponent))
				{
					// For "ee5" the parts are "", "" and "5", which give exponent 5 - 6 = -1 at
					// depth 2. Normalize makes that depth 1 with exponent 1e6 * 10^-1 - 6 = 99994,
					// which is 10^100000.
					exponent += -_logLimit;
					depth = split.Length - 1;
					// The sign is read only when the first part is exactly "-".
					sign = split[0].Length == 1 && split[0][0] == '-' ? -1 : 1;
					return true;
				}
			}
			// Text that fits no form leaves sign, exponent and depth at zero.
			return false;
		}

		/// <summary>
		/// Leaves all three fields at 0, which reads as the value zero.
		/// </summary>
		public BigNumber()
		{

		}

		/// <summary>
		/// Example: 2,000,000 becomes Sign 1 and Exponent 2e6. Normalize then makes Depth 1 and
		/// Exponent log10(2) = 0.30103.
		/// </summary>
		public BigNumber(double value)
		{
			Sign = Math.Sign(value);
			Exponent = Math.Abs(value);
			Depth = 0;
			Normalize();
		}
		private BigNumber(int sign, double exponent, int depth)
		{
			Sign = sign;
			Exponent = exponent;
			Depth = depth;
			Normalize();
		}
		/// <summary>
		/// Copies the fields without calling Normalize.
		/// </summary>
		private BigNumber(BigNumber rhs)
		{
			Sign = rhs.Sign;
			Exponent = rhs.Exponent;
			Depth = rhs.Depth;
		}

		private static bool IsDoubleFinite(double value) { return !(double.IsNaN(value) || double.IsInfinity(value)); }

		/// <summary>
		/// Called after every change of fields, and non-finite Exponents collapse to zero. At Depth
		/// 0 a negative Exponent is taken as a power of ten, so -2 becomes 0.01.
		/// </summary>
		internal void Normalize() // Forces resutls to be within a certain range
		{
			if (!IsDoubleFinite(Exponent))
			{
				Exponent = 0;
				Depth = 0;
				Sign = 0;
				return;
			}

			// Increase Depth as long as Exponent OutOfBounds
			while (Exponent >= _limit)
			{
				Depth += 1;
				// Each pass peels one level. At Depth 1, an Exponent of 2.5e6 becomes Depth 2 with
				// log10(2.5) = 0.398.
				Exponent = Math.Log10(Exponent / _limit);
			}
			// Decrease Depth if Exponent is negative
			if (Exponent < 0)
			{
				// Above Depth 1, one level is undone and 6 is taken off again so the lower level
				// keeps its offset. This path returns without looping again.
				if (Depth > 1)
				{
					Depth -= 1;
					Exponent = _limit * Math.Pow(10, Exponent) - _logLimit;
					return;
				}
				else if (Depth == 1)
				{
					// Depth 1 to Depth 0: Exponent -0.301 gives 1e6 * 10^-0.301 = 500000, and an
					// underflow to 0 becomes the zero value.
					Depth -= 1;
					Exponent = _limit * Math.Pow(10, Exponent);
					if (Exponent == 0)
					{
						Sign = 0;
						return;
					}
				}
				else
				{
					// Depth = 0
					Exponent = Math.Pow(10, Exponent);
				}
			}
		}
		/// <summary>
		/// Non-InPlace operations start from a copy so their operands stay unchanged.
		/// </summary>
		public BigNumber Copy()
		{
			return new BigNumber(this);
		}
		/// <summary>
		/// Lets double literals mix into arithmetic, as in x * 2.0, each time building a new
		/// normalized number.
		/// </summary>
		public static implicit operator BigNumber(double value)
		{
			return new BigNumber(value);
		}
		// Unary negation
		public static BigNumber operator -(BigNumber value)
		{
			return value.Copy().NegateInPlace();
		}
		/// <summary>
		/// Flips the sign of this instance; a zero stays zero because -0 is 0.
		/// </summary>
		public BigNumber NegateInPlace()
		{
			Sign = -Sign;
			return this;
		}

		// Compound operations
		public static BigNumber operator +(BigNumber lhs, BigNumber rhs)
		{
			return lhs.Copy().AddInPlace(rhs);
		}
		public BigNumber AddInPlace(BigNumber rhs)
		{
			return AddSubtractInPlace(rhs, 1);
		}
		public static BigNumber operator -(BigNumber lhs, BigNumber rhs)
		{
			return lhs.Copy().SubtractInPlace(rhs);
		}
		public BigNumber SubtractInPlace(BigNumber rhs)
		{
			return AddSubtractInPlace(rhs, -1);
		}

		// Primary operation for addition and subtraction
		private BigNumber AddSubtractInPlace(BigNumber rhs, int operation)
		{
			if (Sign == 0) // this is zero
			{
				// Zero plus rhs takes rhs's fields, with the sign flipped when subtracting.
				Sign = operation * rhs.Sign;
				Exponent = rhs.Exponent;
				Depth = rhs.Depth;
			}
			else if (rhs.Sign == 0) // rhs is zero
			{
				// This stays the same
			}
			else if (Depth == 0 && rhs.Depth == 0) // both are small numbers, use math
			{
				// Two plain values use exact double math, and Normalize lifts results of 1e6 or
				// more to Depth 1.
				var result = ToDouble() + operation * rhs.ToDouble();
				Sign = Math.Sign(result);
				Exponent = Math.Abs(result);
				Normalize();
			}
			else if (Depth > 2 || (Depth == 2 && Exponent > 300) || rhs.Depth > 2 || (rhs.Depth == 2 && rhs.Exponent > 300)) // difference too large, ignore smaller
			{
				// Past Depth 2, or a Depth 2 Exponent over 300, the smaller term cannot change the
				// result, so only the larger survives. Equal magnitudes leave this unchanged when
				// the signs agree and give zero when they cancel.
				if (Depth == rhs.Depth && Exponent == rhs.Exponent)
				{ // We are equal
					if (Sign != operation * rhs.Sign)
					{
						// We subtracted outselves
						Sign = 0;
						Exponent = 0;
						Depth = 0;
					}
				}
				else if (Depth > rhs.Depth || (Depth == rhs.Depth && Exponent > rhs.Exponent))
				{
					// This stays the same
				}
				else
				{
					// Depth < rhs.Depth || (Depth == rhs.Depth && Exponent < rhs.Exponent)
					Sign = operation * rhs.Sign;
					Exponent = rhs.Exponent;
					Depth = rhs.Depth;
				}
			}
			else
			{
				// In the middle range both logs fit a double. Example 3e6 + 1e6: the logs are
				// 6.477 and 6, the ratio is 1 + 10^-0.477 = 1.333, and Exponent becomes 6.477 +
				// 0.125 - 6 = 0.602 at Depth 1, which is 4e6.
				var thisLog = Log10AbsDouble();
				var rhsLog = rhs.Log10AbsDouble();

				int s1, s2;
				double log1, log2;

				// s2 and log2 belong to the operand of larger magnitude, whose sign the result
				// takes; on equal logs rhs is treated as the larger.
				if (thisLog > rhsLog)
				{
					s1 = operation * rhs.Sign;
					s2 = Sign;

					log1 = rhsLog;
					log2 = thisLog;
				}
				else
				{
					s1 = Sign;
					s2 = operation * rhs.Sign;

					log1 = thisLog;
					log2 = rhsLog;
				}

				var diffneg = log1 - log2;
				// |s1 * 10^diffneg| is at most 1, so ratio is zero or has the sign of s2.
				var ratio = s2 + s1 * Math.Pow(10, diffneg);
				// Exact cancellation, such as x - x, gives zero.
				if (ratio == 0)
				{
					Sign = 0;
					Depth = 0;
					Exponent = 0;
				}
				else
				{
					Sign = s2;
					Exponent = log2 + Math.Log10(Math.Abs(ratio)) - _logLimit;
					Depth = 1;
					// Normalize drops a result below 1e6 back to Depth 0. For example, 2e6 - 1.5e6
					// gives Exponent -0.301 and then 500000.
					Normalize();
				}
			}

			return this;
		}

		public static BigNumber operator *(BigNumber lhs, BigNumber rhs)
		{
			// A zero operand gives a fresh copy rather than the shared Zero.
			if (lhs.IsZero || rhs.IsZero) { return Zero.Copy(); }
			return lhs.Copy().MultiplyInPlace(rhs);
		}
		public BigNumber MultiplyInPlace(BigNumber rhs)
		{
			return MultiplyDivideInPlace(rhs, +1);
		}

		/// <summary>
		/// operation is 1 to multiply and -1 to divide. Branches go from plain math, through adding
		/// exponents at Depth 1, to log-log values, and finally keep only the dominant operand.
		/// </summary>
		private BigNumber MultiplyDivideInPlace(BigNumber rhs, int operation)
		{
			if (Sign == 0 || rhs.Sign == 0)
			{
				// Divide by zero is undefined even when multiplying 0 * 1/0 and not 0/0
				if (operation < 0 && rhs.Sign == 0) { throw _exception; }

				Sign = 0;
				Exponent = 0;
				Depth = 0;
			}
			else if (Depth == 0 && rhs.Depth == 0) // both are small numbers, use math
			{
				// Two plain values give a direct product or quotient, and a product past 1e6 moves
				// to Depth 1.
				var result = operation > 0 ? Exponent * rhs.Exponent : Exponent / rhs.Exponent;
				Sign *= rhs.Sign;
				Exponent = result;
				Normalize();
			}
			else if (Depth == 1 && rhs.Depth == 1) // both are exponent numbers, use math
			{
				Sign *= rhs.Sign;
				if (operation > 0)
				{
					// Each Exponent holds log10 less 6, so the sum adds 6 back: (a + 6) + (b + 6)
					// - 6 = a + b + 6. Dividing gives a - b - 6.
					Exponent += rhs.Exponent + _logLimit;
				}
				else
				{
					Exponent -= rhs.Exponent + _logLimit;
				}
				Normalize();
			}
			else if (Depth == 0 && rhs.Depth == 1) // this is a small number, use math
			{
				Sign *= rhs.Sign;
				Depth = 1;
				// This is log10 of the plain value plus (b + 6), less 6 for the result, so
				// multiplying needs no further correction.
				Exponent = Math.Log10(Exponent) + operation * rhs.Exponent;
				if (operation < 0)
				{
					// the offset of rhs and of the result both count when dividing
					Exponent -= 2 * _logLimit;
				}
				Normalize();
			}
			else if (Depth == 1 && rhs.Depth == 0) // rhs is a small number, use math
			{
				Sign *= rhs.Sign;
				Depth = 1;
				// Both sides already carry the same 6 offset, so only log10 of the plain factor is
				// added or subtracted.
				Exponent += operation * Math.Log10(rhs.Exponent);
				Normalize();
			}
			else if (Depth > 3 || (Depth == 3 && Exponent > 300) || rhs.Depth > 3 || (rhs.Depth == 3 && rhs.Exponent > 300) || (Math.Abs(Depth - rhs.Depth) >= 2)) // difference too large, ignore smaller
			{
				// Beyond Depth 3, a Depth 3 Exponent over 300, or a depth gap of 2 or more, the
				// smaller operand is dropped. Multiplying returns the larger magnitude, dividing
				// by a smaller one leaves this, dividing by a larger one gives zero, and x / x
				// gives 1.
				Sign *= rhs.Sign;
				if (Depth == rhs.Depth && Exponent == rhs.Exponent)
				{
					// We are equal
					if (operation == -1)
					{
						Exponent = 1;
						Depth = 0;
					}
					// Else leave alone (X * X)
				}
				else if (Depth > rhs.Depth || (Depth == rhs.Depth && Exponent > rhs.Exponent))
				{
					// We're bigger, leave alone
				}
				else
				{
					// rhs is bigger
					if (operation == 1)
					{
						Exponent = rhs.Exponent;
						Depth = rhs.Depth;
					}
					else
					{
						Sign = 0;
						Exponent = 0;
						Depth = 0;
					}
				}
			}
			else
			{
				// The remaining pairs work on log10(log10|x|). Example: 10^1000 * 10^(10^7) has
				// log-logs 3 and 7 and ratio 1.0001. That gives Exponent 7.0000434 - 6 at Depth 2,
				// whose log is 10^7 + 1000.
				var thisLog = Log10Log10AbsDouble();
				var rhsLog = rhs.Log10Log10AbsDouble();

				double log1, log2;
				double p1, p2;

				// p carries the operation onto the divisor's log, making it negative when
				// dividing; on equal log-logs rhs counts as the larger.
				if (thisLog > rhsLog)
				{
					log1 = rhsLog;
					log2 = thisLog;

					p1 = operation;
					p2 = 1;
				}
				else
				{
					log1 = thisLog;
					log2 = rhsLog;

					p1 = 1;
					p2 = operation;
				}

				double diffneg = log1 - log2;
				double ratio = p2 + p1 * Math.Pow(10, diffneg);

				Sign *= rhs.Sign;
				// Equal log-logs in a division cancel, giving 1.
				if (ratio == 0)
				{
					Depth = 0;
					Exponent = 1;
				}
				else if (p2 > 0)
				{
					Exponent = log2 + Math.Log10(Math.Abs(ratio)) - _logLimit;
					Depth = 2;
				}
				else
				{
					// The divisor dominates, so the result is 10^-(its log times |ratio|), a tiny
					// plain value that may underflow to 0.
					Exponent = Math.Pow(10, -Math.Pow(10, log2) * Math.Abs(ratio));
					Sign *= Math.Sign(Exponent); // Deals with 10^-Inf being 0
					Depth = 0;
				}

				Normalize();
			}

			return this;
		}

		public static BigNumber operator /(BigNumber lhs, BigNumber rhs)
		{
			return lhs.Copy().DivideInPlace(rhs);
		}
		public BigNumber DivideInPlace(BigNumber rhs)
		{
			return MultiplyDivideInPlace(rhs, -1);
		}

		public BigNumber Pow(BigNumber power)
		{
			return Copy().PowInPlace(power);
		}
		/// <summary>
		/// Computes 10^(log10(x) * power) in place: 100^3 gives log 2, times 3 is 6, and Exp10
		/// turns that into 1e6 at Depth 1 with Exponent 0. A negative base always throws, even for
		/// whole powers.
		/// </summary>
		public BigNumber PowInPlace(BigNumber power)
		{
			if (Sign < 0) { throw _exception; }

			if (Sign == 0)
			{
				if (power.Sign <= 0) { throw _exception; }
				Sign = 0;
				Exponent = 0;
				Depth = 0;
				return this;
			}
			return Log10InPlace().MultiplyInPlace(power).Exp10InPlace();
		}

		// Return the log of this number, assumes this number is also positive
		public BigNumber Log10()
		{
			return Copy().Log10InPlace();
		}
		/// <summary>
		/// Throws for values that are not positive. The log is stored at Depth 0 when it fits:
		/// 1e10, stored at Depth 1 with Exponent 4, gives 10.
		/// </summary>
		public BigNumber Log10InPlace()
		{
			if (Sign <= 0) { throw _exception; }

			if (Depth == 0)
			{
				double value = Math.Log10(Exponent);
				// Logs of values below 1 are negative, so that sign moves into Sign.
				Sign = Math.Sign(value);
				Exponent = Math.Abs(value);
				return this;
			}
			else if (Depth == 1)
			{
				Exponent += _logLimit;
				Depth = 0;
				Normalize();
				return this;
			}
			else if (Depth == 2 && Exponent < 300)
			{
				// Undoes one level the way Normalize built it, as 1e6 * 10^Exponent, plus the 6
				// offset.
				Exponent = _limit * Math.Pow(10, Exponent) + _logLimit;
				Depth = 0;
				Normalize();
				return this;
			}
			else
			{
				// At these sizes, dropping one level stands for the log, and Exponent is kept as
				// it is.
				Depth -= 1;
				return this;
			}
		}
		// Log Helpers
		private double Log10AbsDouble()
		{
			if (Sign == 0) { throw _exception; }

			if (Depth == 0) // Small number use math
			{
				return Math.Log10(Exponent);
			}
			else if (Depth == 1) // Exponent number, use math
			{
				return Exponent + _logLimit;
			}
			else if (Depth == 2 && Exponent < 302) // Large number use math
			{
				// At Depth 2 the log is 10^(Exponent + 6), and an Exponent below 302 keeps this
				// inside double range.
				return Math.Pow(10, Exponent + _logLimit);
			}
			else
			{
				return Double.PositiveInfinity;
			}
		}
		/// <summary>
		/// Gives log10(log10|x|) for the log-log branch of MultiplyDivideInPlace; Depth 0 needs a
		/// value above 1 so the inner log is positive.
		/// </summary>
		private double Log10Log10AbsDouble()
		{
			if (Depth == 0)
			{
				if (Exponent <= 1) { throw _exception; }

				return Math.Log10(Math.Log10(Exponent));
			}
			else if (Depth == 1)
			{
				return Math.Log10(Exponent + _logLimit);
			}
			else if (Depth == 2)
			{
				return Exponent + _logLimit;
			}
			else if (Depth == 3 && Exponent < 302)
			{
				return Math.Pow(10, Exponent + _logLimit);
			}
			else
			{
				return Double.PositiveInfinity;
			}
		}

		public BigNumber Log2()
		{
			return Copy().Log2InPlace();
		}
		public BigNumber Log2InPlace()
		{
			// Changes base by dividing log10 by log10(2): 8 gives 0.903 / 0.301 = 3.
			return Log10InPlace().DivideInPlace(TwoLog10);
		}

		public BigNumber LogE()
		{
			return Copy().LogEInPlace();
		}
		public BigNumber LogEInPlace()
		{
			// ELog10 is log10(e) = 0.434, so ln x = log10 x / 0.434.
			return Log10InPlace().DivideInPlace(ELog10);
		}

		public BigNumber LogB(BigNumber b)
		{
			return Copy().LogBInPlace(b);
		}
		public BigNumber LogBInPlace(BigNumber b)
		{
			// b's log is taken on a copy, so b is left unchanged.
			return Log10InPlace().DivideInPlace(b.Log10());
		}

		// Pow base 10
		public BigNumber Exp10()
		{
			return Copy().Exp10InPlace();
		}
		/// <summary>
		/// sign sets the result's sign, so Exp10(-1) gives -10^x.
		/// </summary>
		public BigNumber Exp10(int sign)
		{
			return Copy().Exp10InPlace(sign);
		}
		/// <summary>
		/// Builds 10^this in place with Sign replaced by sign. Example: 3 gives 1000 at Depth 0,
		/// and 50 gives Depth 1 with Exponent 44.
		/// </summary>
		public BigNumber Exp10InPlace(int sign = +1)
		{
			// Zero and negative inputs go through doubles, so 0 gives 1 and -2 gives 0.01.
			if (Sign <= 0)
			{
				// Small numbers or negative numbers: use Math
				Exponent = Math.Pow(10, ToDouble());
				Depth = 0;

				if (Exponent == 0) // Deals with 10^Inf = 0 or 10^-largenum = 0
				{
					sign = 0;
				}
			}
			else if (Depth == 0) // Exponent is still small: Use Math
			{
				// Below 6 the power still fits as a plain value under 1e6; otherwise it is stored
				// at Depth 1 as x - 6.
				if (Exponent < _logLimit)
				{
					Exponent = Math.Pow(10, Exponent);
					Depth = 0;
				}
				else
				{
					Exponent -= _logLimit;
					Depth = 1;
				}
			}
			else if (Depth == 1 && Exponent < _logLimit) // Exponent is still small: Use Math
			{
				// The new log is this whole value, so Depth 1 stores it less 6; if that is 1e6 or
				// more, Normalize moves it to Depth 2.
				Exponent = ToDouble() - _logLimit;
				Depth = 1;
			}
			else // Too large - Add to depth
			{
				// Larger inputs just gain a level, as the log of the result is this value.
				Depth += 1;
			}
			Sign = sign;

			// Note: need to renormalize since we can return small numbers even from
			// larger depths and these should be normalized to Depth 0.
			Normalize();
			return this;
		}

		// Root functions
		public BigNumber Sqrt()
		{
			// Square root is taken as x^0.5 through Pow; a negative input throws and zero returns
			// a copy of Zero.
			if (Sign < 0) { throw _exception; }
			if (Sign == 0) { return Zero.Copy(); }
			return Pow(Half);
		}
		public BigNumber Square()
		{
			return this * this;
		}

		// Return the smallest of the 2 values
		public BigNumber Min(BigNumber rhs)
		{
			// Returns one of the operands itself, not a copy; on a tie, rhs is returned.
			return this < rhs ? this : rhs;
		}

		// Return the largest of the 2 values
		public BigNumber Max(BigNumber rhs)
		{
			// Returns one of the operands itself; on a tie, this is returned.
			return this < rhs ? rhs : this;
		}
		// Aboslute value
		public BigNumber Abs()
		{
			// Non-negative values return this same instance, and only negatives get a new one.
			return !(Sign >= 0)
				? new BigNumber { Sign = 1, Exponent = Exponent, Depth = Depth }
				: this;
		}
		public BigNumber AbsInPlace()
		{
			Sign = 1;
			return this;
		}

		/// <summary>
		/// Values outside double range give the shared One, and the others give the cosine of their
		/// double.
		/// </summary>
		public BigNumber Cos()
		{
			return (this < MinDouble || this > MaxDouble) ? One : From(Math.Cos(ToDouble()));
		}
		public BigNumber Sin()
		{
			// Values outside double range give the shared Zero.
			return (this < MinDouble || this > MaxDouble) ? Zero : From(Math.Sin(ToDouble()));
		}

		/// <summary>
		/// Values above Depth 0 are returned as this unchanged; only plain values are rounded
		/// through Math.
		/// </summary>
		public BigNumber Round()
		{
			return Depth > 0 ? this : From(Math.Round(Sign * Exponent));
		}
		public BigNumber Floor()
		{
			return Depth > 0 ? this : From(Math.Floor(Sign * Exponent));
		}
		public BigNumber Ceiling()
		{
			return Depth > 0 ? this : From(Math.Ceiling(Sign * Exponent));
		}
		/// <summary>
		/// Values above double range give +Infinity. Otherwise each level is unwound as 1e6 * 10^e,
		/// so Depth 1 with Exponent 0.30103 gives 2e6.
		/// </summary>
		public double ToDouble()
		{
			if (this > MaxDouble) { return Double.PositiveInfinity; }

			var e = Exponent;
			for (int i = 0; i < Depth; i++) { e = _limit * Math.Pow(10, e); }

			return Sign * e;
		}
		public long ToLong()
		{
			// Rounds half away from zero by adding or subtracting 0.5 before the cast truncates:
			// 2.5 gives 3 and -2.5 gives -3.
			return Sign == -1 ? (long)(ToDouble() - 0.5) : (long)(ToDouble() + 0.5);
		}
		public int ToInt()
		{
			return Sign == -1 ? (int)(ToDouble() - 0.5) : (int)(ToDouble() + 0.5);
		}

		/// <summary>
		/// Prints two decimals with no depth limit and nearest rounding.
		/// </summary>
		public override string ToString() { return ToString(2, Int32.MaxValue, BigNumber.ToStringRoundingRule.Nearest); }
		public string ToString(int decimals) { return ToString(decimals, Int32.MaxValue, BigNumber.ToStringRoundingRule.Nearest); }
		public void ToString(int decimals, StringBuilder builder) { ToString(decimals, builder, Int32.MaxValue, BigNumber.ToStringRoundingRule.Nearest); }
		public string ToString(int decimals, int maxDepth, ToStringRoundingRule rounding = ToStringRoundingRule.Nearest)
		{
			var builder = new StringBuilder();
			ToString(decimals, builder, maxDepth, rounding);
			return builder.ToString();
		}

		/// <param name="decimals">Number of decimals to show</param>
		/// <param name="builder">String builder to draw to</param>
		/// <param name="maxDepth">If maxDepth is going to be exceeded, show far less decimals instead</param>
		public void ToString(int decimals, StringBuilder builder, int maxDepth, ToStringRoundingRule rounding = ToStringRoundingRule.Nearest)
		{
			// Plain values use fewer decimals as they grow. Others print as mantissa e exponent
			// below 10^10000 at Depth 1, then in ee form, then in e^{n} form. maxDepth 0 forces
			// the plain path and 1 forces mantissa e exponent.
			if (Depth == 0 || maxDepth == 0)
			{
				double value = ToDouble();
				if (decimals == 0)
				{
					// With no decimals, a value that rounds up to 1000000 is printed in exponent
					// form, as if it had reached Depth 1.
					var approx = (long)Round(value, 0, rounding);
					if (maxDepth > 0 && approx == _limit)
					{
						builder.Append("1.0000e6");
					}
					else
					{
						builder.Append(approx);
					}
				}
				else if (value >= 100000 || decimals == 1)
				{
					builder.Append(Round(value, 1, rounding).ToString("0.0"));
				}
				else if (value >= 10000 || decimals == 2)
				{
					builder.Append(Round(value, 2, rounding).ToString("0.00"));
				}
				else if (value >= 1000 || decimals == 3)
				{
					builder.Append(Round(value, 3, rounding).ToString("0.000"));
				}
				else if (value >= 100 || decimals == 4)
				{
					builder.Append(Round(value, 4, rounding).ToString("0.0000"));
				}
				else
				{
					// Only the default decimals switch tiny non-zero values below 0.00001 to
					// scientific form with three decimals.
					if (decimals == Int32.MaxValue)
					{
						var valueAbs = Math.Abs(value);
						if (valueAbs < 0.00001 && valueAbs > 0)
						{
							builder.Append(value.ToString("e3"));
							return;
						}
					}

					builder.Append(Round(value, 5, rounding).ToString("0.00000"));
				}
			}

			// Reaches here if Depth > 0
			else
			{
				// This is log10 of the value at Depth 1.
				double decimalExp = this.Exponent + _logLimit;

				// EXP NOTATION
				if (((Depth == 1) && (decimalExp < 10000)) || maxDepth == 1)
				{
					// 2e6 has log 6.30103, split into the integer part 6 and the mantissa
					// 10^0.30103 = 2.0000, and prints as 2.0000e6.
					Int64 expPart = (Int64)decimalExp;
					double decPart = decimalExp - expPart;

					double value = Math.Pow(10, decPart);
					// The mantissa keeps fewer digits as the exponent gets longer.
					int digitsToRound = decimalExp < 10 ? 4 : (decimalExp < 100 ? 3 : (decimalExp < 1000 ? 2 : 1));
					value = Round(value, digitsToRound, rounding);
					// Rounding can carry the mantissa to 10, as 9.99996 to 10.0000, so it becomes
					// 1 and the exponent rises; reaching 10000 switches to the ee form.
					if (value == 10)
					{
						value = 1;
						expPart += 1;
						if (expPart == 10000 && maxDepth > 1)
						{
							if (Sign < 0) { builder.Append("-"); }
							builder.Append("ee4.0000");
							return;
						}
					}
					value *= Sign;

#pragma warning disable CA1305
					if (decimalExp < 10)
					{
						builder.Append(value.ToString("0.0000"));
					}
					else if (decimalExp < 100)
					{
						builder.Append(value.ToString("0.000"));
					}
					else if (decimalExp < 1000)
					{
						builder.Append(value.ToString("0.00"));
					}
					else
					{
						builder.Append(value.ToString("0.0"));
					}

					builder.Append('e');
					builder.Append(expPart);
				}
				// Depth < 2 EE NOTATION
				else if (Depth < 2 && decimalExp >= 1000)
				{
					// 10^12345 prints as ee4.0915, the log10 of its exponent.
					FormatNExponent(Depth + 1, Math.Log10(decimalExp), builder, rounding);
				}
				// Depth >= 2 EEE NOTATION
				else
				{
					// At Depth 2 and above, Exponent + 6 is printed after the prefix. Depth 2 with
					// Exponent 1 prints ee7.0000, which TryParse reads back to the same fields.
					FormatNExponent(Depth, decimalExp, builder, rounding);
				}
			}
		}
		/// <summary>
		/// Writes the sign, then "ee" for depth 2 or less or "e^{depth}" beyond, then value with
		/// fewer decimals as it grows.
		/// </summary>
		void FormatNExponent(int depth, double value, StringBuilder builder, ToStringRoundingRule rounding)
		{
			if (Sign < 0) { builder.Append("-e"); }
			else { builder.Append('e'); }

			if (depth <= 2) { builder.Append('e'); }
			else
			{
				builder.Append("^{");
				builder.Append(depth);
				builder.Append('}');
			}

			if (value < 10) { builder.Append(Round(value, 4, rounding).ToString("0.0000")); }
			else if (value < 100) { builder.Append(Round(value, 3, rounding).ToString("0.000")); }
			else if (value < 1000) { builder.Append(Round(value, 2, rounding).ToString("0.00")); }
			else { builder.Append(Round(value, 1, rounding).ToString("0.0")); }
		}
		/// <summary>
		/// Nearest uses Math.Round, which rounds midpoints to even. Down and Up take the floor or
		/// ceiling at 0 to 5 decimals and return other counts unrounded.
		/// </summary>
		double Round(double value, int decimals, ToStringRoundingRule rounding)
		{
			if (rounding == ToStringRoundingRule.Nearest)
			{
				return Math.Round(value, decimals);
			}
			else if (rounding == ToStringRoundingRule.Down)
			{
				switch (decimals)
				{
					case 0: return Math.Floor(value);
					case 1: return Math.Floor(value * 10) / 10;
					case 2: return Math.Floor(value * 100) / 100;
					case 3: return Math.Floor(value * 1000) / 1000;
					case 4: return Math.Floor(value * 10000) / 10000;
					case 5: return Math.Floor(value * 100000) / 100000;
				}
			}
			else // rounding == ToStringRoundingRule.Up
			{
				switch (decimals)
				{
					case 0: return Math.Ceiling(value);
					case 1: return Math.Ceiling(value * 10) / 10;
					case 2: return Math.Ceiling(value * 100) / 100;
					case 3: return Math.Ceiling(value * 1000) / 1000;
					case 4: return Math.Ceiling(value * 10000) / 10000;
					case 5: return Math.Ceiling(value * 100000) / 100000;
				}
			}

			return value;
		}

		// Comparison Functions
		public static bool operator <(BigNumber lhs, BigNumber rhs)
		{
			// Sign decides first, with zero counted among the non-negatives. Equal signs compare
			// Depth, then Exponent, and negatives are compared in reverse.
			if (lhs.Sign >= 0 && rhs.Sign < 0) { return false; }
			if (lhs.Sign < 0 && rhs.Sign >= 0) { return true; }
			if (lhs.Sign >= 0) { return (lhs.Depth < rhs.Depth) || (lhs.Depth == rhs.Depth && lhs.Exponent < rhs.Exponent); }
			return (lhs.Depth > rhs.Depth) || (lhs.Depth == rhs.Depth && lhs.Exponent > rhs.Exponent);
		}
		public static bool operator >(BigNumber lhs, BigNumber rhs)
		{
			if (lhs.Sign >= 0 && rhs.Sign < 0) { return true; }
			if (lhs.Sign < 0 && rhs.Sign >= 0) { return false; }
			if (lhs.Sign >= 0) { return (lhs.Depth > rhs.Depth) || (lhs.Depth == rhs.Depth && lhs.Exponent > rhs.Exponent); }
			return (lhs.Depth < rhs.Depth) || (lhs.Depth == rhs.Depth && lhs.Exponent < rhs.Exponent);
		}

		public static bool operator <=(BigNumber lhs, BigNumber rhs)
		{
			return !(lhs > rhs);
		}
		public static bool operator >=(BigNumber lhs, BigNumber rhs)
		{
			return !(lhs < rhs);
		}
		public override bool Equals(object obj)
		{
			return (obj != null && GetType().Equals(obj.GetType())) && (this == (BigNumber)obj);
		}
		public static bool operator ==(BigNumber lhs, BigNumber rhs)
		{
			if ((object)lhs == (object)rhs) { return true; }
			if ((object)lhs == null || (object)rhs == null) { return false; }
			// Compares the three fields exactly, with no tolerance on Exponent; two nulls are
			// equal and one null is not.
			return lhs.Sign == rhs.Sign && lhs.Exponent == rhs.Exponent && lhs.Depth == rhs.Depth;
		}
		public static bool operator !=(BigNumber lhs, BigNumber rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Cuts value to the given decimals; the 1e-5 nudge away from zero keeps results like
		/// 114.99999999999999 from losing a digit.
		/// </summary>
		double Truncate(double value, int decimals)
		{
			double exp = Math.Pow(10, decimals);
			double sgn = value < 0 ? -0.00001 : +0.00001;
			return (long)(value * exp + sgn) / exp;
		}

		/// <summary>
		/// Combines the same three fields as ==, so equal values hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 1877327990;
			hashCode = hashCode * -1521134295 + Sign.GetHashCode();
			hashCode = hashCode * -1521134295 + Exponent.GetHashCode();
			hashCode = hashCode * -1521134295 + Depth.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// Chooses which way ToString rounds the displayed digits.
		/// </summary>
		public enum ToStringRoundingRule
		{
			Up,
			Down,
			Nearest
		}

		/// <summary>
		/// These are shared instances, so InPlace methods should be called only on copies of them;
		/// changing one changes it for every user.
		/// </summary>
		public static readonly BigNumber Zero = From(0.0);
		public static readonly BigNumber Half = From(0.5);
		public static readonly BigNumber One = From(1.0);
		public static readonly BigNumber Two = From(2.0);
		public static readonly BigNumber Three = From(3.0);
		public static readonly BigNumber Four = From(4.0);
		public static readonly BigNumber Five = From(5.0);
		public static readonly BigNumber Six = From(6.0);
		public static readonly BigNumber Seven = From(7.0);
		public static readonly BigNumber Eight = From(8.0);
		public static readonly BigNumber Nine = From(9.0);
		public static readonly BigNumber Ten = From(10.0);
		public static readonly BigNumber Twenty = From(20.0);
		public static readonly BigNumber Fifty = From(50.0);
		public static readonly BigNumber Hundred = From(100.0);
		public static readonly BigNumber Thousand = From(1_000.0);
		public static readonly BigNumber E = From(Math.E);
		public static readonly BigNumber PI = From(Math.PI);
		public static readonly BigNumber TwoPI = From(Math.PI * 2.0);
		/// <summary>
		/// Static fields initialize in declaration order, so these must stay below Two and E.
		/// </summary>
		public static readonly BigNumber TwoLog10 = Two.Log10();
		public static readonly BigNumber ELog10 = E.Log10();
		public static readonly BigNumber MaxInt = From(Int32.MaxValue);
		public static readonly BigNumber MinDouble = From(-Double.MaxValue);
		public static readonly BigNumber MaxDouble = From(Double.MaxValue);
	}
}
