/*
 * Wraps a BigNumber for scripts so that no script can change a value it holds. Constructors copy
 * their input, and operators and the lowercase math functions unwrap their operands and call the
 * matching BigNumber member. They then wrap the result in a new proxy, which copies it again.
 * Doubles coming from scripts pass through AssertNumber first, so NaN or an infinity becomes a
 * script error before it reaches BigNumber. Equality and hashing follow the wrapped value. The
 * toString overloads forward decimals, depth and a rounding rule to BigNumber.ToString.
 */
using System;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Script-facing BigNumber ("BigNumber" in scripts). A proxy never changes: it holds its own
    /// copy, every operation returns a new proxy, and ToBigNumber hands out a copy. A script number
    /// converts implicitly, so BigNumber.ONE * 2 and 2 &lt; x both work.
    /// </summary>
    public class BigNumberProxy
    {
        /// <summary>
        /// Nothing reassigns or hands out this field; ToBigNumber returns a copy, and the operators
        /// only read it.
        /// </summary>
        private readonly BigNumber _value;

        internal BigNumberProxy(BigNumber value)
        {
            // The copy keeps later changes to the caller's BigNumber from reaching this proxy;
            // every operator result is wrapped through here.
            _value = value.Copy();
        }

        public BigNumberProxy(double value)
        {
            // The checked path: the implicit conversion and from both call this constructor, so a
            // NaN or infinite script number fails here.
            AssertionHelper.AssertNumber(value);
            _value = BigNumber.From(value);
        }

        /// <summary>
        /// Factory form of the checked constructor.
        /// </summary>
        public static BigNumberProxy from(double value) => new BigNumberProxy(value);

        /// <summary>
        /// AutomationProxy's ratio setters take their value through here, so changing the copy
        /// leaves the proxy as it was.
        /// </summary>
        internal BigNumber ToBigNumber() => _value.Copy();

        /// <summary>
        /// Every converted operand gets the NaN and infinity check, so adding NaN to a proxy throws
        /// rather than giving a result.
        /// </summary>
        public static implicit operator BigNumberProxy(double value) => new BigNumberProxy(value);

        #region Constants

        /// <summary>
        /// Each constant is built once and shared by all scripts. Sharing is harmless because no
        /// member changes _value.
        /// </summary>
        public static readonly BigNumberProxy ZERO = new BigNumberProxy(BigNumber.Zero);
        public static readonly BigNumberProxy HALF = new BigNumberProxy(BigNumber.Half);
        public static readonly BigNumberProxy ONE = new BigNumberProxy(BigNumber.One);
        public static readonly BigNumberProxy TWO = new BigNumberProxy(BigNumber.Two);
        public static readonly BigNumberProxy THREE = new BigNumberProxy(BigNumber.Three);
        public static readonly BigNumberProxy FOUR = new BigNumberProxy(BigNumber.Four);
        public static readonly BigNumberProxy FIVE = new BigNumberProxy(BigNumber.Five);
        public static readonly BigNumberProxy SIX = new BigNumberProxy(BigNumber.Six);
        public static readonly BigNumberProxy SEVEN = new BigNumberProxy(BigNumber.Seven);
        public static readonly BigNumberProxy EIGHT = new BigNumberProxy(BigNumber.Eight);
        public static readonly BigNumberProxy NINE = new BigNumberProxy(BigNumber.Nine);
        public static readonly BigNumberProxy TEN = new BigNumberProxy(BigNumber.Ten);
        public static readonly BigNumberProxy TWENTY = new BigNumberProxy(BigNumber.Twenty);
        public static readonly BigNumberProxy FIFTY = new BigNumberProxy(BigNumber.Fifty);
        public static readonly BigNumberProxy HUNDRED = new BigNumberProxy(BigNumber.Hundred);
        public static readonly BigNumberProxy THOUSAND = new BigNumberProxy(BigNumber.Thousand);
        public static readonly BigNumberProxy E = new BigNumberProxy(BigNumber.E);
        public static readonly BigNumberProxy PI = new BigNumberProxy(BigNumber.PI);
        public static readonly BigNumberProxy TWO_PI = new BigNumberProxy(BigNumber.TwoPI);

        #endregion Constants

        #region Operators

        /// <summary>
        /// Operands stay untouched; the BigNumber result becomes a new proxy.
        /// </summary>
        public static BigNumberProxy operator -(BigNumberProxy value) => new BigNumberProxy(-value._value);
        public static BigNumberProxy operator +(BigNumberProxy lhs, BigNumberProxy rhs) => new BigNumberProxy(lhs._value + rhs._value);
        public static BigNumberProxy operator -(BigNumberProxy lhs, BigNumberProxy rhs) => new BigNumberProxy(lhs._value - rhs._value);
        public static BigNumberProxy operator *(BigNumberProxy lhs, BigNumberProxy rhs) => new BigNumberProxy(lhs._value * rhs._value);
        public static BigNumberProxy operator /(BigNumberProxy lhs, BigNumberProxy rhs) => new BigNumberProxy(lhs._value / rhs._value);

        /// <summary>
        /// Comparisons return a plain bool computed on the wrapped values.
        /// </summary>
        public static bool operator <(BigNumberProxy lhs, BigNumberProxy rhs) => lhs._value < rhs._value;
        public static bool operator >(BigNumberProxy lhs, BigNumberProxy rhs) => lhs._value > rhs._value;
        public static bool operator <=(BigNumberProxy lhs, BigNumberProxy rhs) => lhs._value <= rhs._value;
        public static bool operator >=(BigNumberProxy lhs, BigNumberProxy rhs) => lhs._value >= rhs._value;

        /// <summary>
        /// Equal values are equal proxies, so == compares values, and a null only equals null.
        /// </summary>
        public static bool operator ==(BigNumberProxy lhs, BigNumberProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : lhs.Equals(rhs);
        public static bool operator !=(BigNumberProxy lhs, BigNumberProxy rhs) => !(lhs == rhs);
        /// <summary>
        /// Two proxies built from separate copies of the same number are equal, and GetHashCode
        /// uses the wrapped value, so equal proxies hash alike.
        /// </summary>
        public bool Equals(BigNumberProxy rhs) => ((object)rhs != null) && _value == rhs._value;
        public override bool Equals(object rhs) => Equals(rhs as BigNumberProxy);
        public override int GetHashCode() => _value.GetHashCode();

        #endregion Operators

        #region Functions

        /// <summary>
        /// pow and logB take a proxy, so a plain script number converts through the checked
        /// constructor.
        /// </summary>
        public BigNumberProxy pow(BigNumberProxy power) => new BigNumberProxy(_value.Pow(power._value));
        public BigNumberProxy exp10() => new BigNumberProxy(_value.Exp10());
        /// <summary>
        /// log is the natural logarithm, through LogE.
        /// </summary>
        public BigNumberProxy log() => new BigNumberProxy(_value.LogE());
        public BigNumberProxy log2() => new BigNumberProxy(_value.Log2());
        public BigNumberProxy log10() => new BigNumberProxy(_value.Log10());
        public BigNumberProxy logB(BigNumberProxy b) => new BigNumberProxy(_value.LogB(b._value));
        public BigNumberProxy sqrt() => new BigNumberProxy(_value.Sqrt());
        public BigNumberProxy square() => new BigNumberProxy(_value.Square());
        public BigNumberProxy abs() => new BigNumberProxy(_value.Abs());
        public BigNumberProxy min(BigNumberProxy rhs) => new BigNumberProxy(_value.Min(rhs._value));
        public BigNumberProxy max(BigNumberProxy rhs) => new BigNumberProxy(_value.Max(rhs._value));
        public BigNumberProxy sin() => new BigNumberProxy(_value.Sin());
        public BigNumberProxy cos() => new BigNumberProxy(_value.Cos());
        public BigNumberProxy round() => new BigNumberProxy(_value.Round());
        public BigNumberProxy floor() => new BigNumberProxy(_value.Floor());
        /// <summary>
        /// ceil maps to BigNumber.Ceiling.
        /// </summary>
        public BigNumberProxy ceil() => new BigNumberProxy(_value.Ceiling());

        public double toNumber() => _value.ToDouble();

        /// <summary>
        /// Getters rather than methods, so scripts read x.isZero and x.sign without parentheses.
        /// </summary>
        public bool isZero => _value.IsZero;
        public int sign => _value.Sign;

        #endregion Functions

        #region Overridden objects functions

        /// <summary>
        /// Default notation of BigNumber.ToString, the same text FormattingUtils.FormatNumber
        /// returns.
        /// </summary>
        public override string ToString() => _value.ToString();

        /// <summary>
        /// Lowercase aliases so scripts can call toString().
        /// </summary>
        public string toString() => ToString();
        /// <summary>
        /// decimals and maxDepth are passed on to BigNumber.ToString without checks here.
        /// </summary>
        public string toString(int decimals) => _value.ToString(decimals);
        public string toString(int decimals, int maxDepth) => _value.ToString(decimals, maxDepth);

        public string toString(int decimals, int maxDepth, BigNumberRoundingRuleProxy rounding)
        {
            // A null rule gives a script error here instead of a null dereference on rounding.Rule
            // below.
            AssertionHelper.AssertNotNull(nameof(rounding), rounding);
            return _value.ToString(decimals, maxDepth, rounding.Rule);
        }

        #endregion Overridden objects functions
    }
}
