using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Represents a switch on and off value toggle control.
  /// </summary>
  public class SwitchProxy : ViewProxy
  {
    // Fields.
    private UIProperty<ColorProxy> _onColor;
    private UIProperty<ColorProxy> _thumbColor;
    private UIProperty<Boolean> _isToggled;
    private UIProperty<Action> _onToggled;

    private Xamarin.Forms.Switch _switch = new Xamarin.Forms.Switch();

    /// <summary>
    /// The track color when the <see cref="SwitchProxy.isToggled"/> is <c>true</c>.
    /// </summary>
    public Object onColor
    {
      get { return _onColor.Get(); }
      set { _onColor.Set(value); }
    }

    /// <summary>
    /// The thumb color.
    /// </summary>
    public Object thumbColor
    {
      get { return _thumbColor.Get(); }
      set { _thumbColor.Set(value); }
    }

    /// <summary>
    /// Whether is the <see cref="SwitchProxy"/> on or off. <c>true</c> means on, <c>false</c> means off.
    /// </summary>
    public Object isToggled
    {
      get { return _isToggled.Get(); }
      set { _isToggled.Set(value); }
    }

    /// <summary>
    /// The action called when the state <see cref="isToggled"/> changes.
    /// </summary>
    public Object onToggled
    {
      get { return _onToggled.Get(); }
      set { _onToggled.Set(value); }
    }

    // Constructors.

    internal SwitchProxy()
    {
      View = _switch;

      SetDefaultValue(nameof(onColor), ColorProxy.SWITCH_BACKGROUND);
      SetDefaultValue(nameof(thumbColor), ColorProxy.TEXT);
      // These are defaults for properties handled by the base proxy: unit scale and start
      // alignment on the horizontal axis.
      SetDefaultValue("scale", 1.0);
      SetDefaultValue("horizontalOptions", LayoutOptionsProxy.START);

      _switch.Toggled += (s, e) =>
      {
        // The cached state is refreshed before the callback runs, so onToggled reads the new
        // value.
        _isToggled.FetchValue();
        RegisterForTemporaryModel(() => _onToggled.Get()?.Invoke());
      };
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _onColor = new UIProperty<ColorProxy>(
        proxy: this, parameters: parameters, name: nameof(onColor),
        getter: () => ColorProxy.From(_switch.OnColor),
        setter: v => v.SetBinding(_switch, Xamarin.Forms.Switch.OnColorProperty));

      _thumbColor = new UIProperty<ColorProxy>(
        proxy: this, parameters: parameters, name: nameof(thumbColor),
        getter: () => ColorProxy.From(_switch.ThumbColor),
        setter: v => v.SetBinding(_switch, Xamarin.Forms.Switch.ThumbColorProperty));

      _isToggled = new UIProperty<Boolean>(
        proxy: this, parameters: parameters, name: nameof(isToggled),
        getter: () => _switch.IsToggled,
        setter: v => _switch.IsToggled = v);

      _onToggled = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onToggled");

      base.InitializeImpl(parameters);
    }
  }
}
