/*
 * Wraps a Xamarin.Forms Entry for scripts. Each public property is an untyped facade over a
 * UIProperty that pairs a getter and a setter on the native entry; these wrappers are created in
 * InitializeImpl from the script's parameters before the base class handles the rest. The native
 * Completed and TextChanged events are forwarded to script callbacks through
 * RegisterForTemporaryModel. Size-like values are scaled by UIScale on the way in and out. A
 * numeric keyboard is emulated by NumericValidationBehavior, which strips disallowed characters as
 * the user types while the native keyboard stays Default.
 */
namespace ExponentialIdle.Js
{
  /// <summary>
  /// An entry proxy class for Js.
  /// </summary>
  public class EntryProxy : ViewProxy
  {
    /// <summary>
    /// The native control is created with the proxy and installed as View in the constructor, so
    /// every UIProperty lambda below reads and writes this one instance.
    /// </summary>
    private Xamarin.Forms.Entry _entry = new Xamarin.Forms.Entry();
    /// <summary>
    /// Holds the NumericValidationBehavior while a numeric keyboard is selected and null otherwise;
    /// the keyboard getter tests it to report NUMERIC.
    /// </summary>
    private Xamarin.Forms.Behavior _keyboardBehavior;
    
    /// <summary>
    /// Each wrapper stays null until InitializeImpl runs, so the properties below can only be read
    /// or written after initialization.
    /// </summary>
    private UIProperty<double> _characterSpacing;
		private UIProperty<ClearButtonVisibilityProxy> _clearButtonVisibility;
		private UIProperty<int> _cursorPosition;
		private UIProperty<FontAttributesProxy> _fontAttributes;
		private UIProperty<FontFamilyProxy> _fontFamily;
		private UIProperty<double> _fontSize;
		private UIProperty<TextAlignmentProxy> _horizontalTextAlignment;
		private UIProperty<bool> _isPassword;
    private UIProperty<bool> _isReadOnly;
    private UIProperty<bool> _isSpellCheckEnabled;
    private UIProperty<bool> _isTextPredictionEnabled;
    private UIProperty<KeyboardProxy> _keyboard;
		private UIProperty<int> _maxLength;
    private UIProperty<System.Action> _onCompleted;
    private UIProperty<System.Action<string, string>> _onTextChanged;
    private UIProperty<string> _placeholder;
		private UIProperty<ColorProxy> _placeholderColor;
		private UIProperty<ReturnTypeProxy> _returnType;
		private UIProperty<int> _selectionLength;
    private UIProperty<string> _text;
    private UIProperty<ColorProxy> _textColor;
    private UIProperty<TextAlignmentProxy> _verticalTextAlignment;
    
    /// <summary>
    /// Every property here takes and returns object so scripts can pass any value; conversion and
    /// checks are left to the matching UIProperty.
    /// </summary>
    public object characterSpacing
    {
      get
      {
        return _characterSpacing.Get();
      }
      
      set
      {
        _characterSpacing.Set(value);
      }
    }
    
    public object clearButtonVisibility
    {
      get
      {
        return _clearButtonVisibility.Get();
      }
      
      set
      {
        _clearButtonVisibility.Set(value);
      }
    }
    
    public object cursorPosition
    {
      get
      {
        return _cursorPosition.Get();
      }
      
      set
      {
        _cursorPosition.Set(value);
      }
    }
    
    public object fontAttributes
    {
      get
      {
        return _fontAttributes.Get();
      }
      
      set
      {
        _fontAttributes.Set(value);
      }
    }
    
    public object fontFamily
    {
      get
      {
        return _fontFamily.Get();
      }
      
      set
      {
        _fontFamily.Set(value);
      }
    }
    
    public object fontSize
    {
      get
      {
        return _fontSize.Get();
      }
      
      set
      {
        _fontSize.Set(value);
      }
    }
    
    public object horizontalTextAlignment
    {
      get
      {
        return _horizontalTextAlignment.Get();
      }
      
      set
      {
        _horizontalTextAlignment.Set(value);
      }
    }
    
    public object isPassword
    {
      get
      {
        return _isPassword.Get();
      }
      
      set
      {
        _isPassword.Set(value);
      }
    }
    
