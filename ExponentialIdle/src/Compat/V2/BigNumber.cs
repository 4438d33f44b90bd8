/*
 * Holds numbers beyond double range as a double significand times ten raised to another such
 * number, so exponents can nest and Depth counts the levels. From and the double constructor run
 * Normalize, which moves any significand magnitude above 1e50 into the exponent and folds zero and
 * most negative exponents back into a plain double; afterwards a value that keeps an exponent has
 * a significand of ±1e50. Multiplication and division combine exponents through the same
 * operators, addition scales the operand with the smaller exponent onto the larger one, and
 * comparisons test signs before exponents. ToString picks plain, scientific or nested e notation
 * from depth and size.
 */
using System;
using System.Text.Json.Serialization;

namespace ExponentialIdle.Compat.V2
{
    public class BigNumber
    {
        /// <summary>
        /// Each constant is built through From, so it is normalized; all of them fit in a double
        /// and carry no exponent.
        /// </summary>
        public static readonly BigNumber Zero = From(0);
        public static readonly BigNumber Half = From(0.5);
        public static readonly BigNumber One = From(1);
        public static readonly BigNumber Two = From(2);
        public static readonly BigNumber Three = From(3);
        public static readonly BigNumber Four = From(4);
        public static readonly BigNumber Five = From(5);
        public static readonly BigNumber Ten = From(10);
        public static readonly BigNumber Fifty = From(50);
        public static readonly BigNumber Hundred = From(100);
        public static readonly BigNumber Thousand = From(1000);
        public static readonly BigNumber E = From(Math.E);
        /// <summary>
        /// Static fields initialize in textual order, so this must stay below Two; Log10 of a plain
        /// value uses no other constant.
        /// </summary>
        public static readonly BigNumber TwoLog10 = Two.Log10();

        /// <summary>
        /// Exponent gap at or above which AddSubtract drops the smaller operand: scaling by 10^-308
        /// is far beyond the roughly 16 significant digits a double keeps, so the term could not
        /// change the sum.
        /// </summary>
        private const double _differenceLimit = 308.0;
        /// <summary>
        /// Largest significand magnitude kept before Expand moves the surplus into the exponent;
        /// _logLimit is its base-10 log and must change with it.
        /// </summary>
        private const double _limit = 1E+50;
        private const double _logLimit = 50.0;

        /// <summary>
        /// The value is Significand × 10^Exponent, and a null Exponent means the value is just
        /// Significand. The public setters let System.Text.Json rebuild the nested shape, but
        /// setting them does not normalize.
        /// </summary>
        public double Significand { get; set; }
        public BigNumber Exponent { get; set; }

        [JsonIgnore]
        public bool IsZero => Significand == 0;

        /// <summary>
        /// 1 for a plain double, 2 when the exponent is itself plain, and one more for each further
        /// level of nesting.
        /// </summary>
        [JsonIgnore]
        public int Depth => 1 + (Exponent == null ? 0 : Exponent.Depth);

        public static BigNumber From(int value)
        {
            return From(value, null);
        }
        /// <summary>
        /// The given exponent object is stored as it is, not copied, and Normalize may then call
        /// Expand and Reduce on that same object.
        /// </summary>
        public static BigNumber From(double significand, BigNumber exponent = null)
        {
            var result = new BigNumber { Significand = significand, Exponent = exponent };
            result.Normalize();
            return result;
        }
        public BigNumber() { }

        /// <summary>
        /// Same result as From(value): a plain double, which gains an exponent once its magnitude
        /// passes 1e50.
        /// </summary>
        public BigNumber(double value)
        {
            Significand = value;
            Exponent = null;
            Normalize();
        }

        /// <summary>
        /// Copies fields only, so the Exponent object is shared with rhs rather than duplicated.
        /// </summary>
        private BigNumber(BigNumber rhs)
        {
            Significand = rhs.Significand;
            Exponent = rhs.Exponent;
        }

        /// <summary>
        /// Expand runs first so that Reduce sees the final exponents. Example: 5e40 with exponent
        /// −3 expands to 1e50 with exponent −3 + log10(5e40) − 50 = −12.301, and Reduce then folds
        /// that into the plain value 5e37.
        /// </summary>
        private void Normalize()
        {
            Expand();
            Reduce(isRoot: true);
        }

