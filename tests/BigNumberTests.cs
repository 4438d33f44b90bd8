using System;
using System.Globalization;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class BigNumberTests
    {
        public BigNumberTests()
        {
            // Formatting and parsing follow the current culture; the invariant culture makes the
            // expected strings with '.' as decimal separator hold on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // 10^(10^n), built the way the game builds its double-exponent targets.
        static BigNumber EE(double n) => BigNumber.From(n).Exp10().Exp10();

        static void Near(double expected, BigNumber actual, int precision = 9)
        {
            Assert.Equal(expected, actual.ToDouble(), precision);
        }

        [Fact]
        public void SmallNumbersFollowDoubleArithmetic()
        {
            Near(5, BigNumber.From(2) + 3);
            Near(-3, BigNumber.From(5) - 8);
            Near(6, BigNumber.From(2) * 3);
            Near(1.5, BigNumber.From(6) / 4);
            Near(-2, -BigNumber.From(2));
            Assert.True((BigNumber.From(5) - 5).IsZero);
            Assert.True((BigNumber.From(5) * 0).IsZero);
            // A zero result is a number of its own: changing it in place leaves BigNumber.Zero alone.
            (BigNumber.From(5) * 0).AddInPlace(BigNumber.One);
            // The same holds for the zero that Sqrt of Zero returns: adding to it in place must
            // leave the shared Zero checked next untouched.
            BigNumber.Zero.Sqrt().AddInPlace(BigNumber.One);
            Assert.True(BigNumber.Zero.IsZero);
            // Division by zero throws BigNumberException rather than giving an infinity.
            Assert.Throws<BigNumber.BigNumberException>(() => BigNumber.One / BigNumber.Zero);
        }

        [Fact]
        public void ValuesBeyondDoubleKeepTheirLog()
        {
            var e300 = BigNumber.From(1e300);
            var e600 = e300 * e300;
            Assert.Equal(1, e600.Depth);
            Near(600, e600.Log10());
            Assert.Equal(double.PositiveInfinity, e600.ToDouble());

            // Doubling at depth 1 adds log10(2) ≈ 0.30103 to the kept exponent, whether it comes
            // from an addition or a multiplication on either side.
            Near(600 + Math.Log10(2), (e600 + e600).Log10());
            Near(600 + Math.Log10(2), (BigNumber.From(2) * e600).Log10());
            Near(600 + Math.Log10(2), (e600 * 2).Log10());
            Assert.True((e600 - e600).IsZero);
            // Dividing back under the depth limit gives the same representation as the plain double.
            Assert.Equal(BigNumber.From(1e10), BigNumber.Ten.Pow(610) / e600);
            // 10^10 / 10^300 = 10^-290: a result below 1 still reports its log.
            Near(-290, (BigNumber.From(1e10) / e300).Log10());
            // (2e300 + 2e300) / 1e300 = 4, and 4 - 2 = 2, back in plain double range.
            Near(2, (e300 * 2 + e300 * 2) / e300 - 2);
        }

        [Fact]
        public void DeepNumbersIgnoreWhatIsTooSmallToMatter()
        {
            var ee400 = EE(400);
            Assert.Equal(2, ee400.Depth);
            // Against 10^(10^400), an added 10^300 is lost entirely, so the sum equals the
            // original; multiplying then dividing by 10^300 comes back exactly too.
            Assert.Equal(ee400, ee400 + BigNumber.From(1e300));
            Assert.Equal(ee400, ee400 * BigNumber.From(1e300) / BigNumber.From(1e300));
            Assert.True((ee400 - ee400).IsZero);
            // A negative divided by a larger deep number stays negative: -10^2000000 / 10^2000005.
            Assert.Equal(-1, (-BigNumber.Ten.Pow(2e6) / BigNumber.Ten.Pow(2e6 + 5)).Sign);
            // ee400² = 10^(2·10^400): the exponent of the exponent grows by log10(2).
            var square = ee400 * ee400;
            Assert.Equal(2, square.Depth);
            Near(400 + Math.Log10(2), square.Log10().Log10());
            // Log10 of 10^(10^400) is 10^400, which must equal From(400).Exp10() exactly.
            Assert.Equal(EE(400).Log10(), BigNumber.From(400).Exp10());

            // 10^(10^(10^400)) needs a third level, and Log10 steps it back down to the depth-2
            // value.
            var tower = BigNumber.Ten.Pow(ee400);
            Assert.Equal(3, tower.Depth);
            Assert.Equal(ee400, tower.Log10());
        }

        [Fact]
        public void PowersAndLogsInvertEachOther()
        {
            // 2^1000000 lies far past double range; its Log10 is 1000000·log10(2) ≈ 301029.9957,
            // checked to six places.
            Near(1e6 * Math.Log10(2), BigNumber.Two.Pow(1e6).Log10(), 6);
            Near(3, BigNumber.From(8).Log2());
            Near(2, BigNumber.From(Math.E * Math.E).LogE());
            Near(3, BigNumber.From(27).LogB(3));
            Near(12, BigNumber.From(144).Sqrt());
            Near(5000, BigNumber.From(5000).Log10().Exp10(), 6);
            // Zero to a power stays zero, while Sqrt of a negative and Log10 of zero throw.
            Assert.True(BigNumber.Zero.Pow(2).IsZero);
            Assert.Throws<BigNumber.BigNumberException>(() => BigNumber.From(-4).Sqrt());
            Assert.Throws<BigNumber.BigNumberException>(() => BigNumber.Zero.Log10());
        }

        [Fact]
        public void ComparesBySignThenDepthThenExponent()
        {
            var e600 = BigNumber.From(600).Exp10();
            // Ascending order across negatives at depth 1, zero, a fraction, the step from 999999
            // to 1e6, and depths 1 to 3; each neighbouring pair is checked with <, > and >=.
            var ordered = new[] { -e600, BigNumber.From(-5), BigNumber.From(-3), BigNumber.Zero, BigNumber.From(1e-3), BigNumber.From(999999), BigNumber.From(1e6), e600, EE(400), BigNumber.Ten.Pow(EE(400)) };
            for (int i = 0; i + 1 < ordered.Length; i++)
            {
                Assert.True(ordered[i] < ordered[i + 1], $"{i}");
                Assert.True(ordered[i + 1] > ordered[i], $"{i}");
                Assert.False(ordered[i] >= ordered[i + 1], $"{i}");
            }
            Assert.True(e600 <= BigNumber.From(600).Exp10() && e600 >= BigNumber.From(600).Exp10());
            Assert.Equal(e600, BigNumber.From(3).Max(e600));
            Assert.Equal(BigNumber.From(3), BigNumber.From(3).Min(e600));
            // == against null yields false rather than throwing.
            Assert.False(BigNumber.One == null);
        }

        /// <summary>
        /// The magnitude and decimals choose the layout. Below 1e6, fixed decimals are used, and
        /// int.MaxValue lets the formatter pick them, as 420 becomes 420.0000. From 1e6 up it uses
        /// scientific notation. 999999.6 with 0 decimals rounds to 1e6 and so switches to 1.0000e6.
        /// </summary>
        [Theory]
        [InlineData(1234.5678, 2, "1234.57")]
        [InlineData(123456.0, 2, "123456.0")]
        [InlineData(12.4, 0, "12")]
        [InlineData(1234.5678, int.MaxValue, "1234.568")]
        [InlineData(420.0, int.MaxValue, "420.0000")]
        [InlineData(0.5, int.MaxValue, "0.50000")]
        [InlineData(1e-6, int.MaxValue, "1.000e-006")]
        [InlineData(999999.6, 0, "1.0000e6")]
        [InlineData(2.5e6, 2, "2.5000e6")]
        [InlineData(1e10, 2, "1.000e10")]
        [InlineData(-3e250, 2, "-3.00e250")]
        public void FormatsByMagnitude(double value, int decimals, string expected)
        {
            Assert.Equal(expected, BigNumber.From(value).ToString(decimals));
        }

        [Fact]
        public void FormatsLargeDepthsWithStackedExponents()
        {
            // 10^1000 still shows a mantissa. 10^10000 is shown as ee followed by log10 of its
            // exponent, 4. A depth-3 tower is shown as e^{3} followed by its top exponent.
            Assert.Equal("1.0e1000", BigNumber.From(1000).Exp10().ToString());
            Assert.Equal("ee4.0000", BigNumber.From(10000).Exp10().ToString());
            Assert.Equal("ee400.00", EE(400).ToString());
            Assert.Equal("-ee400.00", (-EE(400)).ToString());
            Assert.Equal("e^{3}400.00", BigNumber.Ten.Pow(EE(400)).ToString());
            // The default rounds to nearest with two decimals; Up and Down push the last digit one
            // way regardless of what follows.
            Assert.Equal("1.25", BigNumber.From(1.2549).ToString());
            Assert.Equal("1.26", BigNumber.From(1.2511).ToString(2, int.MaxValue, BigNumber.ToStringRoundingRule.Up));
            Assert.Equal("1.25", BigNumber.From(1.2599).ToString(2, int.MaxValue, BigNumber.ToStringRoundingRule.Down));
        }

        [Fact]
        public void ParsesEveryFormatItWrites()
        {
            Near(123.5, BigNumber.From("123.5"));
            Near(1500, BigNumber.From("1.5e3"));
            Near(0.002, BigNumber.From("2e-3"));
            // Parsing builds the same representation as the arithmetic, so exact equality holds at
            // depths 1 to 3.
            Assert.Equal(BigNumber.From(600).Exp10(), BigNumber.From("1e600"));
            Assert.Equal(EE(400), BigNumber.From("ee400"));
            Assert.Equal(-EE(400), BigNumber.From("-ee400"));
            Assert.Equal(BigNumber.Ten.Pow(EE(400)), BigNumber.From("e^{3}400"));
            Near(600 + Math.Log10(2.5), BigNumber.From("2.5e600").Log10());

            foreach (var value in new[] { BigNumber.From(-3e250), BigNumber.From(1000).Exp10(), EE(400), BigNumber.Ten.Pow(EE(400)) })
            {
                Assert.Equal(value, BigNumber.From(value.ToString()));
            }

            // A failed parse returns false and leaves zero in the out value; a trailing e makes
            // the text invalid.
            Assert.False(BigNumber.TryParse("abc", out var bad));
            Assert.True(bad.IsZero);
            Assert.False(BigNumber.TryParse("1e2e", out _));
        }
    }
}
