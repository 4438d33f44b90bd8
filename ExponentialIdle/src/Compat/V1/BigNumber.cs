using System;

namespace ExponentialIdle.Compat.V1
{
    /// <summary>
    /// The number of the oldest saves, read only to migrate them: Significand * 10^Exponent with a
    /// plain double Exponent. It came before V2, whose Exponent is itself a number.
    /// </summary>
    public class BigNumber
    {
        public double Significand { get; set; }
        public double Exponent { get; set; }

        /// <summary>
        /// Prints "mantissa e exponent", which ExponentialIdle.BigNumber.From reads back. Example:
        /// 25 * 10^3 with 4 decimals gives "2.5000e4".
        /// </summary>
        public string ToString(int decimals)
        {
            if (Significand == 0)
            {
                return "0";
            }

            var exponent = Math.Log10(Math.Abs(Significand)) + Exponent;
            var integerExponent = Math.Floor(exponent);
            var mantissa = Math.Sign(Significand) * Math.Pow(10.0, exponent - integerExponent);
            return mantissa.ToString("F" + decimals) + "e" + integerExponent;
        }
    }
}
