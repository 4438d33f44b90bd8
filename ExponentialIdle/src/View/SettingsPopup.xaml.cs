/*
 * Shows the game's settings popup and keeps its controls in step with the app's options and the
 * game-services sign-in state. The constructor binds each toggle control to a getter and setter
 * pair on the app's Options, and some setters also update the sound service, ask for confirmation
 * or restart the app. While the popup is visible it subscribes to sign-in events, option changes
 * and timer ticks, and it removes each subscription when it disappears. Work on game state is
 * queued with SynchronizeWithGameThread, and any UI change that follows is posted back to the main
 * thread with Device.BeginInvokeOnMainThread. Most buttons play a click sound and then open a
 * child popup or a web page.
 */
using ExponentialIdle.Controller;
using Rg.Plugins.Popup.Pages;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupContentView
    {
        /// <summary>
        /// Application instance set once in the constructor; every handler reads and writes its
        /// Options, TimeUpdater and Achievements through it.
        /// </summary>
        private App _app;

        /// <summary>
        /// Static and read only in the constructor, so a change affects only popups created
        /// afterwards; a popup already open keeps its button visibility.
        /// </summary>
        public static bool Beta { get; set; }

        public SettingsPopup(App app)
        {
            _app = app;

            // The named toggles and buttons are created from the XAML here, so they can only be
            // initialised after this call.
            InitializeComponent();

            Title = Localization.Get("SettingsPopupTitle");
            TopLeftImage = "language.png";
            OnTopLeftImageTapped = OnLanguagesClicked;

            // Each Init call gets a label, a key string, a getter and a setter: the control shows
            // the value from the getter and stores the user's choice through the setter; the theme
            // toggle is also given the list of available themes.
            ThemeToggle.Init(_app, Localization.Get("SettingsPopupToggleTheme"), "Theme", Options.Themes, () => _app.Options.Theme, v => _app.Options.Theme = v);
            GraphQualityToggle.Init(_app, Localization.Get("SettingsPopupToggleGraph"), "GraphQuality", () => _app.Options.GraphQuality, v => _app.Options.GraphQuality = v);
            AccelerationPlacementToggle.Init(_app, Localization.Get("SettingsPopupToggleAccel"), "AccelPos", () => _app.Options.AccelerationButtonPlacement, v => _app.Options.AccelerationButtonPlacement = v);
            // Sound and music setters write both the saved option and the live sound service, so a
            // change is heard at once without restarting.
            SoundToggle.Init(_app, Localization.Get("SettingsPopupToggleSound"), "Sound", () => _app.Options.IsSoundEnabled, v => { _app.Options.IsSoundEnabled = v; AppServices.Instance.Sound.IsSoundEnabled = v; });
            MusicToggle.Init(_app, Localization.Get("SettingsPopupToggleMusic"), "Music", () => _app.Options.IsMusicEnabled, v => { _app.Options.IsMusicEnabled = v; AppServices.Instance.Sound.IsMusicEnabled = v; });
            // SoundToggleT and MusicToggleT are bound to the same options and setters as
            // SoundToggle and MusicToggle, so either control of a pair changes the same value.
            SoundToggleT.Init(_app, Localization.Get("SettingsPopupToggleSound"), "Sound", () => _app.Options.IsSoundEnabled, v => { _app.Options.IsSoundEnabled = v; AppServices.Instance.Sound.IsSoundEnabled = v; });
            MusicToggleT.Init(_app, Localization.Get("SettingsPopupToggleMusic"), "Music", () => _app.Options.IsMusicEnabled, v => { _app.Options.IsMusicEnabled = v; AppServices.Instance.Sound.IsMusicEnabled = v; });
            OfflineProgressToggle.Init(_app, Localization.Get("SettingsPopupToggleOffProg"), "OffProg", () => _app.Options.OfflineProgressMode, v =>
            {
                // Choosing Disabled does not write the option straight away; it is stored only if
                // the user confirms, while every other mode is stored directly.
                if (v == Options.OfflineProgressModes.Disabled)
                {
                    var popup = GenericPopup.CreateConfirmation(app);
                    popup.Title = Localization.Get("SettingsPopupToggleOffProg");
                    popup.Message1 = Localization.Get("SettingsOfflineConfirm");
                    // After confirmation the toggle is refreshed by hand so it shows the newly
                    // stored mode; if the user never confirms, the option keeps its old value.
                    popup.Button1Action = new Action(() =>
                    {
                        _app.Options.OfflineProgressMode = v;
                        OfflineProgressToggle.UpdateToggle();
                    });
                    // The push is started without being awaited, so the setter returns at once.
                    Popup.TryPush(Navigation, popup).ConfigureAwait(false);
                }
                else
                {
                    _app.Options.OfflineProgressMode = v;
                }
            });

            // Changing the UI size stores the option, restarts the app with the session saved, and
            // then opens a new settings popup so the user comes back to settings after the
            // rebuild.
            UISizeToggle.Init(_app, Localization.Get("SettingsPopupToggleUISize"), "UISize", () => _app.Options.UISize, async v =>
            {
                _app.Options.UISize = v;
                await AppUI.Instance.RestartApp(saveSession: true);
                await Popup.TryPush(Navigation, new SettingsPopup(_app));
            });

            // The sign-in button label is first set from the game thread; UpdateSignInButton then
            // posts the text change to the main thread.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                UpdateSignInButton();
            });

            BetaToolsButton.IsVisible = Beta;
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnDisappearing; without that, the
        /// long-lived services would keep calling this popup after it closes.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            AppServices.Instance.GameServices.OnSignedIn += OnGameServicesSignedInOut;
            AppServices.Instance.GameServices.OnSignInFailed += OnGameServicesSignInFailed;
            AppServices.Instance.GameServices.OnSignedOut += OnGameServicesSignedInOut;

            _app.Options.PropertyChanged += OnOptionsPropertyChanged;

            _app.TimeUpdater.TickCompleted += OnTickCompleted;
        }

        public override void OnDisappearing()
        {
            AppServices.Instance.GameServices.OnSignedIn -= OnGameServicesSignedInOut;
            AppServices.Instance.GameServices.OnSignInFailed -= OnGameServicesSignInFailed;
            AppServices.Instance.GameServices.OnSignedOut -= OnGameServicesSignedInOut;

            _app.Options.PropertyChanged -= OnOptionsPropertyChanged;

            _app.TimeUpdater.TickCompleted -= OnTickCompleted;

            base.OnDisappearing();
        }

        /// <summary>
        /// Only a change to OfflineProgressMode refreshes its toggle, and the refresh is posted to
        /// the main thread rather than run on the thread that raised the event.
        /// </summary>
        private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_app.Options.OfflineProgressMode))
            {
                Device.BeginInvokeOnMainThread(() => OfflineProgressToggle.UpdateToggle());
            }
        }

        /// <summary>
        /// Runs after each completed tick and pulls current option values into these toggles, so
        /// changes made elsewhere show up; offline progress is refreshed through
        /// OnOptionsPropertyChanged instead.
        /// </summary>
        private void OnTickCompleted()
        {
            ThemeToggle.UpdateToggle();
            GraphQualityToggle.UpdateToggle();
            AccelerationPlacementToggle.UpdateToggle();
            SoundToggle.UpdateToggle();
            MusicToggle.UpdateToggle();
        }

        private void OnGameServicesSignedInOut(object sender, EventArgs e)
        {
            UpdateSignInButton();
        }

        /// <summary>
        /// Shows the error text passed in by the game services in an information popup that carries
        /// the leaderboard title.
        /// </summary>
        private async void OnGameServicesSignInFailed(string error)
        {
            var popup = GenericPopup.CreateInformation(_app, Localization.Get("SettingsPopupLeader"), error);
            await Popup.TryPush(Navigation, popup);
        }

        private void UpdateSignInButton()
        {
            // The sign-in state is read on the calling thread before posting, so the label shows
            // the state at the time of the call.
            var isSignedIn = AppServices.Instance.GameServices.IsSignedIn;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (isSignedIn)
                {
                    SignInButton.Text = Localization.Get("SettingsPopupSignOutB");
                }
                else
                {
                    SignInButton.Text = Localization.Get("SettingsPopupSignInB");
                }
            });
        }

        private async Task OnLanguagesClicked()
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new LanguagePopup(_app, false));
        }

        private async void OnStatisticsClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new StatisticsPopup(_app));
        }

        private async void OnStoryChaptersClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new StoryChaptersPopup(_app));
        }

        private async void OnInstructionsClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new InstructionsPopup(InstructionsPopup.Type.Full));
        }

        /// <summary>
        /// The sign-in check and score submission run on the game thread, and showing the
        /// leaderboard or an error runs on the main thread; one message covers a failed
        /// ShowLeaderboard call and a different one covers not being signed in.
        /// </summary>
        protected void OnLeaderboardClicked(object sender, EventArgs e)
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                // Submit the leaderboard needs to be performed in the game thread.
                if (AppServices.Instance.GameServices.IsSignedIn)
                {
                    _app.SubmitScoreToLeaderboard();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!AppServices.Instance.GameServices.ShowLeaderboard())
                        {
                            Popup.TryPush(Navigation, GenericPopup.CreateInformation(
                                _app, Localization.Get("SettingsPopupLeader"), Localization.Get("SettingsPopupLeaderErr1")));
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Popup.TryPush(Navigation, GenericPopup.CreateInformation(
                            _app, Localization.Get("SettingsPopupLeader"), Localization.Get("SettingsPopupLeaderErr2")));
                    });
                }
            });
        }

        /// <summary>
        /// One button both signs in and signs out, depending on the current state; the label then
        /// changes through the OnSignedIn and OnSignedOut subscriptions, not here.
        /// </summary>
        private void OnSignInClicked(object sender, EventArgs e)
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                if (AppServices.Instance.GameServices.IsSignedIn)
                {
                    AppServices.Instance.GameServices.SignOut();
                }
                else
                {
                    AppServices.Instance.GameServices.SignIn();
                }
            });
        }

        private async void OnPrivacyPolicyClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // The achievement flag is set on the game thread, and the browser opens without
            // waiting for that to finish.
            _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Achievements.FlagOpenPrivacyPolicy = true);
            await Browser.OpenAsync("https://studio.example/exponentialidle/privacypolicy.html");
        }

        private async void OnJoinDiscordClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Browser.OpenAsync("https://discord.gg/S9UheTC");
        }

        private async void OnWikiClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Browser.OpenAsync("https://exponential-idle.fandom.com/wiki/Exponential_Idle_Wiki");
        }

        private async void OnDonateClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new DonatePopup(_app));
        }

        /// <summary>
        /// Rating is handed to the platform's IAppRating implementation, which is looked up from
        /// DependencyService.
        /// </summary>
        private void OnRateClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            DependencyService.Get<IAppRating>().RateApp();
        }

        private async void OnRedditClicked(object sender, EventArgs e) 
        {
            AppServices.Instance.Sound.PlayClick();
            await Browser.OpenAsync("https://www.reddit.com/r/ExponentialIdle/");
        }

        private async void OnWhatsNewClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new WhatsNewPopup(_app, null));
        }

        private async void OnImportExportClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new ImportExportPopup(_app));
        }

        /// <summary>
        /// The reset runs only from the confirmation popup's first button: ResetAndSave runs first,
        /// and then every popup is closed so none of them shows state from before the reset.
        /// </summary>
        private async void OnResetAllClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            var popup = new GenericPopup(_app)
            {
                Title = Localization.Get("SettingsPopupReset"),
                Message1 = Localization.Get("SettingsPopupResetMsg"),
                Message2 = Localization.Get("GenPopupContinue"),
                Button1Label = Localization.Get("GenPopupYes"),
                Button2Label = Localization.Get("GenPopupNo"),
                Button1ActionAsync = async () =>
                {
                    _app.ResetAndSave();

                    // Close all popups
                    await Popup.PopAllAsync(Navigation);
                }
            };
            await Popup.TryPush(Navigation, popup);
        }

        /// <summary>
        /// This is reachable only when Beta was true at construction time, because the button is
        /// hidden otherwise.
        /// </summary>
        private async void OnBetaTestingToolsClicked(object sender, EventArgs e)
        {
            await Popup.TryPush(Navigation, new BetaTestingPopup(_app));
        }
    }
}
