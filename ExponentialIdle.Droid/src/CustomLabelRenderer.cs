/*
 * Label renderer that sets the native text size in dip from the Forms FontSize once an element is
 * assigned, so label text does not scale with the system font setting.
 */
using Android.Content;
using ExponentialIdle.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;

namespace ExponentialIdle.Droid
{
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            Control.SetTextSize(ComplexUnitType.Dip, (float)e.NewElement.FontSize);
        }
    }
}
