/*
 * Wraps a TextDecorations value for script code, offers NONE, STRIKETHROUGH and UNDERLINE, and
 * compares instances by the wrapped value.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Specifies text decorations.
    /// </summary>
    public class TextDecorationsProxy
    {
        internal TextDecorations TextDecorations;

        private TextDecorationsProxy() { }

        internal static TextDecorationsProxy From(TextDecorations textDecorations)
        {
            return new TextDecorationsProxy { TextDecorations = textDecorations };
        }

        public bool Equals(TextDecorationsProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            // The whole value is compared, so a proxy holding Underline combined with
            // Strikethrough equals neither UNDERLINE nor STRIKETHROUGH.
            return ReferenceEquals(this, rhs) || TextDecorations == rhs.TextDecorations;
        }

        public static bool operator == (TextDecorationsProxy lhs, TextDecorationsProxy rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                // Two null operands are equal, and a null left operand with a non-null right one
                // is not. A null right operand is handled by Equals, which returns false.
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (TextDecorationsProxy lhs, TextDecorationsProxy rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object rhs)
        {
            return Equals(rhs as TextDecorationsProxy);
        }

        public override int GetHashCode()
        {
            return TextDecorations.GetHashCode();
        }

        /// <summary>
        /// There is no static field for combined decorations, so such a value can only come from
        /// From.
        /// </summary>
        public static readonly TextDecorationsProxy NONE = From(TextDecorations.None);
        public static readonly TextDecorationsProxy STRIKETHROUGH = From(TextDecorations.Strikethrough);
        public static readonly TextDecorationsProxy UNDERLINE = From(TextDecorations.Underline);
    }
}
