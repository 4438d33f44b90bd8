// Constants
namespace ExponentialIdle.Js
{
    public partial class FontAttributesProxy
    {
        /// <summary>
        /// Three single flag values; code outside this assembly cannot call the internal From to
        /// make others.
        /// </summary>
        public static readonly FontAttributesProxy NONE = From(Xamarin.Forms.FontAttributes.None);
        public static readonly FontAttributesProxy ITALIC = From(Xamarin.Forms.FontAttributes.Italic);
        public static readonly FontAttributesProxy BOLD = From(Xamarin.Forms.FontAttributes.Bold);
    }
}

// Support for equality
namespace ExponentialIdle.Js
{
    public partial class FontAttributesProxy
    {
        /// <summary>
        /// Compares the whole flag value, so a wrapper of Bold | Italic would differ from BOLD; a
        /// null rhs gives false.
        /// </summary>
        public bool Equals(FontAttributesProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (FontAttributes == rhs.FontAttributes));
        public static bool operator ==(FontAttributesProxy lhs, FontAttributesProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(FontAttributesProxy lhs, FontAttributesProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as FontAttributesProxy);
        public override int GetHashCode() => FontAttributes.GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class FontAttributesProxy
    {
        internal Xamarin.Forms.FontAttributes FontAttributes;

        /// <summary>
        /// Private, so instances come only from From.
        /// </summary>
        private FontAttributesProxy() { }

        internal static FontAttributesProxy From(Xamarin.Forms.FontAttributes fontAttributes) => new FontAttributesProxy { FontAttributes = fontAttributes };
    }
}
