/*
 * Wraps a Xamarin.Forms BoxView for script code and exposes cornerRadius and color through
 * UIProperty fields. InitializeImpl creates those fields, so it must run before either accessor is
 * used.
 */
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents a <c>Box</c> view.
    /// </summary>
    public class BoxProxy : ViewProxy
    {
        private UIProperty<CornerRadiusProxy> _cornerRadius;
        private UIProperty<ColorProxy> _color;

        /// <summary>
        /// The corner radius of the box.
        /// </summary>
        public object cornerRadius
        {
            get { return _cornerRadius.Get(); }
            set { _cornerRadius.Set(value); }
        }

        /// <summary>
        /// The main color of the box.
        /// </summary>
        public object color
        {
            get { return _color.Get(); }
            set { _color.Set(value); }
        }

        private Xamarin.Forms.BoxView _box = new Xamarin.Forms.BoxView();

        internal BoxProxy()
        {
            View = _box;

            // The default targets backgroundColor, not color. Without a color parameter, the color
            // property starts from the BoxView's current Color, which its getter lambda reads.
            SetDefaultValue("backgroundColor", ColorProxy.BORDER);
        }

        internal override void InitializeImpl(IDictionary<string, object> parameters)
        {
            _cornerRadius = new UIProperty<CornerRadiusProxy>(this, parameters, "cornerRadius", () =>
            {
                return CornerRadiusProxy.From(_box.CornerRadius);
            }, v =>
            {
                // Unlike the button's size properties, these lambdas apply no UIScale factor.
                // Whatever conversion happens is left to ToCornerRadius and
                // CornerRadiusProxy.From.
                _box.CornerRadius = v.ToCornerRadius();
            });
            _color = new UIProperty<ColorProxy>(this, parameters, "color", () =>
            {
                return ColorProxy.From(_box.Color);
            }, v =>
            {
                v.SetBinding(_box, Xamarin.Forms.BoxView.ColorProperty);
            });

            base.InitializeImpl(parameters);
        }
    }
}
