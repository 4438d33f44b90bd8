/*
 * Wraps a TextAlignment value so script code can pass START, CENTER or END. Equality and hashing
 * compare the wrapped value rather than object identity.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Specifies a text alignment.
    /// </summary>
    public class TextAlignmentProxy
    {
        internal TextAlignment TextAlignment;

        /// <summary>
        /// The private constructor leaves From as the only way to build an instance, so every proxy
        /// carries a value set there.
        /// </summary>
        private TextAlignmentProxy() { }

        internal static TextAlignmentProxy From(TextAlignment textAlignment)
        {
            return new TextAlignmentProxy { TextAlignment = textAlignment };
        }

        public bool Equals(TextAlignmentProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            return ReferenceEquals(this, rhs) || TextAlignment == rhs.TextAlignment;
        }

        public static bool operator == (TextAlignmentProxy lhs, TextAlignmentProxy rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (TextAlignmentProxy lhs, TextAlignmentProxy rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object rhs)
        {
            return Equals(rhs as TextAlignmentProxy);
        }

        public override int GetHashCode()
        {
            return TextAlignment.GetHashCode();
        }

        /// <summary>
        /// These fields are built with From like any other instance. A proxy from
        /// From(TextAlignment.Center) is == CENTER even though it is a separate object.
        /// </summary>
        public static readonly TextAlignmentProxy START = From(TextAlignment.Start);
        public static readonly TextAlignmentProxy CENTER = From(TextAlignment.Center);
        public static readonly TextAlignmentProxy END = From(TextAlignment.End);
    }
}
