/*
 * Wraps a Xamarin.Forms ActivityIndicator for script code and exposes color and isRunning as
 * object-typed properties backed by UIProperty fields. The constructor attaches the indicator as
 * the View and registers a color default. InitializeImpl builds the fields, and the public
 * accessors dereference them, so it must run first.
 */
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Represents an <c>ActivityIndicator</c> view.
    /// </summary>
    public class ActivityIndicatorProxy : ViewProxy
    {
        private UIProperty<ColorProxy> _color;
        private UIProperty<bool> _isRunning;

        /// <summary>
        /// The color of the activity indicator.
        /// </summary>
        public object color
        {
            get { return _color.Get(); }
            set { _color.Set(value); }
        }

        /// <summary>
        /// The activity indicator animation state.
        /// </summary>
        public object isRunning
        {
            get { return _isRunning.Get(); }
            set { _isRunning.Set(value); }
        }

        private Xamarin.Forms.ActivityIndicator _activityIndicator = new Xamarin.Forms.ActivityIndicator();

        internal ActivityIndicatorProxy()
        {
            View = _activityIndicator;

            // Only color gets a default. Without an isRunning parameter, that property takes its
            // starting value from the indicator's current IsRunning through its getter lambda.
            SetDefaultValue("color", ColorProxy.TEXT);
        }

        internal override void InitializeImpl(IDictionary<string, object> parameters)
        {
            _color = new UIProperty<ColorProxy>(this, parameters, "color", () =>
            {
                return ColorProxy.From(_activityIndicator.Color);
            }, v =>
            {
                v.SetBinding(_activityIndicator, Xamarin.Forms.ActivityIndicator.ColorProperty);
            });
            _isRunning = new UIProperty<bool>(this, parameters, "isRunning", () =>
            {
                return _activityIndicator.IsRunning;
            }, v =>
            {
                _activityIndicator.IsRunning = v;
            });

            // The base call comes after both properties are built, so the color and isRunning
            // entries have already been taken out of parameters.
            base.InitializeImpl(parameters);
        }
    }
}
