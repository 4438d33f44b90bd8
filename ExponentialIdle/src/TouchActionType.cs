/*
 * Defines a touch event handler delegate and the kinds of touch action, including long-press
 * variants.
 */
using Xamarin.Forms;
using Essential = Xamarin.Essentials;

namespace ExponentialIdle
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        LongpressReleased,
        Longpress,
        Exited,
        Cancelled
    }
}
