/*
 * Builds the arrow minigame's settings popup. Each of the four toggles reads and writes one arrow
 * game option on the app's Options through getter and setter lambdas. Every setter then runs the
 * caller's callback. Closing the popup plays a click sound and pops it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrowGameSettings : PopupContentView {
        App _app;
        /// <summary>
        /// May be null. The setters call it with ?. so a missing callback just skips the
        /// notification.
        /// </summary>
        Action _onChange;

        public ArrowGameSettings(App app, Action onChange) {
            _app = app;
            _onChange = onChange;

            // Must come first, because it creates the XAML-declared toggles that the Init calls
            // below use.
            InitializeComponent();
            Title = Localization.Get("SettingsPopupTitle");

            // The option is written before the callback runs, so the callback already sees the new
            // value.
            ColorSchemeToggle.Init<Options.ArrowGameColorModes>(_app, Localization.Get("MinigameColorScheme"), "Puzzle",
                getValue: () => _app.Options.ArrowGameColorMode,
                setValue: v => { _app.Options.ArrowGameColorMode = v; _onChange?.Invoke(); });

            GameDisplayModeToggle.Init<Options.ArrowGameDisplayModes>(_app, Localization.Get("MinigameArrowGameDisplayMode"), "ArrowGameDisplayMode",
                getValue: () => _app.Options.ArrowGameDisplayMode,
                setValue: v => { _app.Options.ArrowGameDisplayMode = v; _onChange?.Invoke(); });

            AnimationToggle.Init<Options.PuzzleAnimationModes>(_app, Localization.Get("SettingsPopupToggleAnimation"), "Animation",
                getValue: () => _app.Options.ArrowGameAnimationMode,
                setValue: v => { _app.Options.ArrowGameAnimationMode = v; _onChange?.Invoke(); });

            RestartToggle.Init<Options.PuzzleRestartModes>(_app, Localization.Get("SettingsPopupToggleRestart"), "Restart",
                getValue: () => _app.Options.ArrowGameRestartMode,
                setValue: v => { _app.Options.ArrowGameRestartMode = v; _onChange?.Invoke(); });
        }

        /// <summary>
        /// Async void fits the event-handler signature; the click sound plays before the popup is
        /// removed.
        /// </summary>
        async void OnCloseClicked(object sender, EventArgs e) {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
