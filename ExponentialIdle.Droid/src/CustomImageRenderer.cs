/*
 * Image renderer that tints images with an app-wide color held in a static property. It uses a
 * SrcIn color filter, which keeps each image's alpha shape but paints it in the tint color.
 * Attached renderers subscribe to a static delegate, so changing TintColor retints all of them. A
 * TintedImage can opt out through UseTint, and then its filter is cleared.
 */
using System;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ExponentialIdle.Droid;
using ExponentialIdle.View;
using Android.Graphics;
using Android.Views;

namespace ExponentialIdle.Droid
{
    public class CustomImageRenderer : ImageRenderer
    {
        private static Android.Graphics.Color _tintColor = Android.Graphics.Color.White;

        private static Action TintUpdated;

        public static Android.Graphics.Color TintColor 
        {
            get => _tintColor;

            set
            {
                _tintColor = value;
				TintUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Reset in OnElementChanged for each new element, so a reused renderer does not keep the
        /// previous element's setting.
        /// </summary>
        bool _useTint = true;

        public CustomImageRenderer(Context context) : base(context)
        {

        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            TintUpdated += UpdateTintAndInvalidate;

            // Applies the current tint at once, because TintUpdated only fires on later changes.
            UpdateTintAndInvalidate();
        }

        protected override void OnDetachedFromWindow()
        {
            TintUpdated -= UpdateTintAndInvalidate;

            base.OnDetachedFromWindow();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            if (e.NewElement is TintedImage tintedImage)
            {
                _useTint = tintedImage.UseTint;
            }
            else
            {
                // Plain Image elements, which are not TintedImage, are always tinted.
                _useTint = true;
            }
            
            UpdateTint();
        }

        private void UpdateTintAndInvalidate()
        {
            UpdateTint();
            Invalidate();
        }

        private void UpdateTint()
        {
            if (Control == null)
            {
                return;
            }

            // Any exception while setting or clearing the filter is caught and discarded, and the
            // image keeps its previous filter.
            try
            {
                var imageView = Control;

                if (imageView == null)
                {
                    return;
                }

                if (_useTint)
                {
                    // SrcIn keeps the tint only where the image is opaque. For example, a
                    // white-on-transparent icon shows in TintColor and its transparent areas stay
                    // clear.
                    var porterDuffColorFilter = new PorterDuffColorFilter(TintColor, PorterDuff.Mode.SrcIn);
                    imageView.SetColorFilter(porterDuffColorFilter);
                }
                else
                {
                    imageView.ClearColorFilter();
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
