using System.Globalization;

namespace ExponentialIdle
{
    /// <summary>
    /// Numbers are written and parsed the same way whatever the device or the game's language: the
    /// invariant culture, on the calling thread and on every thread started later.
    /// </summary>
    public static class Culture
    {
        public static void SetThreadDefaultCulture()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }
    }
}
