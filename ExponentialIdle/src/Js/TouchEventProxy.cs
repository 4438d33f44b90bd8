using System;
using Jint;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents an object containing information about a touch event.
    /// </summary>
    public class TouchEventProxy
    {
        /// <summary>
        /// The platform event args are kept, and the coordinate properties read its Location or
        /// AbsoluteLocation on every access.
        /// </summary>
        private TouchActionEventArgs _event;
        /// <summary>
        /// Built once in the constructor, so every read of type returns the same proxy instance.
        /// </summary>
        private TouchTypeProxy _type;

        /// <summary>
        /// The type of touch event.
        /// </summary>
        public TouchTypeProxy type
        {
            get { return _type; }
            // Every property of the event is read-only for scripts, and assigning one reports an
            // error.
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The X-value of the coordinate that the touch action occurred on, relative to the <c>View</c>.
        /// </summary>
        public double x
        {
            get { return _event.Location.X; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The Y-value of the coordinate that the touch action occurred on, relative to the <c>View</c>.
        /// </summary>
        public double y
        {
            get { return _event.Location.Y; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The X-value of the coordinate that the touch action occurred on, relative to the root view.
        /// </summary>
        public double absoluteX
        {
            get { return _event.AbsoluteLocation.X; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// The Y-value of the coordinate that the touch action occurred on, relative to the root view.
        /// </summary>
        public double absoluteY
        {
            get { return _event.AbsoluteLocation.Y; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        /// <summary>
        /// Instances exist only for a delivered touch event. Scripts cannot construct one.
        /// </summary>
        private TouchEventProxy() { }

        internal TouchEventProxy(TouchActionEventArgs e)
        {
            _event = e;
            // The raw action type is wrapped so that scripts can compare it against the
            // TouchTypeProxy constants.
            _type = TouchTypeProxy.From(e.Type);
        }
    }
}
