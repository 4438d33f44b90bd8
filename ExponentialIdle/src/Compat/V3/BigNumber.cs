/*
 * Stores each number as a sign, a depth and one double. At depth 0 the double is the magnitude,
 * and each further level applies x → 1e6 × 10^x, so at depth 1 it holds log10(|v|) − 6.
 * Constructors and most operations end in Normalize, which keeps the double below 1e6 by adding
 * levels and removes a level when it goes negative. Multiplication, division, powers and logs run
 * through Log10InPlace and Exp10InPlace. The *InPlace methods mutate their receiver, while the
 * operators Copy first. TryParse reads the plain, e, ee and e^{n} notations that ToString writes.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace ExponentialIdle.Compat.V3
{
    public class BigNumber
    {
        public static readonly BigNumber Zero = From(0);
        public static readonly BigNumber Half = From(0.5);
        public static readonly BigNumber One = From(1);
        public static readonly BigNumber Two = From(2);
        public static readonly BigNumber Three = From(3);
        public static readonly BigNumber Four = From(4);
        public static readonly BigNumber Five = From(5);
        public static readonly BigNumber Six = From(6);
        public static readonly BigNumber Seven = From(7);
        public static readonly BigNumber Ten = From(10);
        public static readonly BigNumber Fifty = From(50);
        public static readonly BigNumber Hundred = From(100);
        public static readonly BigNumber Thousand = From(1000);
        public static readonly BigNumber E = From(Math.E);
        public static readonly BigNumber PI = From(Math.PI);
        /// <summary>
        /// Static fields initialize in textual order, so these must follow Two and E.
        /// </summary>
        public static readonly BigNumber TwoLog10 = Two.Log10();
        public static readonly BigNumber ELog10 = E.Log10();
        public static readonly BigNumber MaxDouble = From(double.MaxValue);

        /// <summary>
        /// Normalize keeps Exponent below this at every depth. Each level stores log10 of the next
        /// lower level's magnitude minus _logLimit, which is log10 of this constant.
        /// </summary>
        private const double _limit = 1e6;
        private const double _logLimit = 6.0;

        /// <summary>
        /// Sign is −1, 0 or 1 and multiplies the magnitude that Exponent and Depth encode; IsZero
        /// reads Sign alone. The public setters serve System.Text.Json and do not normalize.
        /// </summary>
        public int Sign { get; set; }
        public double Exponent { get; set; }
        public int Depth { get; set; }

        [JsonIgnore]
        public bool IsZero => Sign == 0;
        /// <summary>
        /// A single shared instance is thrown for each failure: dividing by zero, taking a log of a
        /// non-positive value, a negative base in Pow, or zero raised to a non-positive power.
        /// </summary>
        private static BigNumberException _exception = new BigNumberException();

        public class BigNumberException : Exception
        {
            public BigNumberException()
            {
            }
        }

        public static BigNumber From(int value) => new BigNumber(value);
        public static BigNumber From(double value) => new BigNumber(value);
        /// <summary>
        /// Unparseable text yields the shared Zero instance, so its in-place methods must not be
        /// called without Copy.
        /// </summary>
        public static BigNumber From(string value)
        {
            TryParse(value, out BigNumber result);
            return result;
        }
        public static bool TryParse(string value, out BigNumber result)
        {
            if (TryParse(value, out int sign, out double exponent, out int depth))
            {
                result = new BigNumber(sign, exponent, depth);
                return true;
            }
            result = Zero;
            return false;
        }

        /// <summary>
        /// Splits on 'e'. One piece is a plain double. Two pieces are either e^{n}x (depth n,
        /// exponent x − 6) or significand e exponent. With three or more pieces the number is read
        /// from the third piece, and depth is one less than the piece count. Every accepted number
        /// must be finite.
        /// </summary>
        public static bool TryParse(string valueString, out int sign, out double exponent, out int depth)
        {
            sign = 0;
            exponent = 0.0;
            depth = 0;
            var array = valueString.Split('e');
            if (array.Length == 1)
            {
                var d = 0.0;
                if (double.TryParse(array[0], out d) && IsDoubleFinite(d))
                {
                    sign = Math.Sign(d);
                    exponent = Math.Abs(d);
                    return true;
                }
            }
            else if (array.Length == 2)
            {
                // An empty significand stands for 1, and a lone "-" stands for −1.
                if (string.IsNullOrEmpty(array[0]))
                {
                    array[0] = "1";
                }
                else if (array[0] == "-")
                {
                    array[0] = "-1";
                }

                // e^{3}12 gives depth 3 and exponent 6. The sign comes only from a leading '-' on
                // the first piece.
                if (array[1].StartsWith("^{"))
                {
                    var fullExponent = array[1].Substring(2).Split('}');
                    if (fullExponent.Length == 2
                        && int.TryParse(fullExponent[0], out depth)
                        && double.TryParse(fullExponent[1], out exponent)
                        && IsDoubleFinite(exponent))
                    {
                        sign = array[0].Length >= 1 && array[0][0] == '-' ? -1 : 1;
                        if (depth > 0)
                        {
                            exponent = exponent - _logLimit;
                        }
                        return true;
                    }
                }
                else
                {
                    var significand = 0.0;
                    var d = 0.0;
                    if (double.TryParse(array[0], out significand)
                        && double.TryParse(array[1], out d)
                        && IsDoubleFinite(significand)
                        && IsDoubleFinite(d))
                    {
                        sign = Math.Sign(significand);
                        if (sign != 0)
                        {
                            // A non-negative decimal exponent goes to depth 1. Example: 2.5e10
                            // gives 10 + log10(2.5) − 6 = 4.398. For 2e3 the result, −2.699, is
                            // negative, and the constructor's Normalize turns it into the plain
                            // 2000. A negative decimal exponent is evaluated directly as a small
                            // plain value.
                            if (d >= 0)
                            {
                                exponent = d + Math.Log10(Math.Abs(significand)) - _logLimit;
                                depth = 1;
                            }
                            else
                            {
                                exponent = Math.Pow(10, d) * Math.Abs(significand);
                            }
                        }
                        return true;
                    }
                }
            }
            else if (double.TryParse(array[2], out exponent) && IsDoubleFinite(exponent))
            {
                exponent = exponent - _logLimit;
                depth = array.Length - 1;
                sign = array[0].Length == 1 && array[0][0] == '-' ? -1 : 1;
                return true;
            }
            return false;
        }
        public BigNumber() { }

        /// <summary>
        /// Depth 0 stores |value| directly, and Normalize lifts it to depth 1 at 1e6 or more.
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

        private BigNumber(BigNumber rhs)
        {
            Sign = rhs.Sign;
            Exponent = rhs.Exponent;
            Depth = rhs.Depth;
        }

        private static bool IsDoubleFinite(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
        /// <summary>
        /// NaN and infinite exponents collapse to 0 before the level checks.
        /// </summary>
        private void Normalize()
        {
            if (!IsDoubleFinite(Exponent))
            {
                Exponent = 0.0;
            }
            // Each pass climbs one level: x ≥ 1e6 becomes log10(x / 1e6) at the next depth.
            // Example: 5e8 at depth 0 becomes 2.699 at depth 1, since 1e6 × 10^2.699 = 5e8.
            while (Exponent >= _limit)
            {
                Depth++;
                Exponent = Math.Log10(Exponent / _limit);
            }
            // A negative exponent means this level is below 1e6, so one level is removed. At depth
            // 1 the plain value is exactly 1e6 × 10^Exponent; for example, −2.699 gives 2000.
            if (Exponent < 0.0)
            {
                if (Depth > 1)
                {
                    Depth--;
                    Exponent = _limit * Math.Pow(10.0, Exponent) - _logLimit;
                }
                else if (Depth == 1)
                {
                    Depth--;
                    Exponent = _limit * Math.Pow(10.0, Exponent);
                }
                else
                {
                    Exponent = Math.Pow(10.0, Exponent);
                }
            }
        }

        /// <summary>
        /// Field-wise copy. The operators copy before calling an in-place method, so they leave
        /// their operands unchanged.
        /// </summary>
        public BigNumber Copy() => new BigNumber(this);

        /// <summary>
        /// Only the sign changes, so zero stays zero.
        /// </summary>
        public static BigNumber operator -(BigNumber value) => value.Copy().NegateInPlace();

        public BigNumber NegateInPlace()
        {
            Sign = -Sign;
            return this;
        }

        public static BigNumber operator +(BigNumber lhs, BigNumber rhs) => lhs.Copy().AddInPlace(rhs);

        public BigNumber AddInPlace(BigNumber rhs)
        {
            return AddSubtractInPlace(rhs, 1);
        }

        public static BigNumber operator -(BigNumber lhs, BigNumber rhs) => lhs.Copy().SubtractInPlace(rhs);

        public BigNumber SubtractInPlace(BigNumber rhs)
        {
            return AddSubtractInPlace(rhs, -1);
        }

        /// <summary>
        /// operation is +1 or −1 and is applied to rhs's sign. Plain values add as doubles. Values
        /// whose logs no longer fit comfortably in a double keep only the bigger magnitude.
        /// Everything else is added in log space.
        /// </summary>
        private BigNumber AddSubtractInPlace(BigNumber rhs, int operation)
        {
            if (Sign == 0)
            {
                Sign = operation * rhs.Sign;
                Exponent = rhs.Exponent;
                Depth = rhs.Depth;
                return this;
            }
            if (rhs.Sign == 0)
            {
                return this;
            }

            // Two plain values add as doubles and renormalize. Example: 6e5 + 6e5 is 1.2e6, which
            // rises to depth 1 with exponent 0.079.
            if (Depth == 0 && rhs.Depth == 0)
            {
                var value = ToDouble() + operation * rhs.ToDouble();
                Sign = Math.Sign(value);
                Exponent = Math.Abs(value);
                Normalize();
                return this;
            }

            // Here Log10AbsDouble would be near or past double range, so magnitudes are compared
            // by (Depth, Exponent) alone and the smaller term is dropped. Equal magnitudes with
            // opposite effective signs cancel to zero, equal ones with the same sign leave this
            // unchanged, and otherwise the larger magnitude wins with its effective sign.
            if (Depth > 2 || (Depth == 2 && Exponent > 300.0)
                || rhs.Depth > 2 || rhs.Depth == 2 && rhs.Exponent > 300.0)
            {
                if (Depth == rhs.Depth && Exponent == rhs.Exponent)
                {
                    if (Sign != operation * rhs.Sign)
                    {
                        Sign = 0;
                        Exponent = 0.0;
                        Depth = 0;
                    }
                }
                else if (Depth > rhs.Depth || (Depth == rhs.Depth && Exponent > rhs.Exponent))
                {
                    return this;
                }
                else
                {
                    Sign = operation * rhs.Sign;
                    Exponent = rhs.Exponent;
                    Depth = rhs.Depth;
                }

                return this;
            }

            // sign1 belongs to the larger magnitude even though log10d1 holds the smaller log. The
            // sum is sign1 × 10^L × (1 ± 10^(s − L)). Example: 3e10 + 1e10 gives logs 10.477 and
            // 10, so result = 1.333 and the exponent is 10.477 + 0.125 − 6 = 4.602 at depth 1,
            // which is 4e10.
            var log10d = Log10AbsDouble();
            var log10dOther = rhs.Log10AbsDouble();

            int sign1, sign2;
            double log10d1, log10d2;

            if (log10d > log10dOther)
            {
                sign2 = operation * rhs.Sign;
                sign1 = Sign;
                log10d1 = log10dOther;
                log10d2 = log10d;
            }
            else
            {
                sign2 = Sign;
                sign1 = operation * rhs.Sign;
                log10d1 = log10d;
                log10d2 = log10dOther;
            }

            var log10dDiff = log10d1 - log10d2;
            var result = sign1 + sign2 * Math.Pow(10.0, log10dDiff);

            // Exact cancellation, as in x − x, gives the canonical zero.
            if (result == 0.0)
            {
                Sign = 0;
                Depth = 0;
                Exponent = 0.0;
                return this;
            }

            // The result keeps the larger operand's sign. When the log gap exceeds about 16,
            // result is exactly ±1 in double arithmetic and the larger value comes back unchanged.
            Sign = sign1;
            Exponent = log10d2 + Math.Log10(Math.Abs(result)) - _logLimit;
            Depth = 1;

            Normalize();
            return this;
        }

        /// <summary>
        /// Multiplies by adding the base-10 logs of the magnitudes and raising 10 to the sum with
        /// the product's sign. Example: 2 × 3 gives 0.301 + 0.477 = 0.778, which Exp10 turns into
        /// 6. A zero operand returns the shared Zero instance.
        /// </summary>
        public static BigNumber operator *(BigNumber lhs, BigNumber rhs)
        {
            // Faster path for *0.
            if (lhs.IsZero || rhs.IsZero)
            {
                return BigNumber.Zero;
            }

            return lhs.Copy().MultiplyInPlace(rhs);
        }
        public BigNumber MultiplyInPlace(BigNumber rhs)
        {
            if (IsZero || rhs.IsZero)
            {
                Sign = 0;
                Exponent = 0.0;
                Depth = 0;
                return this;
            }

            var sign = Sign * rhs.Sign;
            // rhs is copied because AbsInPlace and Log10InPlace would otherwise rewrite it.
            // AbsInPlace runs only after the zero checks, since it sets Sign to 1 even on zero.
            var other = rhs.Copy();

            return AbsInPlace().Log10InPlace().AddInPlace(other.AbsInPlace().Log10InPlace()).Exp10InPlace(sign);
        }

        public static BigNumber operator /(BigNumber lhs, BigNumber rhs) => lhs.Copy().DivideInPlace(rhs);
        /// <summary>
        /// The same log scheme as MultiplyInPlace, with the divisor's log subtracted. A zero
        /// divisor throws the shared exception, and a zero dividend gives zero.
        /// </summary>
        public BigNumber DivideInPlace(BigNumber rhs)
        {
            if (rhs.IsZero)
            {
                throw _exception;
            }

            if (IsZero)
            {
                Sign = 0;
                Exponent = 0.0;
                Depth = 0;
                return this;
            }

            var sign = Sign * rhs.Sign;
            var other = rhs.Copy();

            return AbsInPlace().Log10InPlace().SubtractInPlace(other.AbsInPlace().Log10InPlace()).Exp10InPlace(sign);
        }

        public BigNumber Pow(BigNumber power) => Copy().PowInPlace(power);
        /// <summary>
        /// x^p is computed as 10^(log10(x) × p). Example: for 4^0.5, log10 4 = 0.602, times 0.5
        /// gives 0.301, and Exp10 turns that into 2.
        /// </summary>
        public BigNumber PowInPlace(BigNumber power)
        {
            if (Sign < 0)
            {
                throw _exception;
            }
            else if (Sign == 0)
            {
                if (power.Sign <= 0)
                {
                    throw _exception;
                }
                Sign = 0;
                Exponent = 0.0;
                Depth = 0;
                return this;
            }

            return Log10InPlace().MultiplyInPlace(power).Exp10InPlace();
        }

        public BigNumber Log10() => Copy().Log10InPlace();
        /// <summary>
        /// Depth 0 uses Math.Log10 directly, and a result below 0 is stored with Sign −1.
        /// </summary>
        public BigNumber Log10InPlace()
        {
            if (Sign <= 0)
            {
                throw _exception;
            }
            else if (Depth == 0)
            {
                var value = Math.Log10(Exponent);
                Sign = Math.Sign(value);
                Exponent = Math.Abs(value);
                return this;
            }
            else if (Depth == 1)
            {
                // At depth 1, log10 is simply Exponent + 6.
                Exponent += _logLimit;
                Depth = 0;
                Normalize();
                return this;
            }
            else if (Depth == 2 && Exponent < 300.0)
            {
                // At depth 2, log10 of 1e6 × 10^(1e6 × 10^E) is 1e6 × 10^E + 6, which still fits a
                // double while E < 300.
                Exponent = _limit * Math.Pow(10.0, Exponent) + _logLimit;
                Depth = 0;
                Normalize();
                return this;
            }

            // At deeper levels log10 of 1e6 × 10^x is x + 6, with x at least 1e306, so the 6 is
            // lost in a double and dropping one level gives the whole log.
            Depth--;

            return this;
        }
        /// <summary>
        /// Returns log10 of the magnitude as a double for AddSubtractInPlace. At depth 2 it returns
        /// 1e6 × 10^Exponent, leaving out the +6, and past that range it returns infinity. Zero
        /// throws.
        /// </summary>
        private double Log10AbsDouble()
        {
            if (Sign == 0)
            {
                throw _exception;
            }
            else if (Depth == 0)
            {
                return Math.Log10(Exponent);
            }
            else if (Depth == 1)
            {
                return Exponent + _logLimit;
            }
            else if (Depth == 2 && Exponent < 302.0)
            {
                return Math.Pow(10.0, Exponent + _logLimit);
            }

            return double.PositiveInfinity;
        }
        public BigNumber Log2() => Copy().Log2InPlace();
        /// <summary>
        /// Change of base: the log10 result is divided by log10 2, log10 e or log10 b.
        /// </summary>
        public BigNumber Log2InPlace() => Log10InPlace().DivideInPlace(TwoLog10);
        public BigNumber LogE() => Copy().LogEInPlace();
        public BigNumber LogEInPlace() => Log10InPlace().DivideInPlace(ELog10);
        public BigNumber LogB(BigNumber b) => Copy().LogBInPlace(b);
        public BigNumber LogBInPlace(BigNumber b) => Log10InPlace().DivideInPlace(b.Log10());
        public BigNumber Exp10(int sign = 1) => Copy().Exp10InPlace(sign);
        /// <summary>
        /// Replaces this with sign × 10^this.
        /// </summary>
        public BigNumber Exp10InPlace(int sign = 1)
        {
            // Zero or negative powers give at most 1 and fit a plain double; underflow to 0 forces
            // the result sign to 0.
            if (Sign <= 0)
            {
                Exponent = Math.Pow(10.0, ToDouble());
                Depth = 0;
                if (Exponent == 0.0)
                {
                    sign = 0;
                }
            }
            else if (Depth == 0)
            {
                // From 6 upward, 10^E = 1e6 × 10^(E − 6), so the result is exactly depth 1.
                // Example: 8 becomes exponent 2 at depth 1, which is 1e8.
                if (Exponent < 6.0)
                {
                    Exponent = Math.Pow(10.0, Exponent);
                    Depth = 0;
                }
                else
                {
                    Exponent -= 6.0;
                    Depth = 1;
                }
            }
            else if (Depth == 1 && Exponent < 6.0)
            {
                Exponent = ToDouble() - 6.0;
                Depth = 1;
            }
            else
            {
                // Otherwise one level is added, treating 10^v as 1e6 × 10^v.
                Depth++;
            }

            Sign = sign;
            Normalize();
            return this;
        }

        /// <summary>
        /// Negative input throws, and zero returns the shared Zero instance.
        /// </summary>
        public BigNumber Sqrt()
        {
            if (Sign < 0)
            {
                throw _exception;
            }
            if (Sign == 0)
            {
                return Zero;
            }

            return Pow(Half);
        }

        public BigNumber Square() => this * this;

        public BigNumber Min(BigNumber rhs)
        {
            if (this < rhs)
            {
                return this;
            }
            return rhs;
        }

        public BigNumber Max(BigNumber rhs)
        {
            if (this < rhs)
            {
                return rhs;
            }
            return this;
        }

        /// <summary>
        /// A new instance is created only for negative values; otherwise this same object is
        /// returned.
        /// </summary>
        public BigNumber Abs()
        {
            if (Sign < 0)
            {
                return new BigNumber
                {
                    Sign = 1,
                    Exponent = Exponent,
                    Depth = Depth
                };
            }
            return this;
        }

        /// <summary>
        /// Sets Sign to 1 unconditionally, including on zero.
        /// </summary>
        public BigNumber AbsInPlace()
        {
            Sign = 1;
            return this;
        }

        /// <summary>
        /// Depth above 0 means a magnitude of at least 1e6, and the same object is returned. Depth
        /// 0 floors the signed value, so −2.5 gives −3.
        /// </summary>
        public BigNumber Floor()
        {
            if (Depth > 0)
            {
                return this;
            }
            return From(Math.Floor(Sign * Exponent));
        }

        public BigNumber Ceiling()
        {
            if (Depth > 0)
            {
                return this;
            }
            return From(Math.Ceiling(Sign * Exponent));
        }

        /// <summary>
        /// Values above double.MaxValue give infinity without evaluation. Otherwise 1e6 × 10^x is
        /// applied once per depth level, then the sign.
        /// </summary>
        public double ToDouble()
        {
            if (this > MaxDouble)
            {
                return double.PositiveInfinity;
            }
            var result = Exponent;
            for (int i = 0; i < Depth; i++)
            {
                result = _limit * Math.Pow(10.0, result);
            }
            return Sign * result;
        }

        /// <summary>
        /// Adds 0.5 and truncates, so 2.5 gives 3 and 2.4 gives 2; ToInt does the same.
        /// </summary>
        public long ToLong()
        {
            return (long)(ToDouble() + 0.5);
        }
        public int ToInt()
        {
            return (int)(ToDouble() + 0.5);
        }

        public override string ToString()
        {
            return ToString(2);
        }
        public string ToString(int decimals)
        {
            var builder = new StringBuilder();
            ToString(decimals, builder);
            return builder.ToString();
        }
        /// <summary>
        /// Plain values print as decimals. With decimals 0 the truncated integer is printed;
        /// otherwise fewer digits follow the point as the value grows, or decimals applies when it
        /// is 1 to 3.
        /// </summary>
        public void ToString(int decimals, StringBuilder builder)
        {
            if (Depth == 0)
            {
                double doubleValue = ToDouble();
                if (decimals == 0)
                {
                    // printing an int, don't use decimals
                    builder.Append((long)Truncate(doubleValue, 0));
                    return;
                }
                else if (doubleValue >= 100000.0 || decimals == 1)
                {
                    builder.Append(Truncate(doubleValue, 1).ToString("0.0"));
                    return;
                }
                else if (doubleValue >= 10000.0 || decimals == 2)
                {
                    builder.Append(Truncate(doubleValue, 2).ToString("0.00"));
                    return;
                }
                else if (doubleValue >= 1000.0 || decimals == 3)
                {
                    builder.Append(Truncate(doubleValue, 3).ToString("0.000"));
                    return;
                }
                else if (decimals == int.MaxValue)
                {
                    var absValue = Math.Abs(doubleValue);
                    if (absValue < 0.0001 && absValue > 0.0)
                    {
                        builder.Append(doubleValue.ToString("e3"));
                        return;
                    }
                }
                builder.Append(Truncate(doubleValue, 4).ToString("0.0000"));
                return;
            }

            // The full decimal exponent at depth 1; at depth 2 and above it is the number printed
            // after ee or e^{n}.
            double actualExponent = Exponent + _logLimit;

            // Example: 2.5e10 has an actual exponent of 10.398, so it prints 2.500e10 with 3
            // decimals.
            if (Depth == 1 && actualExponent < 10000.0)
            {
                var exponent = (long)actualExponent;

                double exponentFract = actualExponent - exponent;
                double significand = Math.Pow(10.0, exponentFract);

                int roundDecimals;
                if (actualExponent < 10.0)
                {
                    roundDecimals = 4;
                }
                else if (actualExponent < 100.0)
                {
                    roundDecimals = 3;
                }
                else if (actualExponent < 1000.0)
                {
                    roundDecimals = 2;
                }
                else
                {
                    roundDecimals = 1;
                }
                significand = Math.Round(significand, roundDecimals);

                // Rounding may carry to 10. The exponent then rises by one, and reaching 10000
                // switches to the ee form that log10(10000) = 4 gives.
                if (significand == 10.0)
                {
                    significand = 1.0;
                    exponent++;
                    if (exponent == 10000)
                    {
                        if (Sign < 0)
                        {
                            builder.Append("-");
                        }
                        builder.Append("ee4.0000");
                        return;
                    }
                }
                significand *= Sign;

                if (actualExponent < 10.0)
                {
                    builder.Append(significand.ToString("0.0000"));
                }
                else if (actualExponent < 100.0)
                {
                    builder.Append(significand.ToString("0.000"));
                }
                else if (actualExponent < 1000.0)
                {
                    builder.Append(significand.ToString("0.00"));
                }
                else
                {
                    builder.Append(significand.ToString("0.0"));
                }

                builder.Append('e');
                builder.Append(exponent);

                return;
            }

            // Only depth 1 with an exponent of 10000 or more reaches this point. Example: 1e12345
            // prints as ee4.0915.
            if (Depth < 2 && actualExponent >= 1000.0)
            {
                FormatNExponent(Depth + 1, Math.Log10(actualExponent), builder);
                return;
            }

            // Depth 2 and above print Exponent + 6 after ee or e^{depth}, which is the form
            // TryParse reads back.
            FormatNExponent(Depth, actualExponent, builder);
        }
        /// <summary>
        /// Writes e or −e, then e for two levels or ^{depth} beyond that, then value with 4
        /// decimals below 10, falling to 1 from 1000 up.
        /// </summary>
        private void FormatNExponent(int depth, double value, StringBuilder builder)
        {
            if (Sign < 0)
            {
                builder.Append("-e");
            }
            else
            {
                builder.Append('e');
            }

            if (depth <= 2)
            {
                builder.Append('e');
            }
            else
            {
                builder.Append("^{");
                builder.Append(depth);
                builder.Append('}');
            }

            if (value < 10.0)
            {
                builder.Append(value.ToString("0.0000"));
            }
            else if (value < 100.0)
            {
                builder.Append(value.ToString("0.000"));
            }
            else if (value < 1000.0)
            {
                builder.Append(value.ToString("0.00"));
            }
            else
            {
                builder.Append(value.ToString("0.0"));
            }
        }

        /// <summary>
        /// Orders by sign, then by (Depth, Exponent), which tracks magnitude because Normalize
        /// keeps each exponent below 1e6, so a higher depth means a larger magnitude. For two
        /// negatives the magnitude test is reversed. Zero counts with the non-negatives and sits
        /// below every positive value.
        /// </summary>
        public static bool operator <(BigNumber lhs, BigNumber rhs)
        {
            if (lhs.Sign >= 0)
            {
                return rhs.Sign >= 0
                    && (lhs.Depth < rhs.Depth || (lhs.Depth == rhs.Depth && lhs.Exponent < rhs.Exponent));
            }

            return rhs.Sign >= 0
                || lhs.Depth > rhs.Depth || (lhs.Depth == rhs.Depth && lhs.Exponent > rhs.Exponent);
        }

        /// <summary>
        /// Mirrors &lt; with the roles of lhs and rhs swapped branch by branch.
        /// </summary>
        public static bool operator >(BigNumber lhs, BigNumber rhs)
        {
            if (lhs.Sign >= 0)
            {
                return rhs.Sign < 0
                || (lhs.Depth > rhs.Depth || (lhs.Depth == rhs.Depth && lhs.Exponent > rhs.Exponent));
            }

            return rhs.Sign < 0
                && (lhs.Depth < rhs.Depth || (lhs.Depth == rhs.Depth && lhs.Exponent < rhs.Exponent));
        }

        public static bool operator <=(BigNumber lhs, BigNumber rhs) => !(lhs > rhs);
        public static bool operator >=(BigNumber lhs, BigNumber rhs) => !(lhs < rhs);

        /// <summary>
        /// Requires the exact same runtime type and then defers to ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            return this == (BigNumber)obj;
        }
        /// <summary>
        /// All three fields must match exactly; no tolerance is applied to Exponent.
        /// </summary>
        public static bool operator ==(BigNumber lhs, BigNumber rhs)
        {
            if ((object)lhs == (object)rhs)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }
            return lhs.Sign == rhs.Sign && lhs.Exponent == rhs.Exponent && lhs.Depth == rhs.Depth;
        }

        public static bool operator !=(BigNumber lhs, BigNumber rhs) => !(lhs == rhs);

        /// <summary>
        /// Truncates toward zero. The 1e-5 nudge, signed like value, keeps 0.29 × 100 =
        /// 28.999999999999996 from dropping to 28.
        /// </summary>
        private double Truncate(double value, int decimals)
        {
            var power10 = Math.Pow(10.0, decimals);
            var epsilon = value < 0 ? -1e-5 : 1e-5;
            return (long)(value * power10 + epsilon) / power10;
        }

        /// <summary>
        /// Hashes the three fields that == compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1877327990;
            hashCode = hashCode * -1521134295 + Sign.GetHashCode();
            hashCode = hashCode * -1521134295 + Exponent.GetHashCode();
            hashCode = hashCode * -1521134295 + Depth.GetHashCode();
            return hashCode;
        }
    }
}
