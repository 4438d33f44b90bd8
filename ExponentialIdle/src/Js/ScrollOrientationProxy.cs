/*
 * Wraps a ScrollOrientation value in a class that only From can create. Equals, ==, != and
 * GetHashCode all compare the wrapped enum value, so fresh instances from From match the static
 * BOTH, HORIZONTAL, VERTICAL and NEITHER fields.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents the orientation of a 
    /// <see cref="Xamarin.Forms.ScrollView"/>.
    /// </summary>
    public class ScrollOrientationProxy
    {
        internal ScrollOrientation ScrollOrientation;

        private ScrollOrientationProxy() { }

        internal static ScrollOrientationProxy From(ScrollOrientation scrollOrientation)
        {
            return new ScrollOrientationProxy { ScrollOrientation = scrollOrientation };
        }

        public bool Equals(ScrollOrientationProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            // From builds a new object on each call, so reference equality alone would fail.
            // From(ScrollOrientation.Vertical) is a different object from VERTICAL, yet it
            // compares equal here.
            return ReferenceEquals(this, rhs) || ScrollOrientation == rhs.ScrollOrientation;
        }

        public static bool operator == (ScrollOrientationProxy lhs, ScrollOrientationProxy rhs)
        {
            // A null left operand equals only a null right operand. Otherwise Equals returns false
            // for a null right operand.
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (ScrollOrientationProxy lhs, ScrollOrientationProxy rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// The as cast gives null for any other type, including a raw ScrollOrientation value, so
        /// such comparisons are false.
        /// </summary>
        public override bool Equals(object rhs)
        {
            return Equals(rhs as ScrollOrientationProxy);
        }

        public override int GetHashCode()
        {
            return ScrollOrientation.GetHashCode();
        }

        public static readonly ScrollOrientationProxy BOTH = From(ScrollOrientation.Both);
        public static readonly ScrollOrientationProxy HORIZONTAL = From(ScrollOrientation.Horizontal);
        public static readonly ScrollOrientationProxy VERTICAL = From(ScrollOrientation.Vertical);
        public static readonly ScrollOrientationProxy NEITHER = From(ScrollOrientation.Neither);
    }
}
