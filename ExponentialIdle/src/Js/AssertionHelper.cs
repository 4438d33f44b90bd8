using System.Globalization;

namespace ExponentialIdle.Js;

/// <summary>
/// Checks on values handed in by scripts. Each failure throws a script error, which the script
/// can catch. NaN fails every comparison, so the range checks refuse it too.
/// </summary>
public static class AssertionHelper
{
    public static void AssertNotNull(string name, object value)
    {
        if (value == null)
            ExceptionHelper.Throw($"'{name}' cannot be null.");
    }

    public static void AssertNumber(double value)
    {
        if (double.IsNaN(value))
            ExceptionHelper.ThrowDoubleNaNDetected();

        if (double.IsInfinity(value))
            ExceptionHelper.ThrowDoubleInfinityDetected();
    }

    public static void AssertGE(double value, double minimum)
    {
        if (!(value >= minimum))
            ExceptionHelper.Throw($"The value must be greater or equal to {minimum.ToString(CultureInfo.InvariantCulture)}.");
    }

    /// <summary>
    /// Both bounds are included.
    /// </summary>
    public static void AssertRange(double value, double minimum, double maximum)
    {
        if (!(value >= minimum && value <= maximum))
            ExceptionHelper.Throw($"The value must be between {minimum.ToString(CultureInfo.InvariantCulture)} and {maximum.ToString(CultureInfo.InvariantCulture)}.");
    }
}
