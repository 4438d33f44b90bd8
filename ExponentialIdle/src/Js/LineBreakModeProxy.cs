/*
 * Wraps the Xamarin.Forms LineBreakMode enum: six constants cover the wrapping and truncation
 * modes. Two wrappers are equal whenever they carry the same enum value, whether or not they are
 * the same object.
 */
namespace ExponentialIdle.Js
{
    public partial class LineBreakModeProxy
    {
        /// <summary>
        /// The object casts keep the null and identity checks from calling the overloaded
        /// operators; a null rhs gives false.
        /// </summary>
        public bool Equals(LineBreakModeProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (LineBreakMode == rhs.LineBreakMode));
        public static bool operator ==(LineBreakModeProxy lhs, LineBreakModeProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(LineBreakModeProxy lhs, LineBreakModeProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as LineBreakModeProxy);
        /// <summary>
        /// Hashes the enum value Equals compares.
        /// </summary>
        public override int GetHashCode() => LineBreakMode.GetHashCode();
    }
}

namespace ExponentialIdle.Js
{
    public partial class LineBreakModeProxy
    {
        public static readonly LineBreakModeProxy NO_WRAP = From(Xamarin.Forms.LineBreakMode.NoWrap);
        public static readonly LineBreakModeProxy WORD_WRAP = From(Xamarin.Forms.LineBreakMode.WordWrap);
        public static readonly LineBreakModeProxy CHARACTER_WRAP = From(Xamarin.Forms.LineBreakMode.CharacterWrap);
        public static readonly LineBreakModeProxy HEAD_TRUNCATION = From(Xamarin.Forms.LineBreakMode.HeadTruncation);
        public static readonly LineBreakModeProxy MIDDLE_TRUNCATION = From(Xamarin.Forms.LineBreakMode.MiddleTruncation);
        public static readonly LineBreakModeProxy TAIL_TRUNCATION = From(Xamarin.Forms.LineBreakMode.TailTruncation);
    }
}
namespace ExponentialIdle.Js
{
    public partial class LineBreakModeProxy
    {
        internal Xamarin.Forms.LineBreakMode LineBreakMode;

        /// <summary>
        /// Private, so every instance comes from From.
        /// </summary>
        private LineBreakModeProxy() { }

        internal static LineBreakModeProxy From(Xamarin.Forms.LineBreakMode lineBreakMode) => new LineBreakModeProxy { LineBreakMode = lineBreakMode };
    }
}
