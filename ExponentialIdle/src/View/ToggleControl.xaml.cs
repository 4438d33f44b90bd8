/*
 * Implements a tappable toggle that steps through a list of string values, reading and writing the
 * current one through delegates supplied by the caller. The enum and bool overloads of Init turn
 * their values into strings and pass them to the list-based Init. Init stores the delegates and
 * refreshes the label on the game thread. Each release moves to the next value and plays a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public partial class ToggleControl : ContentView
    {
        private App _app;
        private List<string> _values;
        private Func<string> _getValue;
        private Action<string> _setValue;
        private string _prefix = "";
        /// <summary>
        /// Last value shown on screen. Setting it to null forces the next UpdateToggle to redraw,
        /// which is why Init and SetPrefix clear it.
        /// </summary>
        private string _currentValue;
        private string _localizationPrefix = "";

        public ToggleControl()
        {
            InitializeComponent();
        }

        public void Init(App app, string prefix, string localizationPrefix, List<string> values, Func<string> getValue, Action<string> setValue)
        {
            _app = app;
            _prefix = prefix;
            _values = values;
            _getValue = getValue;
            _setValue = setValue;
            _localizationPrefix = localizationPrefix;
            _currentValue = null;
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                UpdateToggle();
            });
        }

        public void Init<T>(App app, string prefix, string localizationPrefix, Func<T> getValue, Action<T> setValue) where T : Enum
        {
            // The enum's names become the cycle order, and the chosen name is turned back into the
            // enum with Enum.Parse.
            Init(app, prefix, localizationPrefix, Enum.GetNames(typeof(T)).ToList(), () => getValue().ToString(), (v) => setValue((T)Enum.Parse(typeof(T), v)));
        }

        public void Init(App app, string prefix, string localizationPrefix, Func<bool> getValue, Action<bool> setValue)
        {
            // Maps false and true onto "Off" and "On", so each tap flips the bool.
            Init(app, prefix, localizationPrefix, new List<string> { "Off", "On" }, () => getValue() ? "On" : "Off", (v) => setValue(v == "On"));
        }

        async void OnToggleTouched(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    // Wraps around the list: with three values and current index 2, the next index
                    // is (2+1)%3 = 0. A value not in the list gives index -1, which selects the
                    // first value.
                    int currentValueIndex = _values.IndexOf(_getValue());
                    _setValue(_values[(currentValueIndex + 1) % _values.Count]);
                    UpdateToggle();
                });
                AppServices.Instance.Sound.PlayClick();
            }
            // Dims the frame on press and restores full opacity on any release or cancel.
            if (e.Type == TouchActionType.Pressed)
                await ToggleFrame.FadeTo(0.7, 100);
            else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased || e.Type == TouchActionType.Cancelled)
                await ToggleFrame.FadeTo(1, 100);
        }

        public void SetPrefix(string prefix)
        {
            _prefix = prefix;
            _currentValue = null;
            UpdateToggle();
        }

        public void UpdateToggle()
        {
            string value = _getValue();
            if (value != _currentValue) // Update the text of the toggle button only when its value changes, for performance's sake.
            {
                MainThread.InvokeOrQueue(() =>
                {
                    // The lookup key joins "Enum", the localization prefix and the raw value.
                    string translatedValue = Localization.Get("Enum" + _localizationPrefix + value);
                    TogglePrefix.Text = _prefix;
                    ToggleValue.Text = translatedValue;
                });
                _currentValue = value;
            }
        }
    }
}
