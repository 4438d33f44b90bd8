// Constants
namespace ExponentialIdle.Js
{
    public partial class EasingProxy
    {
        /// <summary>
        /// Each constant wraps one Easing instance from Xamarin.Forms and is built once when the
        /// class is initialised.
        /// </summary>
        public static readonly EasingProxy BOUNCE_IN = new EasingProxy { Easing = Xamarin.Forms.Easing.BounceIn };
        public static readonly EasingProxy BOUNCE_OUT = new EasingProxy { Easing = Xamarin.Forms.Easing.BounceOut };
        public static readonly EasingProxy CUBIC_IN = new EasingProxy { Easing = Xamarin.Forms.Easing.CubicIn };
        public static readonly EasingProxy CUBIC_INOUT = new EasingProxy { Easing = Xamarin.Forms.Easing.CubicInOut };
        public static readonly EasingProxy CUBIC_OUT = new EasingProxy { Easing = Xamarin.Forms.Easing.CubicOut };
        public static readonly EasingProxy LINEAR = new EasingProxy { Easing = Xamarin.Forms.Easing.Linear };
        public static readonly EasingProxy SIN_IN = new EasingProxy { Easing = Xamarin.Forms.Easing.SinIn };
        public static readonly EasingProxy SIN_INOUT = new EasingProxy { Easing = Xamarin.Forms.Easing.SinInOut };
        public static readonly EasingProxy SIN_OUT = new EasingProxy { Easing = Xamarin.Forms.Easing.SinOut };
        public static readonly EasingProxy SPRING_IN = new EasingProxy { Easing = Xamarin.Forms.Easing.SpringIn };
        public static readonly EasingProxy SPRING_OUT = new EasingProxy { Easing = Xamarin.Forms.Easing.SpringOut };
    }
}

// Support for equality
namespace ExponentialIdle.Js
{
    public partial class EasingProxy
    {
        /// <summary>
        /// Unlike the enum wrappers, equality here is identity of the wrapped Easing object. Two
        /// proxies match only when they hold the very same instance, not merely easings with the
        /// same curve.
        /// </summary>
        public bool Equals(EasingProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || ((object)Easing == (object)rhs.Easing));
        public static bool operator ==(EasingProxy lhs, EasingProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(EasingProxy lhs, EasingProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as EasingProxy);
        /// <summary>
        /// Hashes the Easing object that Equals compares.
        /// </summary>
        public override int GetHashCode() => Easing.GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class EasingProxy
    {
        internal Xamarin.Forms.Easing Easing;

        private EasingProxy() { }

        /// <summary>
        /// Wraps any Easing as given. From(Xamarin.Forms.Easing.Linear) equals LINEAR only if that
        /// static property returns the same object both times.
        /// </summary>
        internal static EasingProxy From(Xamarin.Forms.Easing easing) => new EasingProxy { Easing = easing };
    }
}
