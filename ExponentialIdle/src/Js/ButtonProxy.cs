/*
 * Wraps a Xamarin.Forms Button for script code. Each object-typed property forwards to a
 * UIProperty that stores the script value and pushes it to the button through a setter lambda. The
 * constructor sets the View, registers styling and height defaults, and wires the Clicked, Pressed
 * and Released events to the script actions. InitializeImpl then builds every UIProperty and
 * removes matching entries from parameters before the base sees the rest, so it must run before
 * any accessor is read. Lengths pass between script units and button units through the UIScale
 * factor.
 */
using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents a <c>Button</c> view.
    /// </summary>
    public class ButtonProxy : ViewProxy
    {
        private UIProperty<ColorProxy> _borderColor;
        private UIProperty<double> _borderWidth;
        private UIProperty<int> _cornerRadius;
        private UIProperty<FontAttributesProxy> _fontAttributes;
        private UIProperty<FontFamilyProxy> _fontFamily;
        private UIProperty<double> _fontSize;
        private UIProperty<ThicknessProxy> _padding;
        private UIProperty<string> _text;
        private UIProperty<ColorProxy> _textColor;
        /// <summary>
        /// These Action-typed properties have no getter or setter lambda. The action lives only in
        /// the UIProperty, and the event handlers in the constructor invoke it.
        /// </summary>
        private UIProperty<Action> _onClicked;
        private UIProperty<Action> _onPressed;
        private UIProperty<Action> _onReleased;

        /// <summary>
        /// The border color of the button.
        /// </summary>
        public object borderColor
        {
            get { return _borderColor.Get(); }
            set { _borderColor.Set(value); }
        }

        /// <summary>
        /// The border width of the button.
        /// </summary>
        public object borderWidth
        {
            get { return _borderWidth.Get(); }
            set { _borderWidth.Set(value); }
        }

        /// <summary>
        /// The corner radius of the button.
        /// </summary>
        public object cornerRadius
        {
            get { return _cornerRadius.Get(); }
            set { _cornerRadius.Set(value); }
        }

        /// <summary>
        /// The font attributes of the text in the button.
        /// </summary>
        public object fontAttributes
        {
            get { return _fontAttributes.Get(); }
            set { _fontAttributes.Set(value); }
        }

        /// <summary>
        /// The font name of the text in the button.
        /// </summary>
        public object fontFamily
        {
            get { return _fontFamily.Get(); }
            set { _fontFamily.Set(value); }
        }

        /// <summary>
        /// The font size of the text in the button.
        /// </summary>
        public object fontSize
        {
            get { return _fontSize.Get(); }
            set { _fontSize.Set(value); }
        }

        /// <summary>
        /// The distance between an edge of the child view and the nearest edge of the button.
        /// </summary>
        public object padding
        {
            get { return _padding.Get(); }
            set { _padding.Set(value); }
        }

        /// <summary>
        /// The text of the button.
        /// </summary>
        public object text
        {
            get { return _text.Get(); }
            set { _text.Set(value); }
        }

        /// <summary>
        /// The text color of the button.
        /// </summary>
        public object textColor
        {
            get { return _textColor.Get(); }
            set { _textColor.Set(value); }
        }

        /// <summary>
        /// The action to perform when the button has been clicked.
        /// </summary>
        public object onClicked
        {
            get { return _onClicked.Get(); }
            set { _onClicked.Set(value); }
        }

        /// <summary>
        /// The action to perform when the button has been pressed.
        /// </summary>
        public object onPressed
        {
            get { return _onPressed.Get(); }
            set { _onPressed.Set(value); }
        }

        /// <summary>
        /// The action to perform when the button has been released.
        /// </summary>
        public object onReleased
        {
            get { return _onReleased.Get(); }
            set { _onReleased.Set(value); }
        }

        private Xamarin.Forms.Button _button = new Xamarin.Forms.Button();

        internal ButtonProxy()
        {
            View = _button;

            SetDefaultValue("backgroundColor", ColorProxy.MEDIUM_BACKGROUND);
            SetDefaultValue("borderColor", ColorProxy.BORDER);
            // Defaults are written as double literals because UIProperty casts a default straight
            // to its type parameter, and a boxed int cannot be unboxed as double.
            SetDefaultValue("borderWidth", 1.0d);
            SetDefaultValue("textColor", ColorProxy.TEXT);
            SetDefaultValue("fontSize", 14.0d);
            SetDefaultValue("fontAttributes", FontAttributesProxy.BOLD);
            // The height comes from the application's resource dictionary. The lookup throws if
            // the key is absent, and the cast throws if the resource is not a double.
            SetDefaultValue("heightRequest", (double)Xamarin.Forms.Application.Current.Resources["GlobalButtonHeightRequest"]);
            SetDefaultValue("minimumHeightRequest", (double)Xamarin.Forms.Application.Current.Resources["GlobalButtonHeightRequest"]);

            // Each handler reads the action when the event fires, so assigning onClicked later
            // still takes effect. The call is queued through RegisterForTemporaryModel, and when
            // no action is set the null-conditional invoke does nothing.
            _button.Clicked += (object sender, EventArgs e) => RegisterForTemporaryModel(() => _onClicked.Get()?.Invoke());
            _button.Pressed += (object sender, EventArgs e) => RegisterForTemporaryModel(() => _onPressed.Get()?.Invoke());
            _button.Released += (object sender, EventArgs e) => RegisterForTemporaryModel(() => _onReleased.Get()?.Invoke());
        }

        internal override void InitializeImpl(IDictionary<string, object> parameters)
        {
            _borderColor = new UIProperty<ColorProxy>(this, parameters, "borderColor", () =>
            {
                return ColorProxy.From(_button.BorderColor);
            }, v =>
            {
                // Colors are applied through the ColorProxy's SetBinding on the bindable property
                // rather than by direct assignment. They are read back by wrapping the button's
                // current color.
                v.SetBinding(_button, Xamarin.Forms.Button.BorderColorProperty);
            });
            _borderWidth = new UIProperty<double>(this, parameters, "borderWidth", () =>
            {
                // The getter divides by UIScale and the setter multiplies. With UIScale 1.5, a
                // script borderWidth of 2 becomes 3 on the button and reads back as 2.
                return _button.BorderWidth / UIScale;
            }, v =>
            {
                _button.BorderWidth = v * UIScale;
            }, null, v =>
            {
                AssertionHelper.AssertGE(v, 0);
            });
            _cornerRadius = new UIProperty<int>(this, parameters, "cornerRadius", () =>
            {
                // Both directions truncate to int, so values do not round-trip. With UIScale 1.5,
                // a radius of 3 becomes (int)4.5 = 4 on the button, and the getter reads (int)(4 /
                // 1.5) = 2, while Get returns the stored 3 until the view is read again.
                return (int)(_button.CornerRadius / UIScale);
            }, v =>
            {
                _button.CornerRadius = (int)(v * UIScale);
            }, TryConvertToInt32, v =>
            {
                AssertionHelper.AssertGE(v, 0);
            });
            _fontAttributes = new UIProperty<FontAttributesProxy>(this, parameters, "fontAttributes", () =>
            {
                return FontAttributesProxy.From(_button.FontAttributes);
            }, v =>
            {
                _button.FontAttributes = v.FontAttributes;
            });
            _fontFamily = new UIProperty<FontFamilyProxy>(this, parameters, "fontFamily", () =>
            {
                return FontFamilyProxy.From(_button.FontFamily);
            }, v =>
            {
                _button.FontFamily = v.FontFamily;
            });
            _fontSize = new UIProperty<double>(this, parameters, "fontSize", () =>
            {
                return _button.FontSize / UIScale;
            }, v =>
            {
                _button.FontSize = v * UIScale;
            }, null, v =>
            {
                AssertionHelper.AssertGE(v, 0);
            });
            _padding = new UIProperty<ThicknessProxy>(this, parameters, "padding", () =>
            {
                return ThicknessProxy.From(_button.Padding);
            }, v =>
            {
                _button.Padding = v.ToThickness();
            });
            _text = new UIProperty<string>(this, parameters, "text", () =>
            {
                return _button.Text;
            }, v =>
            {
                _button.Text = v;
            });
            _textColor = new UIProperty<ColorProxy>(this, parameters, "textColor", () =>
            {
                return ColorProxy.From(_button.TextColor);
            }, v =>
            {
                v.SetBinding(_button, Xamarin.Forms.Button.TextColorProperty);
            });
            // No lambdas are given here. The constructor still consults parameters and defaults,
            // but this class registers no default for these names, so an action is stored only
            // when passed.
            _onClicked = new UIProperty<Action>(this, parameters, "onClicked", null, null);
            _onPressed = new UIProperty<Action>(this, parameters, "onPressed", null, null);
            _onReleased = new UIProperty<Action>(this, parameters, "onReleased", null, null);

            // The base call is last so it only sees the parameters not already removed by the
            // properties above.
            base.InitializeImpl(parameters);
        }
    }
}
