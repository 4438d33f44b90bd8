// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: a view drawn by its PaintSurface handlers. When
// it is invalidated or resized, the next turn of the main thread paints it on a real SKSurface of
// its size (in pixels unless IgnorePixelScaling), as a phone's next frame would.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false,
                propertyChanged: (b, o, n) => ((SKCanvasView)b).InvalidateSurface());

        bool _isPaintPending;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool IgnorePixelScaling
        {
            get => (bool)GetValue(IgnorePixelScalingProperty);
            set => SetValue(IgnorePixelScalingProperty, value);
        }

        public void InvalidateSurface()
        {
            if (_isPaintPending)
                return;
            _isPaintPending = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        void Paint()
        {
            _isPaintPending = false;
            double scale = IgnorePixelScaling ? 1 : Device.Info.ScalingFactor;
            var info = new SKImageInfo((int)(Width * scale), (int)(Height * scale));
            // A view with no size yet is not drawn, as on a phone.
            if (info.Width <= 0 || info.Height <= 0)
                return;

            using (SKSurface surface = SKSurface.Create(info))
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
