/*
 * Exposes a Xamarin.Forms CheckBox to scripts through untyped properties, each forwarding to a
 * UIProperty wrapper. The constructor installs the native view and registers defaults.
 * InitializeImpl builds the wrappers from the script's parameter dictionary. Every property getter
 * and setter dereferences a wrapper, so they can only be used after InitializeImpl has run.
 */
namespace ExponentialIdle.Js
{
  /// <summary>
  /// A checkbox proxy class for Js.
  /// </summary>
  public class CheckBoxProxy : ViewProxy
  {
    private Xamarin.Forms.CheckBox _checkBox = new Xamarin.Forms.CheckBox();
    
    private UIProperty<ColorProxy> _color;
    private UIProperty<bool> _isChecked;
    private UIProperty<System.Action> _onCheckedChanged;
    
    public object color
    {
      get
      {
        return _color.Get();
      }
      
      set
      {
        _color.Set(value);
      }
    }
    
    public object isChecked
    {
      get
      {
        return _isChecked.Get();
      }
      
      set
      {
        _isChecked.Set(value);
      }
    }
    
    public object onCheckedChanged
    {
      get
      {
        return _onCheckedChanged.Get();
      }
      
      set
      {
        _onCheckedChanged.Set(value);
      }
    }

    internal CheckBoxProxy()
    {
      View = _checkBox;
      SetDefaultValue(nameof(color), ColorProxy.TEXT);
      SetDefaultValue(nameof(margin), new ThicknessProxy(0));
      
      // When the user toggles the box, the isChecked wrapper is first asked to fetch the native
      // state. The script's onCheckedChanged callback, if any, is then handed to
      // RegisterForTemporaryModel rather than being called inline.
      _checkBox.CheckedChanged += (s, e) =>
      {
        _isChecked.FetchValue();
        
        RegisterForTemporaryModel(() =>
        {
          _onCheckedChanged.Get()?.Invoke();
        });
      };
    }


    internal override void InitializeImpl(System.Collections.Generic.IDictionary<string, object> parameters)
    {
      _color = new UIProperty<ColorProxy>(this, parameters, nameof(color),
        () => ColorProxy.From(_checkBox.Color),
        (v) => v.SetBinding(_checkBox, Xamarin.Forms.CheckBox.ColorProperty)
      );

      // Reads and writes IsChecked directly, so a script write that changes the state also raises
      // CheckedChanged and runs the handler above.
      _isChecked = new UIProperty<bool>(this, parameters, nameof(isChecked),
        () => _checkBox.IsChecked,
        (v) => _checkBox.IsChecked = v);
      
      _onCheckedChanged = new UIProperty<System.Action>(this, parameters, nameof(onCheckedChanged));
      

      base.InitializeImpl(parameters);
    }
  }
}
