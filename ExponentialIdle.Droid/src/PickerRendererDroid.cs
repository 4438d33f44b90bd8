/*
 * Picker renderer that restyles the native control: white hint text, a single line, normal
 * typeface and centred text. It also replaces the default background with a plain GradientDrawable
 * that has a zero-width transparent stroke.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWidget = Android.Widget;

namespace ExponentialIdle.Droid
{
    public class PickerRendererDroid : PickerRenderer
    {
        public PickerRendererDroid(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // With no native control there is nothing to style, so the picker keeps its default
            // look.
            if (Control != null)
            {
                Control.SetHintTextColor(Android.Graphics.Color.White);
                Control.SetSingleLine(true);
                Control.SetTypeface(null, TypefaceStyle.Normal);
                Control.Gravity = GravityFlags.Center | GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;

                var gd = new GradientDrawable();
                gd.SetStroke(0, Android.Graphics.Color.Transparent);
                Control.SetBackground(gd);
            }
        }
    }
}
