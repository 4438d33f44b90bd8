using System.Text;
using System.Text.RegularExpressions;

namespace ExponentialIdle
{
    public static class LatexUtils
    {
        /// <summary>
        /// A number in exponent notation, such as "1.23e45" or "ee4.0000" (not "e^{3}").
        /// </summary>
        private static readonly Regex _numberWithExponent = new Regex(@"(?<![A-Za-z_])\d*\.?\d*e+-?\d");

        /// <summary>
        /// Writes the exponent mark of the numbers in a text as a capital E ("1.23E45", "EE4.0000")
        /// so that it does not read as the constant e. Words are left alone.
        /// </summary>
        public static string ReplaceNumberE(string text)
        {
            return _numberWithExponent.Replace(text, match => match.Value.Replace('e', 'E'));
        }

        /// <summary>
        /// Escapes the characters that LaTeX reads as commands, so a plain text can stand in \text{...}.
        /// </summary>
        public static string Escape(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append("\\backslash ");
                        break;
                    case '{':
                    case '}':
                    case '$':
                    case '%':
                    case '&':
                    case '#':
                    case '_':
                        builder.Append('\\').Append(c);
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }

            return builder.ToString();
        }
    }
}
