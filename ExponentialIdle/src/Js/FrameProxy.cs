/*
 * Wraps a Xamarin.Forms Frame for scripts, adding border color, corner radius and shadow
 * properties to the layout handling of LayoutProxy. The frame holds at most one child. Both the
 * children list and the content shorthand end in the same children wrapper, whose setter either
 * puts the single child's view into Frame.Content or clears it. Defaults are registered in the
 * constructor, and the wrappers are built in InitializeImpl before the base class runs.
 */
namespace ExponentialIdle.Js
{
  /// <summary>
  /// A frame proxy class for Js.
  /// </summary>
  public class FrameProxy : LayoutProxy
  {
    private Xamarin.Forms.Frame _frame;
    
    private UIProperty<ColorProxy> _borderColor;
		private UIProperty<float> _cornerRadius;
		private UIProperty<bool> _hasShadow;
		
		public object borderColor
    {
      get
      {
        return _borderColor.Get();
      }
      set
      {
        _borderColor.Set(value);
      }
    }
    
    public object cornerRadius
    {
      get
      {
        return _cornerRadius.Get();
      }
      
      set
      {
        _cornerRadius.Set(value);
      }
    }
    
    public object hasShadow
    {
      get
      {
        return _hasShadow.Get();
      }
      
      set
      {
        _hasShadow.Set(value);
      }
    }
    
		
    /// <summary>
    /// Reading returns the first child, or null when the list is missing or empty. Writing wraps
    /// the value in a one-element array and goes through the children setter.
    /// </summary>
    public object content
    {
      get
      {
        if (_children.Get() != null && _children.Get().Count >= 1)
          return _children.Get()[0];
        else
          return null;
      }
      
      set
      {
        _children.Set(new object[] { value });
      }
    }


    internal FrameProxy() : base(new Xamarin.Forms.Frame())
    {
      // The base constructor received a new Frame, so this cast yields that same instance.
      _frame = _layout as Xamarin.Forms.Frame;
      View = _frame;
      
      SetDefaultValue(nameof (backgroundColor), ColorProxy.MEDIUM_BACKGROUND);
      SetDefaultValue(nameof (borderColor), ColorProxy.BORDER);
      SetDefaultValue(nameof (cornerRadius), 0.0f);
      SetDefaultValue(nameof (hasShadow), false);
      SetDefaultValue(nameof (padding), new ThicknessProxy(0));
    }


    internal override void InitializeImpl(System.Collections.Generic.IDictionary<string, object> parameters)
    {
      _borderColor = new UIProperty<ColorProxy>(this, parameters, nameof(borderColor),
        () => ColorProxy.From(_frame.BorderColor),
        (v) => v.SetBinding(_frame, Xamarin.Forms.Frame.BorderColorProperty)
      );

      _cornerRadius = new UIProperty<float>(this, parameters, nameof(cornerRadius),
        () => _frame.CornerRadius,
        (v) => _frame.CornerRadius = v,
        TryConvertToFloat, (v) => AssertionHelper.AssertGE(v, 0.0)
      );

      // Children get no getter lambda here. More than one child is rejected, exactly one sets
      // Content to its view, and an empty list clears Content.
      _children = new UIProperty<System.Collections.Generic.List<ViewProxy>>(this, parameters, nameof(children), null,
        (v) =>
        {
          if (v.Count > 1)
            Js.ExceptionHelper.Throw("'Frame' can have at most 1 child.");
              
          if (v.Count == 1)
            _frame.Content = v[0].View;
          else
            _frame.Content = null;
      
        }, (v) => PrepareObjectToChildrenList(v), null);
      
      _hasShadow = new UIProperty<bool>(this, parameters, nameof(hasShadow),
        () => _frame.HasShadow,
        (v) => _frame.HasShadow = v
      );
      
      
      // A content parameter is applied through CreateSetter on the content property and then
      // removed, so base initialization does not see it.
      if (parameters.ContainsKey("content"))
      {
        this.CreateSetter<object>("content", parameters["content"], (v) => this.content = v);
        parameters.Remove("content");
      }

      base.InitializeImpl(parameters);
    }
  }
}
