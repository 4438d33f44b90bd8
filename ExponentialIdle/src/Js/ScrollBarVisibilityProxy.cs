// Support for equality
namespace ExponentialIdle.Js
{
    public partial class ScrollBarVisibilityProxy
    {
        /// <summary>
        /// Equality is by the wrapped enum value: a null rhs gives false and the same instance
        /// short-circuits to true.
        /// </summary>
        public bool Equals(ScrollBarVisibilityProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (ScrollBarVisibility == rhs.ScrollBarVisibility));
        public static bool operator ==(ScrollBarVisibilityProxy lhs, ScrollBarVisibilityProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(ScrollBarVisibilityProxy lhs, ScrollBarVisibilityProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as ScrollBarVisibilityProxy);
        /// <summary>
        /// Hashes the value Equals compares, so equal wrappers hash alike and can share a
        /// dictionary key.
        /// </summary>
        public override int GetHashCode() => ScrollBarVisibility.GetHashCode();
    }
}

// Constants
namespace ExponentialIdle.Js
{
    public partial class ScrollBarVisibilityProxy
    {
        /// <summary>
        /// Three constants built once; internal callers can use From to wrap any other value of the
        /// enum.
        /// </summary>
        public static readonly ScrollBarVisibilityProxy ALWAYS = From(Xamarin.Forms.ScrollBarVisibility.Always);
        public static readonly ScrollBarVisibilityProxy DEFAULT = From(Xamarin.Forms.ScrollBarVisibility.Default);
        public static readonly ScrollBarVisibilityProxy NEVER = From(Xamarin.Forms.ScrollBarVisibility.Never);
    }
}
namespace ExponentialIdle.Js
{
    public partial class ScrollBarVisibilityProxy
    {
        internal Xamarin.Forms.ScrollBarVisibility ScrollBarVisibility;

        /// <summary>
        /// The private constructor keeps creation inside this class.
        /// </summary>
        private ScrollBarVisibilityProxy() { }

        internal static ScrollBarVisibilityProxy From(Xamarin.Forms.ScrollBarVisibility scrollBarVisibility) => new ScrollBarVisibilityProxy { ScrollBarVisibility = scrollBarVisibility };
    }
}
