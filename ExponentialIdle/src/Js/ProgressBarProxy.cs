using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Displays a horizontal bar representing the progress of an operation.
  /// </summary>
  public class ProgressBarProxy : ViewProxy
  {
    // Fields.
    private UIProperty<ColorProxy> _progressColor;
    private UIProperty<Double> _progress;
    /// <summary>
    /// One animation handle is allocated in the constructor and reused by every progressTo call.
    /// </summary>
    private Animation _progressAnimation;

    private Xamarin.Forms.ProgressBar _progressBar = new Xamarin.Forms.ProgressBar();

    /// <summary>
    /// The color of the progress indicator.
    /// </summary>
    public Object progressColor
    {
      get { return _progressColor.Get(); }
      set { _progressColor.Set(value); }
    }

    /// <summary>
    /// The progress value. Must be between 0 and 1.
    /// </summary>
    public Object progress
    {
      get { return _progress.Get(); }
      set { _progress.Set(value); }
    }

    // Constructors.

    internal ProgressBarProxy()
    {
      View = _progressBar;
      _progressAnimation = new Animation(AllocateTemporaryUIActionId(), "progressTo");

      SetDefaultValue(nameof(progressColor), ColorProxy.TEXT);
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _progressColor = new UIProperty<ColorProxy>(
        proxy: this, parameters, name: nameof(progressColor),
        getter: () => ColorProxy.From(_progressBar.ProgressColor),
        setter: v => v.SetBinding(_progressBar, Xamarin.Forms.ProgressBar.ProgressColorProperty));

      _progress = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: nameof(progress),
        getter: () => _progressBar.Progress,
        setter: v => _progressBar.Progress = v,
        assertion: v => AssertionHelper.AssertRange(v, 0, 1));

      base.InitializeImpl(parameters);
    }

    /// <summary>
    /// Causes and animation of <see cref="progress"/> on the <see cref="ProgressBarProxy"/> over the specified length.
    /// </summary>
    /// <param name="value">The target progress value.</param>
    /// <param name="length">The length of the animation in milliseconds.</param>
    /// <exception cref="AssertException:Value outside range"/>
    public void progressTo(Double value, UInt32 length) { progressTo(value, length, EasingProxy.LINEAR); }

    /// <summary>
    /// Causes and animation of <see cref="progress"/> on the <see cref="ProgressBarProxy"/> over the specified length.
    /// </summary>
    /// <param name="value">The target progress value.</param>
    /// <param name="length">The length of the animation in milliseconds.</param>
    /// <param name="easing">Easing function of the animation.</param>
    /// <exception cref="AssertException:Value outside range"/>
    public void progressTo(Double value, UInt32 length, EasingProxy easing)
    {
      // Each tick writes the bar directly and then refreshes the cached script value, so reading
      // progress mid-animation returns the animated value. The animation starts from the bar's
      // on-screen progress, not from a pending script value.
      AnimateTo(
        animation: _progressAnimation,
        setterOnTick: v => { _progressBar.Progress = v; _progress.FetchValue(); },
        initialValue: _progressBar.Progress,
        targetValue: value,
        length: length,
        easing: easing);
    }
  }
}
