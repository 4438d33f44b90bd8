/*
 * Wraps a StackOrientation value in a class whose instances come only from From. Equals, both
 * operators and GetHashCode all use the wrapped value, so any wrapper of Horizontal equals
 * HORIZONTAL.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents the orientation of a 
    /// <see cref="Xamarin.Forms.StackLayout"/>.
    /// </summary>
    public class StackOrientationProxy
    {
        internal StackOrientation StackOrientation;

        private StackOrientationProxy() { }

        internal static StackOrientationProxy From(StackOrientation stackOrientation)
        {
            return new StackOrientationProxy { StackOrientation = stackOrientation };
        }

        public bool Equals(StackOrientationProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            return ReferenceEquals(this, rhs) || StackOrientation == rhs.StackOrientation;
        }

        public static bool operator == (StackOrientationProxy lhs, StackOrientationProxy rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (StackOrientationProxy lhs, StackOrientationProxy rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object rhs)
        {
            // The as cast yields null for any other type, including a raw StackOrientation, so
            // comparing a proxy with an unwrapped enum value gives false.
            return Equals(rhs as StackOrientationProxy);
        }

        public override int GetHashCode()
        {
            // The hash comes from the enum alone, so objects that Equals treats as equal hash
            // alike.
            return StackOrientation.GetHashCode();
        }

        public static readonly StackOrientationProxy HORIZONTAL = From(StackOrientation.Horizontal);
        public static readonly StackOrientationProxy VERTICAL = From(StackOrientation.Vertical);
    }
}
