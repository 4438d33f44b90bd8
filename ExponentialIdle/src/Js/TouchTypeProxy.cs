using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Specifies a pointer touch event.
    /// </summary>
    public class TouchTypeProxy : IEquatable<TouchTypeProxy>
    {
        /// <summary>
        /// Equality and hashing use only this value, so any proxy from From matches the constant
        /// with the same type.
        /// </summary>
        internal TouchActionType Type;

        private TouchTypeProxy() { }

        internal static TouchTypeProxy From(TouchActionType type)
        {
            return new TouchTypeProxy { Type = type };
        }

        /// <summary>
        /// Gets a value indicating whether the current type of touch is released.
        /// </summary>
        /// <returns><c>true</c> if the current type of touch is released, <c>false</c> otherwise.</returns>
        public bool isReleased()
        {
            // Cancellation counts as a release, so a handler waiting for a touch to end also runs
            // when the touch is cancelled. LONGPRESS itself is not a release; only
            // LONGPRESS_RELEASED is.
            return this == SHORTPRESS_RELEASED || this == LONGPRESS_RELEASED || this == CANCELLED;
        }

        public bool Equals(TouchTypeProxy rhs)
        {
            if (ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Compares by value, so the == checks in isReleased work for proxies created by From
            // and not only for the shared fields.
            return ReferenceEquals(this, rhs) || Type == rhs.Type;
        }

        public static bool operator == (TouchTypeProxy lhs, TouchTypeProxy rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator != (TouchTypeProxy lhs, TouchTypeProxy rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object rhs)
        {
            return Equals(rhs as TouchTypeProxy);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        /// <summary>
        /// Cursor has entered the item.
        /// </summary>
        public static readonly TouchTypeProxy ENTERED = From(TouchActionType.Entered);

        /// <summary>
        /// Cursor has exited the item.
        /// </summary>
        public static readonly TouchTypeProxy EXITED = From(TouchActionType.Exited);

        /// <summary>
        /// Touch has moved on the element.
        /// </summary>
        public static readonly TouchTypeProxy MOVED = From(TouchActionType.Moved);

        /// <summary>
        /// Touch has been pressed down on the element, and has not been released yet.
        /// </summary>
        public static readonly TouchTypeProxy PRESSED = From(TouchActionType.Pressed);

        /// <summary>
        /// Touch has been released.
        /// </summary>
        public static readonly TouchTypeProxy SHORTPRESS_RELEASED = From(TouchActionType.Released);

        /// <summary>
        /// Touch has been pressed for a long while.
        /// </summary>
        public static readonly TouchTypeProxy LONGPRESS = From(TouchActionType.Longpress);

        /// <summary>
        /// Touch has been hold for a long while before the release.
        /// </summary>
        public static readonly TouchTypeProxy LONGPRESS_RELEASED = From(TouchActionType.LongpressReleased);

        /// <summary>
        /// Cursor has canceled the touch.
        /// </summary>
        public static readonly TouchTypeProxy CANCELLED = From(TouchActionType.Cancelled);
    }
}
