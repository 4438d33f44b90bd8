// Support for equality
namespace ExponentialIdle.Js
{
    public partial class ReturnTypeProxy
    {
        /// <summary>
        /// Equal when both carry the same ReturnType value, even if created by separate From calls.
        /// The object casts keep the null and identity checks off the overloaded operators.
        /// </summary>
        public bool Equals(ReturnTypeProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (ReturnType == rhs.ReturnType));
        /// <summary>
        /// Null equals only null; a non-null left side hands off to Equals.
        /// </summary>
        public static bool operator ==(ReturnTypeProxy lhs, ReturnTypeProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(ReturnTypeProxy lhs, ReturnTypeProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as ReturnTypeProxy);
        public override int GetHashCode() => ReturnType.GetHashCode();
    }
}

// Constants
namespace ExponentialIdle.Js
{
    public partial class ReturnTypeProxy
    {
        /// <summary>
        /// Six constants, each built once at class initialisation from the matching enum member.
        /// </summary>
        public static readonly ReturnTypeProxy DEFAULT = From(Xamarin.Forms.ReturnType.Default);
        public static readonly ReturnTypeProxy DONE = From(Xamarin.Forms.ReturnType.Done);
        public static readonly ReturnTypeProxy GO = From(Xamarin.Forms.ReturnType.Go);
        public static readonly ReturnTypeProxy NEXT = From(Xamarin.Forms.ReturnType.Next);
        public static readonly ReturnTypeProxy SEARCH = From(Xamarin.Forms.ReturnType.Search);
        public static readonly ReturnTypeProxy SEND = From(Xamarin.Forms.ReturnType.Send);
    }
}
namespace ExponentialIdle.Js
{
    public partial class ReturnTypeProxy
    {
        internal Xamarin.Forms.ReturnType ReturnType;

        /// <summary>
        /// Private, so instances come only through the constants or From.
        /// </summary>
        private ReturnTypeProxy() { }

        internal static ReturnTypeProxy From(Xamarin.Forms.ReturnType returnType) => new ReturnTypeProxy { ReturnType = returnType };
    }
}