    public object isReadOnly
    {
      get
      {
        return _isReadOnly.Get();
      }
      
      set
      {
        _isReadOnly.Set(value);
      }
    }
    
    public object isSpellCheckEnabled
    {
      get
      {
        return _isSpellCheckEnabled.Get();
      }
      
      set
      {
        _isSpellCheckEnabled.Set(value);
      }
    }
    
    public object isTextPredictionEnabled
    {
      get
      {
        return _isTextPredictionEnabled.Get();
      }
      
      set
      {
        _isTextPredictionEnabled.Set(value);
      }
    }

    public object keyboard
    {
      get
      {
        return _keyboard.Get();
      }
      set
      {
        _keyboard.Set(value);
      }
    }
    
    public object maxLength
    {
      get
      {
        return _maxLength.Get();
      }
      
      set
      {
        _maxLength.Set(value);
      }
    }
    
    /// <summary>
    /// Holds a script callback with no arguments, invoked when the native Completed event fires.
    /// </summary>
    public object onCompleted
    {
      get
      {
        return _onCompleted.Get();
      }
      
      set
      {
        _onCompleted.Set(value);
      }
    }
    
    /// <summary>
    /// Holds a script callback that receives the old text and the new text, in that order, on every
    /// native TextChanged.
    /// </summary>
    public object onTextChanged
    {
      get
      {
        return _onTextChanged.Get();
      }
      
      set
      {
        _onTextChanged.Set(value);
      }
    }
    
    public object placeholder
    {
      get
      {
        return _placeholder.Get();
      }
      
      set
      {
        _placeholder.Set(value);
      }
    }
    
    public object placeholderColor
    {
      get
      {
        return _placeholderColor.Get();
      }
      
      set
      {
        _placeholderColor.Set(value);
      }
    }
    
    public object returnType
    {
      get
      {
        return _returnType.Get();
      }
      
      set
      {
        _returnType.Set(value);
      }
    }
    
    public object selectionLength
    {
      get
      {
        return _selectionLength.Get();
      }
      
      set
      {
        _selectionLength.Set(value);
      }
    }
        
    public object text
    {
      get
      {
        return _text.Get();
      }
      set
      {
        _text.Set(value);
      }
    }

    public object textColor
    {
      get
      {
        return _textColor.Get();
      }
      
      set
      {
        _textColor.Set(value);
      }
    }
    
    public object verticalTextAlignment
    {
      get
      {
        return _verticalTextAlignment.Get();
      }
      
      set
      {
        _verticalTextAlignment.Set(value);
      }
    }

    /// <summary>
    /// Defaults are registered by property name: a font size of 16, a medium background and the
    /// standard text color.
    /// </summary>
    internal EntryProxy()
    {
      View = _entry;
      SetDefaultValue(nameof(fontSize), 16d);
      SetDefaultValue(nameof(backgroundColor), ColorProxy.MEDIUM_BACKGROUND);
      SetDefaultValue(nameof(textColor), ColorProxy.TEXT);

      // Register to events to run the event callbacks

      _entry.Completed += (s, e) =>
      {
        // Completed is forwarded without arguments; when no callback is set, the null-conditional
        // call does nothing.
        RegisterForTemporaryModel(() =>
        {
          _onCompleted.Get()?.Invoke();
        });
      };

      _entry.TextChanged += (s, e) =>
      {
        // The text wrapper is asked to fetch the native value before the callback is queued. This
        // happens on every change, including a script write to text and the rewrite done by
        // NumericValidationBehavior.
        _text.FetchValue();

        RegisterForTemporaryModel(() =>
        {
          _onTextChanged.Get()?.Invoke(e.OldTextValue, e.NewTextValue);
        });
      };
    }


