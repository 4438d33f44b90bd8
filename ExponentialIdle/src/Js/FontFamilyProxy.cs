// Constants
namespace ExponentialIdle.Js
{
    public partial class FontFamilyProxy
    {
        /// <summary>
        /// Each constant wraps a single string once, at class initialisation.
        /// </summary>
        public static readonly FontFamilyProxy DEFAULT = From("");
        public static readonly FontFamilyProxy CMU_REGULAR = From("FontFamilyCMURegular");
        public static readonly FontFamilyProxy CMU_ITALIC = From("FontFamilyCMUItalic");
        public static readonly FontFamilyProxy CMU_NUMBERS = From("FontFamilyCMUNumbers");
        public static readonly FontFamilyProxy CMU_BOLD = From("FontFamilyCMUBold");
    }
}

// Support for equality
namespace ExponentialIdle.Js
{
    public partial class FontFamilyProxy
    {
        /// <summary>
        /// String == compares contents ordinally, so two proxies holding the same family text are
        /// equal even when built separately.
        /// </summary>
        public bool Equals(FontFamilyProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (FontFamily == rhs.FontFamily));
        public static bool operator ==(FontFamilyProxy lhs, FontFamilyProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(FontFamilyProxy lhs, FontFamilyProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as FontFamilyProxy);
        /// <summary>
        /// Hashes the string itself, so equal texts hash alike.
        /// </summary>
        public override int GetHashCode() => FontFamily.GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class FontFamilyProxy
    {
        /// <summary>
        /// The setter is private, so the value stays fixed once From has set it.
        /// </summary>
        internal string FontFamily { get; private set; }

        private FontFamilyProxy() { }

        internal static FontFamilyProxy From(string fontFamily) => new FontFamilyProxy { FontFamily = fontFamily };
    }
}
