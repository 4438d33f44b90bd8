using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Displays an area drawn with SkiaSharp API.
  /// </summary>
  public class SKCanvasViewProxy : ViewProxy
  {
    // Fields.
    private UIProperty<Boolean> _ignorePixelScaling;
    private UIProperty<Action> _onPaint;

    private SKCanvasView _canvasView = new SKCanvasView();

    /// <summary>
    /// Whether to scale the size of the canvas based on the pixel density of the display or not.
    /// </summary>
    public Object ignorePixelScaling
    {
      get { return _ignorePixelScaling.Get(); }
      set { _ignorePixelScaling.Set(value); }
    }

    /// <summary>
    /// The action called every time the <see cref="SKCanvasViewProxy"/> should be drawn.
    /// </summary>
    public Object onPaint
    {
      get { return _onPaint.Get(); }
      set { _onPaint.Set(value); }
    }

    // Constructors.

    internal SKCanvasViewProxy()
    {
      View = _canvasView;

      // Every paint of the surface invokes onPaint. If no callback is set, nothing is drawn by
      // script.
      _canvasView.PaintSurface += (s, e) => RegisterForTemporaryModel(() => _onPaint.Get()?.Invoke());
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _ignorePixelScaling = new UIProperty<Boolean>(
        proxy: this, parameters: parameters, name: nameof(ignorePixelScaling),
        getter: () => _canvasView.IgnorePixelScaling,
        setter: v => _canvasView.IgnorePixelScaling = v);

      _onPaint = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onPaint");

      base.InitializeImpl(parameters);
    }

    /// <summary>
    /// Redraws the <see cref="SKCanvasViewProxy"/>.
    /// </summary>
    public void invalidate()
    {
      // This only requests a repaint. The actual drawing happens in onPaint when the surface is
      // next painted.
      _canvasView.InvalidateSurface();
    }
  }
}