    internal override void InitializeImpl(System.Collections.Generic.IDictionary<string, object> parameters)
    {
      // The cursor position is converted with TryConvertToInt32 and checked to be at least zero;
      // the same pair guards maxLength and selectionLength.
      _cursorPosition = new UIProperty<int>(this, parameters, nameof(cursorPosition),
        () => _entry.CursorPosition,
        (v) => _entry.CursorPosition = v,
        TryConvertToInt32, (v) => AssertionHelper.AssertGE(v, 0)
      );

      _clearButtonVisibility = new UIProperty<ClearButtonVisibilityProxy>(this, parameters, nameof(clearButtonVisibility),
        () => ClearButtonVisibilityProxy.From(_entry.ClearButtonVisibility),
        (v) => _entry.ClearButtonVisibility = v.ClearButtonVisibility
      );
      
      // Character spacing is kept in script units: the setter multiplies by UIScale and the getter
      // divides by it. For example, with a UIScale of 2, a script value of 1.5 is stored natively
      // as 3 and reads back as 1.5. Negative values fail the AssertGE check.
      _characterSpacing = new UIProperty<double>(this, parameters, nameof(characterSpacing),
        () => _entry.CharacterSpacing / UIScale,
        (v) => _entry.CharacterSpacing = v * UIScale,
        null, (v) => AssertionHelper.AssertGE(v, 0.0)
      );

      _fontAttributes = new UIProperty<FontAttributesProxy>(this, parameters, nameof(fontAttributes),
        () => FontAttributesProxy.From(_entry.FontAttributes),
        (v) => _entry.FontAttributes = v.FontAttributes
      );
      
      _fontFamily = new UIProperty<FontFamilyProxy>(this, parameters, nameof(fontFamily),
        () => FontFamilyProxy.From(_entry.FontFamily),
        (v) => _entry.FontFamily = v.FontFamily
      );

      // Font size uses the same UIScale round trip and non-negative check as character spacing.
      _fontSize = new UIProperty<double>(this, parameters, nameof(fontSize),
        () => _entry.FontSize / UIScale,
        (v) => _entry.FontSize = v * UIScale,
        null, (v) => AssertionHelper.AssertGE(v, 0.0)
      );

      _horizontalTextAlignment = new UIProperty<TextAlignmentProxy>(this, parameters, nameof(horizontalTextAlignment),
        () => TextAlignmentProxy.From(_entry.HorizontalTextAlignment),
        (v) => _entry.HorizontalTextAlignment = v.TextAlignment
      );
      
      _isPassword = new UIProperty<bool>(this, parameters, nameof(isPassword),
        () => _entry.IsPassword,
        (v) => _entry.IsPassword = v
      );
      
      _isReadOnly = new UIProperty<bool>(this, parameters, nameof(isReadOnly),
        () => _entry.IsReadOnly,
        (v) => _entry.IsReadOnly = v
      );
      
      _isSpellCheckEnabled = new UIProperty<bool>(this, parameters, nameof(isSpellCheckEnabled),
        () => _entry.IsSpellCheckEnabled,
        (v) => _entry.IsSpellCheckEnabled = v
      );
      
      _isTextPredictionEnabled = new UIProperty<bool>(this, parameters, nameof(isTextPredictionEnabled),
        () => _entry.IsTextPredictionEnabled,
        (v) => _entry.IsTextPredictionEnabled = v
      );

      // A numeric keyboard is never passed to the native entry. The getter reports NUMERIC
      // whenever the numeric behavior is attached, regardless of the native Keyboard value, which
      // stays Default.
      _keyboard = new UIProperty<KeyboardProxy>(this, parameters, nameof(keyboard),
        getter: () => _keyboardBehavior is NumericValidationBehavior ? KeyboardProxy.NUMERIC : KeyboardProxy.From(_entry.Keyboard),
        setter: (v) =>
        {
          // Any previously attached behavior is detached first, so switching keyboards never
          // leaves an old filter running and repeated numeric writes leave only one behavior
          // attached.
          _entry.Behaviors.Remove(_keyboardBehavior);
          _keyboardBehavior = null;
          
          // Numeric selects character filtering plus the default keyboard; every other choice
          // clears the filter and is applied natively as is.
          if (v.Keyboard == Xamarin.Forms.Keyboard.Numeric)
          {
            _keyboardBehavior = new ExponentialIdle.Js.NumericValidationBehavior();
            _entry.Behaviors.Add(_keyboardBehavior);
            _entry.Keyboard = Xamarin.Forms.Keyboard.Default;
          }
          else
          {
            _entry.Keyboard = v.Keyboard;
          }
        }
      );

      _maxLength = new UIProperty<int>(this, parameters, nameof(maxLength),
        () => _entry.MaxLength,
        (v) => _entry.MaxLength = v,
        TryConvertToInt32, (v) => AssertionHelper.AssertGE(v, 0)
      );

      // Callback wrappers get no getter or setter lambdas; they only store the script function
      // that the event handlers in the constructor read.
      _onCompleted = new UIProperty<System.Action>(this, parameters, nameof(onCompleted));
      _onTextChanged = new UIProperty<System.Action<string, string>>(this, parameters, nameof(onTextChanged));
      
      _placeholder = new UIProperty<string>(this, parameters, nameof(placeholder),
        () => _entry.Placeholder,
        (v) => _entry.Placeholder = v
      );
      
      // Colors are applied through ColorProxy.SetBinding on the named bindable property rather
      // than by assigning a Color value; the getter converts the current native color back with
      // ColorProxy.From.
      _placeholderColor = new UIProperty<ColorProxy>(this, parameters, nameof(placeholderColor),
        () => ColorProxy.From(_entry.PlaceholderColor),
        (v) => v.SetBinding(_entry, Xamarin.Forms.Entry.PlaceholderColorProperty)
      );
      
      _returnType = new UIProperty<ReturnTypeProxy>(this, parameters, nameof(returnType),
        () => ReturnTypeProxy.From(_entry.ReturnType),
        (v) => _entry.ReturnType = v.ReturnType
      );
      
      _selectionLength = new UIProperty<int>(this, parameters, nameof(selectionLength),
        () => _entry.SelectionLength,
        (v) => _entry.SelectionLength = v,
        TryConvertToInt32, (v) => AssertionHelper.AssertGE(v, 0)
      );

      // Writing text sets the native Text, which raises TextChanged when the value differs. That
      // runs the forwarding handler and, with a numeric keyboard, the filter as well.
      _text = new UIProperty<string>(this, parameters, nameof(text),
        () => _entry.Text,
        (v) => _entry.Text = v
      );

      _textColor = new UIProperty<ColorProxy>(this, parameters, nameof(textColor),
        () => ColorProxy.From(_entry.TextColor),
        (v) => v.SetBinding(_entry, Xamarin.Forms.Entry.TextColorProperty)
      );

      _verticalTextAlignment = new UIProperty<TextAlignmentProxy>(this, parameters, nameof(verticalTextAlignment),
        () => TextAlignmentProxy.From(_entry.VerticalTextAlignment),
        (v) => _entry.VerticalTextAlignment = v.TextAlignment
      );

      
      // Base initialization comes last, after every wrapper here has been built from the same
      // parameters.
      base.InitializeImpl(parameters);
    }
  }
  
  
  /// <summary>
  /// Attached by the keyboard setter so that the entry keeps only characters usable in a number.
  /// </summary>
  public class NumericValidationBehavior : Xamarin.Forms.Behavior<Xamarin.Forms.Entry>
	{
		/// <summary>
		/// Subscribes to TextChanged on attach and unsubscribes on detach, so removing the behavior
		/// from Behaviors stops the filtering.
		/// </summary>
		protected override void OnAttachedTo (Xamarin.Forms.Entry entry)
		{
			entry.TextChanged += OnEntryTextChanged;
			base.OnAttachedTo (entry);
		}

		protected override void OnDetachingFrom (Xamarin.Forms.Entry entry)
		{
			entry.TextChanged -= OnEntryTextChanged;
			base.OnDetachingFrom (entry);
		}

		/// <summary>
		/// Static because the handler keeps no state; the entry is taken from sender.
		/// </summary>
		static void OnEntryTextChanged (object sender, Xamarin.Forms.TextChangedEventArgs args)
		{
			// Filter any non [0-9], -, . and e
			string newValue = args.NewTextValue ?? "";
			// Removes every character other than digits, '-', '.' and lowercase 'e', without
			// checking their order. For example, '1,5e3x' becomes '15e3', and '--1e.e' is kept as
			// is. A null new value is treated as empty. Writing the result back can raise
			// TextChanged again, but any further pass it causes finds nothing to remove.
			string sanitizedValue = System.Text.RegularExpressions.Regex.Replace (newValue, "[^0-9\\-\\.e]", "");
			
			((Xamarin.Forms.Entry)sender).Text = sanitizedValue;
		}
	}
}
