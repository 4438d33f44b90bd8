namespace ExponentialIdle
{
    public static class FormattingUtils
    {
        public enum FormattingType
        {
            /// <summary>
            /// The notation of BigNumber: plain up to a million, then 1.23e45, ee4.0000 and above.
            /// </summary>
            Big
        }

        public static string FormatNumber(BigNumber value, FormattingType type)
        {
            return value.ToString();
        }
    }
}
