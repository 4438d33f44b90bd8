/*
 * Builds the settings popup for the 15 game. Each of the four toggles reads one game option
 * through a getter and writes it back through a setter that also calls the caller's change action,
 * so the game can react at once. Closing the popup plays a click sound and then pops it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    /// <summary>
    /// Settings for 15 game
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FifteenGameSettings : PopupContentView
    {
        private App _app;

        /// <summary>
        /// Called after every option write; it may be null, since each setter invokes it with the
        /// null-conditional operator.
        /// </summary>
        private Action _onChange;

        /// <summary>
        /// Create new settings window for 15 game
        /// </summary>
        /// <param name="app">Active application</param>
        /// <param name="onChange">On change action</param>
        public FifteenGameSettings(App app, Action onChange)
        {
            _app = app;
            _onChange = onChange;

            InitializeComponent();

            Title = Localization.Get("SettingsPopupTitle");

            ColorSchemeToggle.Init(_app, Localization.Get("MinigameColorScheme"), "Puzzle",
                () => _app.Options.FifteenGameColorMode, v =>
                {
                    // The option is written first and the change action runs second, so the action
                    // sees the new value.
                    _app.Options.FifteenGameColorMode = v;
                    _onChange?.Invoke();
                });

            HoverControlToggle.Init(_app, Localization.Get("SettingsPopupToggleHover"), "Hover",
                () => _app.Options.FifteenGameHoverMode, v =>
                {
                    _app.Options.FifteenGameHoverMode = v;
                    _onChange?.Invoke();
                });

            AnimationToggle.Init(_app, Localization.Get("SettingsPopupToggleAnimation"), "Animation",
                () => _app.Options.FifteenGameAnimationMode, v =>
                {
                    _app.Options.FifteenGameAnimationMode = v;
                    _onChange?.Invoke();
                });

            RestartToggle.Init(_app, Localization.Get("SettingsPopupToggleRestart"), "Restart",
                () => _app.Options.FifteenGameRestartMode, v =>
                {
                    _app.Options.FifteenGameRestartMode = v;
                    _onChange?.Invoke();
                });
        }

        /// <summary>
        /// This is async void because it is an event handler; the sound plays before the popup is
        /// removed.
        /// </summary>
        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
