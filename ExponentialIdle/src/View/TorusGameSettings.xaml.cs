/*
 * Settings popup for the torus minigame: four toggles each read one flag from the app's Options
 * and write it back when changed, then run the caller's callback so the owner can react. Closing
 * plays a click sound and pops the popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TorusGameSettings : PopupContentView
    {
        private App _app;
        /// <summary>
        /// Called after every toggle write; a null callback is tolerated by the ?. calls.
        /// </summary>
        private Action _onChange;

        public TorusGameSettings(App app, Action onChange)
        {
            _app = app;
            _onChange = onChange;

            // Must run before the toggles are touched, because it creates the named controls.
            InitializeComponent();

            Title = Localization.Get("SettingsPopupTitle");

            // Each toggle gets a getter for its current value and a setter that stores the value
            // and then notifies.
            ColorSchemeToggle.Init(_app, Localization.Get("MinigameColorScheme"), "Puzzle", () => _app.Options.TorusGameColorMode, v => { _app.Options.TorusGameColorMode = v; _onChange?.Invoke(); });
            FreeControlToggle.Init(_app, Localization.Get("MinigameFreeControl"), "FreeControl", () => _app.Options.TorusFreeControlMode, v => { _app.Options.TorusFreeControlMode = v; _onChange?.Invoke(); });
            AnimationToggle.Init(_app, Localization.Get("SettingsPopupToggleAnimation"), "Animation", () => _app.Options.TorusGameAnimationMode, v => { _app.Options.TorusGameAnimationMode = v; _onChange?.Invoke(); });
            RestartToggle.Init(_app, Localization.Get("SettingsPopupToggleRestart"), "Restart", () => _app.Options.TorusGameRestartMode, v => { _app.Options.TorusGameRestartMode = v; _onChange?.Invoke(); });
        }


        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // The popup is removed through this view's Navigation.
            await Popup.PopAsync(Navigation);
        }
    }
}
