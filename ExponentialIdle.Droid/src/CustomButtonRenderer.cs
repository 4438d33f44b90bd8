/*
 * Button renderer that turns off automatic all-caps text. It sets the native text size in
 * density-independent pixels from the Forms FontSize, so the size does not follow the system font
 * scale.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ExponentialIdle.Droid;
using Android.Util;

namespace ExponentialIdle.Droid
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // A null new element means the renderer is losing its element, so the native control
            // is left as it is.
            if (e.NewElement == null)
            {
                return;
            }

            Control.SetAllCaps(false);
            Control.SetTextSize(ComplexUnitType.Dip, (float)e.NewElement.FontSize);
        }
    }
}
