/*
 * Extension methods give base-2 logarithms of doubles and ints through Math.Log2.
 */
using System;

namespace ExponentialIdle
{
    public static class MathExt
    {
        public static double Log2(this double value) => Math.Log2(value);
        public static double Log2(this int value) => Math.Log2(value);
    }
}
