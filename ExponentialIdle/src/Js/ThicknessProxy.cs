using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Describes the distance between four rectangle edges, similar to a margin.
    /// </summary>
    public class ThicknessProxy
    {
        /// <summary>
        /// Holds lengths already multiplied by the UI scale, and the getters divide it back out.
        /// For example, at scale 2 a uniform 5 is stored as 10 and left returns 5.
        /// </summary>
        private Thickness _thickness;

        /// <summary>
        /// Private so that every script-built thickness goes through a constructor that scales and
        /// checks its sides.
        /// </summary>
        private ThicknessProxy() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> structure using the uniform length on all four sides.
        /// </summary>
        /// <param name="uniform">The distance to use for any side.</param>
        public ThicknessProxy(double uniform)
        {
            // UI scale factor application
            uniform *= AppServices.Instance.UI.Scale;

            // Assertions
            AssertionHelper.AssertGE(uniform, 0);

            // Store the uniform thickness
            _thickness = new Thickness(uniform);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> structure using the specified horizontal and vertical lengths.
        /// </summary>
        /// <param name="horizontal">The distance for the left and right side.</param>
        /// <param name="vertical">The distance for the upper and lower side.</param>
        public ThicknessProxy(double horizontal, double vertical)
        {
            // UI scale factor application
            horizontal *= AppServices.Instance.UI.Scale;
            vertical *= AppServices.Instance.UI.Scale;

            // Assertions
            AssertionHelper.AssertGE(horizontal, 0);
            // Each length must be at least 0 after scaling.
            AssertionHelper.AssertGE(vertical, 0);

            // Store the horizontal and vertical thickness
            _thickness = new Thickness(horizontal, vertical);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> structure using the specified left, top, right, and bottom lengths.
        /// </summary>
        /// <param name="left">The distance to apply to the left side.</param>
        /// <param name="top">The distance to apply to the top side.</param>
        /// <param name="right">The distance to apply to the right side.</param>
        /// <param name="bottom">The distance to apply to the lower side.</param>
        public ThicknessProxy(double left, double top, double right, double bottom)
        {
            // UI scale factor application
            left *= AppServices.Instance.UI.Scale;
            top *= AppServices.Instance.UI.Scale;
            right *= AppServices.Instance.UI.Scale;
            bottom *= AppServices.Instance.UI.Scale;

            // Assertions
            AssertionHelper.AssertGE(left, 0);
            // Every side is checked after all four are scaled, and before the thickness is stored.
            AssertionHelper.AssertGE(top, 0);
            AssertionHelper.AssertGE(right, 0);
            AssertionHelper.AssertGE(bottom, 0);

            // Store the left, top, right and bottom thickness
            _thickness = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// The distance to be applied to the left side.
        /// </summary>
        public double left
        {
            // The scale is read at access time, so if it changes after construction, the value
            // read back differs from the one passed in.
            get { return _thickness.Left / AppServices.Instance.UI.Scale; }
            // The thickness is read-only for scripts, and assigning a side reports an error.
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The distance to be applied to the top side.
        /// </summary>
        public double top
        {
            get { return _thickness.Top / AppServices.Instance.UI.Scale; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The distance to be applied to the right side.
        /// </summary>
        public double right
        {
            get { return _thickness.Right / AppServices.Instance.UI.Scale; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The distance to be applied to the lower side.
        /// </summary>
        public double bottom
        {
            get { return _thickness.Bottom / AppServices.Instance.UI.Scale; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The given thickness already holds scaled lengths, so it is stored as is.
        /// </summary>
        internal static ThicknessProxy From(Thickness t)
        {
            return new ThicknessProxy { _thickness = t };
        }

        /// <summary>
        /// Returns the stored, scaled lengths, ready to assign to a Xamarin.Forms view.
        /// </summary>
        internal Thickness ToThickness()
        {
            return _thickness;
        }

        public bool Equals(ThicknessProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Compares the unscaled getter values, so proxies built with equal inputs under the
            // same scale are equal.
            return ReferenceEquals(this, rhs) || (left == rhs.left && top == rhs.top && right == rhs.right && bottom == rhs.bottom);
        }

        public static bool operator == (ThicknessProxy lhs, ThicknessProxy rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (ThicknessProxy lhs, ThicknessProxy rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object rhs)
        {
            return Equals(rhs as ThicknessProxy);
        }

        public override int GetHashCode()
        {
            // Hashes the same four values that Equals compares, so equal proxies hash alike.
            return (left, top, right, bottom).GetHashCode();
        }
    }
}