        /// <summary>
        /// Whenever an exponent is present or the magnitude passes 1e50, log10(|Significand|) − 50
        /// is added to the exponent and the significand is pinned to ±1e50, which keeps the value
        /// unchanged. Example: 1e60 becomes 1e50 with exponent 10.
        /// </summary>
        private void Expand()
        {
            // Merge the exponents
            if (Exponent != null && Significand < _limit && Significand > -_limit)
            {
                // A nonzero significand under an exponent is absorbed: 5 × 10^E becomes 1e50 ×
                // 10^(E + log10 5 − 50). The sign is kept in the pinned significand.
                if (Significand < 0)
                {
                    Exponent += From(Math.Log10(-Significand) - _logLimit, null);
                    Significand = -_limit;
                }
                else if (Significand > 0)
                {
                    Exponent += From(Math.Log10(Significand) - _logLimit, null);
                    Significand = _limit;
                }
                else
                {
                    // Zero under an exponent is stored as a plain 0, which the exponent-null paths
                    // in AddSubtract, ToString and the comparisons expect.
                    Exponent = null;
                }
            }

            // Surplus above 1e50 goes into the exponent, creating one when the value was plain,
            // and the significand is pinned to ±1e50.
            if (Significand > _limit)
            {
                if (Exponent == null)
                {
                    Exponent = From(Math.Log10(Significand) - _logLimit, null);
                }
                else
                {
                    Exponent += From(Math.Log10(Significand) - _logLimit, null);
                }
                Significand = _limit;
            }
            else if (Significand < -_limit)
            {
                if (Exponent == null)
                {
                    Exponent = From(Math.Log10(-Significand) - _logLimit, null);
                }
                else
                {
                    Exponent += From(Math.Log10(-Significand) - _logLimit, null);
                }
                Significand = -_limit;
            }

            // Applies the same rule at every level of the exponent chain.
            if (Exponent != null)
            {
                Exponent.Expand();
            }
        }
        /// <summary>
        /// Works bottom-up, so each exponent is reduced before its parent inspects it. A zero
        /// exponent is dropped, and a negative one is multiplied back into the significand as a
        /// double. Example: 1e50 with exponent −10 becomes the plain value 1e40.
        /// </summary>
        private void Reduce(bool isRoot)
        {
            if (Exponent != null)
            {
                Exponent.Reduce(isRoot: false);
                if (Exponent.Significand == 0.0)
                {
                    Exponent = null;
                }
                else if (Exponent.Significand < 0.0)
                {
                    // At the root, a negative exponent that has its own exponent is kept, because
                    // its magnitude is at least 1e50 and Math.Pow(10, that) would give 0.
                    if (!isRoot || (isRoot && Exponent.Exponent == null))
                    {
                        Significand = Significand * Math.Pow(10.0, Exponent.ToDouble());
                        Exponent = null;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the sign of a field copy; the exponent object stays shared with value.
        /// </summary>
        public static BigNumber operator -(BigNumber value)
        {
            BigNumber result = new BigNumber(value);
            result.Significand = result.Significand * -1.0;
            return result;
        }

        public static BigNumber operator +(BigNumber lhs, BigNumber rhs)
        {
            return lhs.AddSubtract(rhs, 1);
        }

        public static BigNumber operator -(BigNumber lhs, BigNumber rhs)
        {
            return lhs.AddSubtract(rhs, -1);
        }

        /// <summary>
        /// sign is +1 for addition and −1 for subtraction. Exponent-carrying significands are
        /// ±1e50, so scaling the significand under the smaller exponent by 10^-difference puts both
        /// operands on the larger exponent, and From renormalizes the sum. Example: 3e60 (exponent
        /// 10.477) plus 2e59 (exponent 9.301) gives a difference of 1.176, the rhs significand
        /// becomes 6.67e48, and the sum 1.0667e50 renormalizes to exponent 10.505, which is 3.2e60.
        /// </summary>
        private BigNumber AddSubtract(BigNumber rhs, int sign)
        {
            // A zero lhs gives ±rhs sharing rhs's exponent object, and a zero rhs returns this
            // instance itself.
            if (Significand == 0.0)
            {
                return new BigNumber
                {
                    Significand = sign * rhs.Significand,
                    Exponent = rhs.Exponent
                };
            }
            else if (rhs.Significand == 0.0)
            {
                return this;
            }

            if (Exponent == null && rhs.Exponent == null)
            {
                return From(Significand + sign * rhs.Significand);
            }

            // A plain operand counts as exponent 0 so both sides can be compared as BigNumbers.
            BigNumber lhs = Exponent == null ? Zero : Exponent;
            BigNumber rhsExp = rhs.Exponent == null ? Zero : rhs.Exponent;

            BigNumber exp = lhs > rhsExp ? lhs : rhsExp;
            BigNumber other = lhs > rhsExp ? rhsExp : lhs;

            var difference = default(double);

            if (exp.Depth == 1 && other.Depth == 1)
            {
                difference = exp.Significand - other.Significand;
            }
            else
            {
                difference = exp.ToDouble() - other.ToDouble();
                if (double.IsNaN(difference) || double.IsInfinity(difference))
                {
                    difference = _differenceLimit;
                }
            }

            // The larger operand comes back as it is: either this itself, or ±rhs sharing rhs's
            // exponent.
            if (difference >= _differenceLimit)
            {
                if (lhs > rhsExp)
                {
                    return this;
                }

                return new BigNumber
                {
                    Significand = sign * rhs.Significand,
                    Exponent = rhs.Exponent
                };
            }

            var lhsSignificand = Significand;
            var rhsSignificand = rhs.Significand;

            // A reference test decides which operand owns exp, and the other operand's significand
            // is the one scaled down.
            if ((object)exp == (object)Exponent)
            {
                rhsSignificand *= Math.Pow(10, -difference);
            }
            else
            {
                lhsSignificand *= Math.Pow(10, -difference);
            }

            return From(lhsSignificand + sign * rhsSignificand, exp);
        }

        /// <summary>
        /// Significands multiply and exponents add, with a null counting as 0. Each significand is
        /// at most 1e50, so the product stays in double range, and From moves the surplus back up.
        /// Example: 1e60 × 1e60 is 1e100 with exponent 20, which normalizes to 1e50 with exponent
        /// 70, i.e. 1e120.
        /// </summary>
        public static BigNumber operator *(BigNumber lhs, BigNumber rhs)
        {
            BigNumber exp;

            if (lhs.Exponent != null)
            {
                if (rhs.Exponent != null)
                {
                    exp = lhs.Exponent + rhs.Exponent;
                }
                else
                {
                    exp = lhs.Exponent;
                }
            }
            else
            {
                if (rhs.Exponent != null)
                {
                    exp = rhs.Exponent;
                }
                else
                {
                    exp = null;
                }
            }

            return From(lhs.Significand * rhs.Significand, exp);
        }

        /// <summary>
        /// Exponents subtract, and a plain dividend's missing exponent means the divisor's exponent
        /// is negated. From then renormalizes the significand ratio, and Reduce folds a negative
        /// root exponent back into a double.
        /// </summary>
        public static BigNumber operator /(BigNumber lhs, BigNumber rhs)
        {
            // A zero divisor yields Zero rather than an exception.
            if (rhs.Significand == 0.0)
            {
                return BigNumber.Zero;
            }

            BigNumber exp;

            if (lhs.Exponent != null)
            {
                if (rhs.Exponent != null)
                {
                    exp = lhs.Exponent - rhs.Exponent;
                }
                else
                {
                    exp = lhs.Exponent;
                }
            }
            else
            {
                if (rhs.Exponent != null)
                {
                    exp = -rhs.Exponent;
                }
                else
                {
                    exp = null;
                }
            }

            return From(lhs.Significand / rhs.Significand, exp);
        }

        /// <summary>
        /// Works in log space: log10 of the value (log10 of the significand plus the exponent) is
        /// multiplied by power and used as the exponent of 1. Zero and negative bases return Zero.
        /// Example: 100.Pow(3) gives exponent 6, and normalization folds it into the plain value
        /// 1e6.
        /// </summary>
        public BigNumber Pow(BigNumber power)
        {
            if (Significand <= 0)
            {
                return Zero;
            }

            var sigpower = From(Math.Log10(Math.Abs(Significand)));
            if (Exponent == null)
            {
                return From(Math.Sign(Significand), sigpower * power);
            }

            return From(Math.Sign(Significand), (sigpower + Exponent) * power);
        }

        /// <summary>
        /// Zero and negative values return Zero rather than failing. Example: 1e60 is 1e50 with
        /// exponent 10, so the result is 50 + 10 = 60.
        /// </summary>
        public BigNumber Log10()
        {
            if (Significand <= 0)
            {
                return Zero;
            }

            var significand = From(Math.Log10(Significand));
            if (Exponent == null)
            {
                return significand;
            }

            return significand + Exponent;
        }
        /// <summary>
        /// Change of base: log2(x) = log10(x) / log10(2).
        /// </summary>
        public BigNumber Log2() => Log10() / TwoLog10;

        /// <summary>
        /// Significand 1 with this as exponent, and From folds small results back into a double.
        /// Example: Exp10 of 3 becomes the plain value 1000.
        /// </summary>
        public BigNumber Exp10() => From(1.0, this);
        /// <summary>
        /// Zero and negative inputs return Zero; any other input goes through Pow with 0.5.
        /// </summary>
        public BigNumber Sqrt()
        {
            if (Significand <= 0)
            {
                return Zero;
            }

            return Pow(Half);
        }
        /// <summary>
        /// On equal values Min returns rhs and Max returns this.
        /// </summary>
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
        /// Rebuilt by recursion; results past double range come out as infinity from Math.Pow.
        /// </summary>
        public double ToDouble()
        {
            if (Exponent == null)
            {
                return Significand;
            }

            return Significand * Math.Pow(10.0, Exponent.ToDouble());
        }
        /// <summary>
        /// Adds 0.5 and truncates, so 2.5 gives 3 and 2.4 gives 2.
        /// </summary>
        public long ToLong()
        {
            return (long)(ToDouble() + 0.5);
        }

        public override string ToString()
        {
            return ToString(2);
        }
        /// <summary>
        /// Chooses plain decimals for small plain values, mantissa-e-exponent while the decimal
        /// exponent is below 1000, and otherwise the nested e forms built by FormatNExponent.
        /// </summary>
        public string ToString(int decimals)
        {
            int depth = Depth;
            // With decimals 0 the truncated integer is printed. Otherwise fewer digits follow the
            // point as the value grows, or decimals applies when it is 1 to 3. Example: 12345.678
            // with decimals 2 prints 12345.67.
            if (depth <= 1 && Significand < 1e6)
            {
                var value = ToTruncatedDouble(decimals);
                if (decimals == 0)
                {
                    return ((long)value).ToString();
                }
                if (Significand >= 100000.0 || decimals == 1)
                {
                    return value.ToString("0.0");
                }
                else if (Significand >= 10000.0 || decimals == 2)
                {
                    return value.ToString("0.00");
                }
                else if (Significand >= 1000.0 || decimals == 3)
                {
                    return value.ToString("0.000");
                }
                else
                {
                    return value.ToString("0.0000");
                }
            }
            else if (depth <= 2)
            {
                // This is the decimal exponent of the whole value: the plain exponent plus log10
                // of the significand, which is 50 when an exponent is present. A negative
                // significand gives NaN here, so the test below fails and such values fall through
                // to the loop. Example: 3e60 gives 10.477 + 50 = 60.477 and prints 3.000e60.
                var exponent = (Exponent == null ? 0.0 : Exponent.Significand) + Math.Log10(Significand);
                if (exponent < 1000.0)
                {
                    var integerExponent = (long)exponent;
                    var decimalExponent = exponent - integerExponent;
                    var mantissa = Math.Pow(10.0, decimalExponent);
                    int roundDecimals;
                    if (exponent < 10.0)
                    {
                        roundDecimals = 4;
                    }
                    else if (exponent < 100.0)
                    {
                        roundDecimals = 3;
                    }
                    else
                    {
                        roundDecimals = 2;
                    }
                    // Rounding can carry the mantissa to 10 (9.99996 at 4 decimals, for example),
                    // and it is then written as 1 with the exponent raised by one.
                    mantissa = Math.Round(mantissa, roundDecimals);
                    if (mantissa == 10.0)
                    {
                        mantissa = 1.0;
                        integerExponent++;
                    }

                    var result = "";
                    if (exponent < 10.0)
                    {
                        result += mantissa.ToString("0.0000");
                    }
                    else if (exponent < 100.0)
                    {
                        result += mantissa.ToString("0.000");
                    }
                    else
                    {
                        result += mantissa.ToString("0.00");
                    }
                    result += "e" + integerExponent;
                    return result;
                }
            }
            // Walks down the exponent chain. At the last level, log10 of that level's value plus
            // 50 is printed; before that, the first level whose next exponent is below 950 prints
            // that exponent plus 50. Example: 1e2000 is 1e50 with exponent 1950, so it prints
            // ee3.3010, since log10(2000) = 3.3010.
            var exp = Exponent;
            for (int n = 2; n <= depth; n++)
            {
                if (depth == n)
                {
                    return FormatNExponent(n, Math.Log10(exp.ToDouble() + _logLimit));
                }

                var nextExp = exp.Exponent;
                if (nextExp.Significand < 950.0)
                {
                    return FormatNExponent(n, nextExp.Significand + _logLimit);
                }

                exp = nextExp;
            }

            // Reached only when the loop does not run, that is, when depth is below 2 and neither
            // branch above returned.
            return "undefined";
        }
        /// <summary>
        /// Writes e or −e, then e for two levels or ^{depth} beyond that, then value with fewer
        /// decimals as it grows: 4 below 10, down to 1 from 1000 up.
        /// </summary>
        private string FormatNExponent(int depth, double value)
        {
            var result = Significand < 0 ? "-e" : "e";
            if (depth <= 2)
            {
                result += "e";
            }
            else
            {
                result += "^{" + depth.ToString() + "}";
            }
            if (value < 10.0)
            {
                return result + value.ToString("0.0000");
            }
            else if (value < 100.0)
            {
                return result + value.ToString("0.000");
            }
            else if (value < 1000.0)
            {
                return result + value.ToString("0.00");
            }
            else
            {
                return result + value.ToString("0.0");
            }
        }

        /// <summary>
        /// Signs are checked first. A value with an exponent is treated as larger in magnitude than
        /// any plain one, so only its sign decides. For two negatives the exponent test is
        /// reversed.
        /// </summary>
        public static bool operator <(BigNumber lhs, BigNumber rhs)
        {
            if (lhs.Exponent == null)
            {
                if (rhs.Exponent == null)
                {
                    return lhs.Significand < rhs.Significand;
                }
                else
                {
                    return rhs.Significand > 0;
                }
            }
            if (rhs.Exponent == null)
            {
                return lhs.Significand < 0;
            }

            if (lhs.Significand < 0)
            {
                if (rhs.Significand > 0)
                {
                    return true;
                }
                return rhs.Exponent < lhs.Exponent;
            }

            if (rhs.Significand < 0)
            {
                return false;
            }
            return lhs.Exponent < rhs.Exponent;
        }

        public static bool operator >(BigNumber lhs, BigNumber rhs)
        {
            if (lhs.Exponent == null)
            {
                if (rhs.Exponent == null)
                {
                    return lhs.Significand > rhs.Significand;
                }
                else
                {
                    return rhs.Significand < 0;
                }
            }
            if (rhs.Exponent == null)
            {
                return lhs.Significand > 0;
            }

            if (lhs.Significand > 0)
            {
                if (rhs.Significand < 0)
                {
                    return true;
                }
                return lhs.Exponent > rhs.Exponent;
            }

            if (rhs.Significand > 0)
            {
                return false;
            }
            return rhs.Exponent > lhs.Exponent;
        }

        /// <summary>
        /// Defined as negations of &gt; and &lt;.
        /// </summary>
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
        /// Structural equality: significands must match exactly, and exponents are compared
        /// recursively through this same operator, where two nulls are equal by the reference test.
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
            return lhs.Significand == rhs.Significand && lhs.Exponent == rhs.Exponent;
        }

        public static bool operator !=(BigNumber lhs, BigNumber rhs) => !(lhs == rhs);

        /// <summary>
        /// Truncates toward zero at the given number of decimals. The 1e-5 nudge keeps a product
        /// such as 0.29 × 100 = 28.999999999999996 from dropping to 28.
        /// </summary>
        private double ToTruncatedDouble(int decimals)
        {
            var power10 = Math.Pow(10.0, decimals);
            return (long)(ToDouble() * power10 + 1e-5) / power10;
        }

        /// <summary>
        /// Hashes the same fields that == compares, recursing into the exponent, so equal values
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1877327990;
            hashCode = hashCode * -1521134295 + Significand.GetHashCode();
            hashCode = hashCode * -1521134295 + ((Exponent == null) ? 0 : Exponent.GetHashCode());
            return hashCode;
        }
    }
}
