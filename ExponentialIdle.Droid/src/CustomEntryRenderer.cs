/*
 * Entry renderer that swaps in a custom cursor drawable and applies app-wide highlight and
 * background colors held in static properties. Setting either property fires a static delegate.
 * Each renderer subscribes to that delegate while it is attached to a window, so every visible
 * entry picks up the new color and redraws. The colors are also applied once when an element is
 * assigned, and the text size is set in dip from FontSize.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Xamarin.Forms;
using ExponentialIdle.View;
using ExponentialIdle.Droid;
using ActionMode = Android.Views.ActionMode;
using Android.Graphics;
using Android.Content.Res;
using Android.Util;
using Xamarin.Forms.Platform.Android;

namespace ExponentialIdle.Droid
{
    public class CustomEntryRenderer : EntryRenderer
    {
        private static Android.Graphics.Color _highlightColor = Android.Graphics.Color.White;

        private static Android.Graphics.Color _backgroundColor = Android.Graphics.Color.White;

        /// <summary>
        /// Static multicast delegate shared by all instances; each subscribed handler keeps its
        /// renderer reachable until OnDetachedFromWindow removes it.
        /// </summary>
        private static Action HighlightUpdated;

        private static Action BackgroundUpdated;

        public static Android.Graphics.Color HighlightColor
        {
            get => _highlightColor;

            set
            {
                // The value is stored before the delegate fires, so handlers read the new color
                // through HighlightColor.
                _highlightColor = value;
                HighlightUpdated?.Invoke();
            }
        }

        public static Android.Graphics.Color BackgroundColor
        {
            get => _backgroundColor;

            set
            {
                _backgroundColor = value;
                BackgroundUpdated?.Invoke();
            }
        }

        public CustomEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Paired with the removals in OnDetachedFromWindow, so that only renderers currently
            // in a window react to color changes.
            HighlightUpdated += UpdateHighlightAndInvalidate;
            BackgroundUpdated += UpdateBackgroundAndInvalidate;
        }

        protected override void OnDetachedFromWindow()
        {
            HighlightUpdated -= UpdateHighlightAndInvalidate;
            BackgroundUpdated -= UpdateBackgroundAndInvalidate;

            base.OnDetachedFromWindow();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control == null || e.NewElement == null)
            {
                return;
            }

            // JNI handle to the TextView class, needed to reach its private cursor field on older
            // platforms.
            var textViewClass = JNIEnv.FindClass(typeof(TextView));

            // Before API 29 there is no public cursor-drawable setter, so the resource id is
            // written straight into TextView's int field mCursorDrawableRes through JNI. API 29
            // and later use SetTextCursorDrawable.
            if ((int)Build.VERSION.SdkInt < 29)
            {
                var mCursorDrawableResFieldId = JNIEnv.GetFieldID(textViewClass, "mCursorDrawableRes", "I");
                JNIEnv.SetField(Control.Handle, mCursorDrawableResFieldId, Resource.Drawable.editor_cursor);
            }
            else
            {
                Control.SetTextCursorDrawable(Resource.Drawable.editor_cursor);
            }

            // Applies the current static colors to the new control, because the delegates only
            // fire on later changes.
            UpdateHighlight();
            UpdateBackgroundSub();
            Control.SetTextSize(ComplexUnitType.Dip, (float)e.NewElement.FontSize);

        }

        private void UpdateHighlightAndInvalidate()
        {
            UpdateHighlight();
            // Requests a redraw so the new highlight color shows without waiting for another
            // layout pass.
            Invalidate();
        }

        private void UpdateBackgroundAndInvalidate()
        {
            UpdateBackgroundSub();
            Invalidate();
        }

        private void UpdateHighlight()
        {
            // A color change can arrive while there is no native control; it is skipped here, and
            // OnElementChanged applies the color later.
            if (Control == null)
            {
                return;
            }

            Control.SetHighlightColor(HighlightColor);
        }

        private void UpdateBackgroundSub()
        {
            if (Control == null)
            {
                return;
            }

            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // Use BackgroundTintList for Android 5.0 (API level 21) and higher  
                Control.BackgroundTintList = ColorStateList.ValueOf(BackgroundColor);
            }
            else
            {
                // Propagate all change background color for Android under 5.0  
                Control.Background.SetColorFilter(BackgroundColor, PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
