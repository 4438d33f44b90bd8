// Support for equality
namespace ExponentialIdle.Js
{
    public partial class AspectProxy
    {
        /// <summary>
        /// Equality is by the value of the wrapped Aspect. The object casts make the null and
        /// same-instance checks compare references rather than re-enter the overloaded operator,
        /// and a null rhs gives false.
        /// </summary>
        public bool Equals(AspectProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (Aspect == rhs.Aspect));
        /// <summary>
        /// A null left side equals only a null right side, so null == null is true; otherwise
        /// Equals decides.
        /// </summary>
        public static bool operator ==(AspectProxy lhs, AspectProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(AspectProxy lhs, AspectProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as AspectProxy);
        /// <summary>
        /// Hashes the same Aspect that Equals compares, so equal proxies hash alike.
        /// </summary>
        public override int GetHashCode() => Aspect.GetHashCode();
    }
}

// Constants
namespace ExponentialIdle.Js
{
    public partial class AspectProxy
    {
        public static readonly AspectProxy ASPECT_FILL = new AspectProxy { Aspect = Xamarin.Forms.Aspect.AspectFill };
        public static readonly AspectProxy ASPECT_FIT = new AspectProxy { Aspect = Xamarin.Forms.Aspect.AspectFit };
        public static readonly AspectProxy FILL = new AspectProxy { Aspect = Xamarin.Forms.Aspect.Fill };
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class AspectProxy
    {
        internal Xamarin.Forms.Aspect Aspect;
        /// <summary>
        /// Private, so instances come only from the constants or the internal From.
        /// </summary>
        private AspectProxy() { }

        internal static AspectProxy From(Xamarin.Forms.Aspect aspect) => new AspectProxy { Aspect = aspect };
    }
}
