using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Allows a user to select a double value using a draggable handle on the horizontal slider.
  /// </summary>
  public class SliderProxy : ViewProxy
  {
    private UIProperty<Double> _minimum;
    private UIProperty<Double> _maximum;
    private UIProperty<Double> _value;
    private UIProperty<ColorProxy> _minimumTrackColor;
    private UIProperty<ColorProxy> _maximumTrackColor;
    private UIProperty<ColorProxy> _thumbColor;
    private UIProperty<ImageSourceInstanceProxy> _thumbImageSource;
    private UIProperty<Action> _onValueChanged;
    private UIProperty<Action> _onDragStarted;
    private UIProperty<Action> _onDragCompleted;

    private Xamarin.Forms.Slider _slider = new Xamarin.Forms.Slider();

    /// <summary>
    /// The minimum value the <see cref="SliderProxy"/> can have.
    /// </summary>
    public Object minimum
    {
      get { return _minimum.Get(); }
      set { _minimum.Set(value); }
    }

    /// <summary>
    /// The maximum value the <see cref="SliderProxy"/> can have.
    /// </summary>
    public Object maximum
    {
      get { return _maximum.Get(); }
      set { _maximum.Set(value); }
    }

    /// <summary>
    /// The current value of the <see cref="SliderProxy"/>.
    /// </summary>
    public Object value
    {
      get { return _value.Get(); }
      set { _value.Set(value); }
    }

    /// <summary>
    /// The color used on the track that is greater than the <see cref="value"/>.
    /// </summary>
    public Object minimumTrackColor
    {
      get { return _minimumTrackColor.Get(); }
      set { _minimumTrackColor.Set(value); }
    }

    /// <summary>
    /// The color used on the track that is less than the <see cref="value"/>.
    /// </summary>
    public Object maximumTrackColor
    {
      get { return _maximumTrackColor.Get(); }
      set { _maximumTrackColor.Set(value); }
    }

    /// <summary>
    /// The color used on the <see cref="SliderProxy"/>'s thumb.
    /// </summary>
    public Object thumbColor
    {
      get { return _thumbColor.Get(); }
      set { _thumbColor.Set(value); }
    }

    /// <summary>
    /// The image used on the <see cref="SliderProxy"/>'s thumb.
    /// </summary>
    public Object thumbImageSource
    {
      get { return _thumbImageSource.Get(); }
      set { _thumbImageSource.Set(value); }
    }

    /// <summary>
    /// The action called when the user changes the <see cref="SliderProxy"/> position.
    /// </summary>
    public Object onValueChanged
    {
      get { return _onValueChanged.Get(); }
      set { _onValueChanged.Set(value); }
    }

    /// <summary>
    /// The action called when user starts dragging the <see cref="SliderProxy"/>'s thumb.
    /// </summary>
    public Object onDragStarted
    {
      get { return _onDragStarted.Get(); }
      set { _onDragStarted.Set(value); }
    }

    /// <summary>
    /// The action called when user stops dragging the <see cref="SliderProxy"/>'s thumb.
    /// </summary>
    public Object onDragCompleted
    {
      get { return _onDragCompleted.Get(); }
      set { _onDragCompleted.Set(value); }
    }

    // Constructors.

    internal SliderProxy()
    {
      View = _slider;

      SetDefaultValue(nameof(minimumTrackColor), ColorProxy.MINIGAME_TILE_LIGHT);
      SetDefaultValue(nameof(maximumTrackColor), ColorProxy.MINIGAME_TILE_BORDER);
      SetDefaultValue(nameof(thumbColor), ColorProxy.TEXT);
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      // Minimum and maximum are read from the parameters before the properties are built, so the
      // slider's range can be set first.
      var minimum = (Double?)null;
      var maximum = (Double?)null;

      if (parameters.TryGetValue(nameof(this.minimum), out var minimumObject))
      {
        // Unboxing needs an exact Double. Any other type, including a boxed integer, is treated as
        // if the value were not given.
        try { minimum = (Double)minimumObject; } catch (Exception) { /* Nothing. */ }
      }

      if (parameters.TryGetValue(nameof(this.maximum), out var maximumObject))
      {
        try { maximum = (Double)maximumObject; } catch (Exception) { /* Nothing. */ }
      }

      // Missing bounds default to a span of 1. With neither bound given, the range is 0 to 1. With
      // only maximum 10, minimum becomes 9. With only minimum 3, maximum becomes 4.
      if (!minimum.HasValue && !maximum.HasValue)
      {
        minimum = 0.0;
        maximum = 1.0;
      }
      else if (!minimum.HasValue)
      {
        minimum = maximum - 1;
      }
      else if (!maximum.HasValue)
      {
        maximum = minimum + 1;
      }

      // Xamarin.Forms rejects a minimum above the current maximum and a maximum below the current
      // minimum. Widening to the extremes first lets both assignments succeed in either direction.
      // For example, moving from 0..1 to 5..6 would otherwise fail when minimum 5 exceeds maximum
      // 1.
      _slider.Minimum = Double.MinValue;
      _slider.Maximum = Double.MaxValue;
      _slider.Minimum = minimum.Value;
      _slider.Maximum = maximum.Value;

      _minimum = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: nameof(minimum),
        getter: () => _slider.Minimum,
        setter: v => _slider.Minimum = v);

      _maximum = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: nameof(maximum),
        getter: () => _slider.Maximum,
        setter: v => _slider.Maximum = v);

      _value = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: nameof(value),
        getter: () => _slider.Value,
        setter: v => _slider.Value = v);

      _minimumTrackColor = new UIProperty<ColorProxy>(
        proxy: this, parameters: parameters, name: nameof(minimumTrackColor),
        getter: () => ColorProxy.From(_slider.MinimumTrackColor),
        setter: v => v.SetBinding(_slider, Xamarin.Forms.Slider.MinimumTrackColorProperty));

      _maximumTrackColor = new UIProperty<ColorProxy>(
        proxy: this, parameters: parameters, name: nameof(maximumTrackColor),
        getter: () => ColorProxy.From(_slider.MaximumTrackColor),
        setter: v => v.SetBinding(_slider, Xamarin.Forms.Slider.MaximumTrackColorProperty));

      _thumbColor = new UIProperty<ColorProxy>(
        proxy: this, parameters: parameters, name: nameof(thumbColor),
        getter: () => ColorProxy.From(_slider.ThumbColor),
        setter: v => v.SetBinding(_slider, Xamarin.Forms.Slider.ThumbColorProperty));

      _thumbImageSource = new UIProperty<ImageSourceInstanceProxy>(
        proxy: this, parameters: parameters, name: nameof(thumbImageSource),
        getter: () => ImageSourceProxy.From(_slider.ThumbImageSource, true),
        setter: v => _slider.ThumbImageSource = v.ImageSource);

      _onValueChanged = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onValueChanged");
      _onDragStarted = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onDragStarted");
      _onDragCompleted = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onDragCompleted");

      // Handlers are attached only after the range is set, so any value coercion during that setup
      // never reaches script callbacks. Setting value from script also raises ValueChanged, so
      // onValueChanged runs for script changes as well as user drags.
      _slider.ValueChanged += (s, e) =>
      {
        // The cached value is refreshed before the callback runs, so onValueChanged sees the new
        // position.
        _value.FetchValue();
        RegisterForTemporaryModel(() => _onValueChanged.Get()?.Invoke());
      };

      _slider.DragStarted += (s, e) =>
      {
        RegisterForTemporaryModel(() => _onDragStarted.Get()?.Invoke());
      };

      _slider.DragCompleted += (s, e) =>
      {
        RegisterForTemporaryModel(() => _onDragCompleted.Get()?.Invoke());
      };

      base.InitializeImpl(parameters);
    }
  }
}
