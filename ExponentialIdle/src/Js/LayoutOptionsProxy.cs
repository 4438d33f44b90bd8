/*
 * Wraps a Xamarin.Forms LayoutOptions value and offers the eight standard combinations of
 * alignment and expansion as constants. Two wrappers are equal when their Alignment and Expands
 * match, whichever From call built them.
 */
namespace ExponentialIdle.Js
{
    public partial class LayoutOptionsProxy
    {
        /// <summary>
        /// Compares the two parts of the struct directly. CENTER and CENTER_AND_EXPAND share the
        /// Center alignment but differ in Expands, so they are unequal.
        /// </summary>
        public bool Equals(LayoutOptionsProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (LayoutOptions.Alignment == rhs.LayoutOptions.Alignment && LayoutOptions.Expands == rhs.LayoutOptions.Expands));
        public static bool operator ==(LayoutOptionsProxy lhs, LayoutOptionsProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(LayoutOptionsProxy lhs, LayoutOptionsProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as LayoutOptionsProxy);
        /// <summary>
        /// Hashes the wrapped struct as a whole.
        /// </summary>
        public override int GetHashCode() => LayoutOptions.GetHashCode();
    }
}

namespace ExponentialIdle.Js
{
    public partial class LayoutOptionsProxy
    {
        public static readonly LayoutOptionsProxy START = From(Xamarin.Forms.LayoutOptions.Start);
        public static readonly LayoutOptionsProxy CENTER = From(Xamarin.Forms.LayoutOptions.Center);
        public static readonly LayoutOptionsProxy END = From(Xamarin.Forms.LayoutOptions.End);
        public static readonly LayoutOptionsProxy FILL = From(Xamarin.Forms.LayoutOptions.Fill);
        public static readonly LayoutOptionsProxy START_AND_EXPAND = From(Xamarin.Forms.LayoutOptions.StartAndExpand);
        public static readonly LayoutOptionsProxy CENTER_AND_EXPAND = From(Xamarin.Forms.LayoutOptions.CenterAndExpand);
        public static readonly LayoutOptionsProxy END_AND_EXPAND = From(Xamarin.Forms.LayoutOptions.EndAndExpand);
        public static readonly LayoutOptionsProxy FILL_AND_EXPAND = From(Xamarin.Forms.LayoutOptions.FillAndExpand);
    }
}
namespace ExponentialIdle.Js
{
    public partial class LayoutOptionsProxy
    {
        /// <summary>
        /// Set only through From; the private setter keeps each wrapper fixed.
        /// </summary>
        internal Xamarin.Forms.LayoutOptions LayoutOptions { get; private set; }

        private LayoutOptionsProxy() { }

        internal static LayoutOptionsProxy From(Xamarin.Forms.LayoutOptions layoutOptions) => new LayoutOptionsProxy { LayoutOptions = layoutOptions };
    }
}
