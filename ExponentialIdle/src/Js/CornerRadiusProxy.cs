// Support for equality
namespace ExponentialIdle.Js
{
    public partial class CornerRadiusProxy
    {
        /// <summary>
        /// Compares the stored CornerRadius values, which are already scaled. Two proxies built
        /// with the same arguments under the same UI scale are equal.
        /// </summary>
        public bool Equals(CornerRadiusProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (_cornerRadius == rhs._cornerRadius));
        public static bool operator ==(CornerRadiusProxy lhs, CornerRadiusProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(CornerRadiusProxy lhs, CornerRadiusProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as CornerRadiusProxy);
        public override int GetHashCode() => _cornerRadius.GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class CornerRadiusProxy
    {
        /// <summary>
        /// Stores the radius as given, without the scale multiplication the public constructors
        /// apply; ToCornerRadius returns that stored value.
        /// </summary>
        internal static CornerRadiusProxy From(Xamarin.Forms.CornerRadius cornerRadius) => new CornerRadiusProxy { _cornerRadius = cornerRadius };

        internal Xamarin.Forms.CornerRadius ToCornerRadius() => _cornerRadius;
    }
}

// Instance Properties
namespace ExponentialIdle.Js
{
    public partial class CornerRadiusProxy
    {
        /// <summary>
        /// Getters divide by the current UI scale, undoing the constructor's multiplication: with
        /// scale 2, new CornerRadiusProxy(5) stores 10 and topLeft reads 5. If the scale changes
        /// after construction, the getters return a different number than was passed in. Setters
        /// throw, so the corners cannot be changed through these properties.
        /// </summary>
        public double topLeft
        {
            get => _cornerRadius.TopLeft / AppServices.Instance.UI.Scale;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }

        public double topRight
        {
            get => _cornerRadius.TopRight / AppServices.Instance.UI.Scale;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }

        public double bottomLeft
        {
            get => _cornerRadius.BottomLeft / AppServices.Instance.UI.Scale;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }

        public double bottomRight
        {
            get => _cornerRadius.BottomRight / AppServices.Instance.UI.Scale;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
    }
}
namespace ExponentialIdle.Js
{
    public partial class CornerRadiusProxy
    {
        /// <summary>
        /// Holds radii in scaled units.
        /// </summary>
        private Xamarin.Forms.CornerRadius _cornerRadius;
        private CornerRadiusProxy() { }

        public CornerRadiusProxy(double uniform)
        {
            // Scaling comes first, so the non-negative check runs on the scaled value.
            uniform *= AppServices.Instance.UI.Scale;
            AssertionHelper.AssertGE(uniform, 0);
            _cornerRadius = new Xamarin.Forms.CornerRadius(uniform);
        }

        /// <summary>
        /// Applies the same scaling and check as the uniform form to each corner before building
        /// the CornerRadius.
        /// </summary>
        public CornerRadiusProxy(double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            topLeft *= AppServices.Instance.UI.Scale;
            topRight *= AppServices.Instance.UI.Scale;
            bottomLeft *= AppServices.Instance.UI.Scale;
            bottomRight *= AppServices.Instance.UI.Scale;
            AssertionHelper.AssertGE(topLeft, 0);
            AssertionHelper.AssertGE(topRight, 0);
            AssertionHelper.AssertGE(bottomLeft, 0);
            AssertionHelper.AssertGE(bottomRight, 0);
            _cornerRadius = new Xamarin.Forms.CornerRadius(topLeft, topRight, bottomLeft, bottomRight);
        }
    }
}
