/*
 * Wraps a Xamarin.Forms ClearButtonVisibility value in an object and compares two wrappers by the
 * enum value they carry. The private constructor leaves creation to From, which builds the NEVER
 * and WHILE_EDITING constants.
 */
namespace ExponentialIdle.Js
{
    public partial class ClearButtonVisibilityProxy
    {
        /// <summary>
        /// True for the same instance or for any two wrappers with the same enum value, even if
        /// built by separate From calls; a null rhs gives false.
        /// </summary>
        public bool Equals(ClearButtonVisibilityProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (ClearButtonVisibility == rhs.ClearButtonVisibility));
        public static bool operator ==(ClearButtonVisibilityProxy lhs, ClearButtonVisibilityProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(ClearButtonVisibilityProxy lhs, ClearButtonVisibilityProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as ClearButtonVisibilityProxy);
        /// <summary>
        /// Hashes the enum value Equals compares, so equal wrappers hash alike.
        /// </summary>
        public override int GetHashCode() => ClearButtonVisibility.GetHashCode();
    }
}

// Constants
namespace ExponentialIdle.Js
{
    public partial class ClearButtonVisibilityProxy
    {
        public static readonly ClearButtonVisibilityProxy NEVER = From(Xamarin.Forms.ClearButtonVisibility.Never);
        public static readonly ClearButtonVisibilityProxy WHILE_EDITING = From(Xamarin.Forms.ClearButtonVisibility.WhileEditing);
    }
}
namespace ExponentialIdle.Js
{
    public partial class ClearButtonVisibilityProxy
    {
        internal Xamarin.Forms.ClearButtonVisibility ClearButtonVisibility;

        /// <summary>
        /// Private, so other code gets instances only through the constants or the internal From.
        /// </summary>
        private ClearButtonVisibilityProxy() { }

        internal static ClearButtonVisibilityProxy From(Xamarin.Forms.ClearButtonVisibility clearButtonVisibility) => new ClearButtonVisibilityProxy { ClearButtonVisibility = clearButtonVisibility };
    }
}
