/*
 * Lets the player choose the game language and, when asked, also shows music and sound switches
 * alongside the time and date format switches. The constructor records which language was active
 * when the popup opened. OnAppearing builds a view model for each active language on a background
 * task, then fills the list and shows it on the main thread. Touching a language switches
 * localization at once, resets the time and date formats to that language's defaults and rebuilds
 * the toggles so their labels follow. On close, a changed language or a forced restart restarts
 * the app; otherwise the popup is simply popped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePopup : PopupContentView
    {
        App _app;
        /// <summary>
        /// Snapshot that OnCloseClicked compares against to tell whether the language changed while
        /// the popup was open.
        /// </summary>
        string _initialLanguageCode;
        /// <summary>
        /// Appended to in OnAppearing, then bound as the collection's ItemsSource.
        /// </summary>
        List<LanguageViewModel> _languageViewModels = new List<LanguageViewModel>();
        public bool _forceRestart;

        public LanguagePopup(App app, bool forceRestart = false, bool showMusicSound = false)
        {
            _app = app;

            InitializeComponent();

            _initialLanguageCode = Localization.ActiveLanguage.Code;
            _forceRestart = forceRestart;

            // Base size 16 scaled by the UI font scale, so a scale of 1.25 gives 20.
            double labelFontSize = 16.0 * AppServices.Instance.UI.FontScale;

            NoteLabel1.FontSize = labelFontSize;
            NoteLabel2.FontSize = labelFontSize;
            NoteLabel3.FontSize = labelFontSize;

            // Background taps, the back button and the X cannot close the popup, so CloseButton,
            // shown only after loading, is the way out and always runs OnCloseClicked.
            CloseWhenBackgroundIsClicked = false;
            DisableOnBackButtonPressed = true;
            IsXButtonVisible = false;

            MusicSound.IsVisible = showMusicSound;
        }

        public override void OnAppearing()
        {
            // View models are built off the UI thread; controls are touched only inside
            // BeginInvokeOnMainThread below.
            Task.Factory.StartNew(() =>
            {
                foreach(var language in Localization.Languages)
                {
                    if (language.Value.IsActive)
                    {
                        LanguageViewModel model = new LanguageViewModel(language.Value);
                        // C# gives each foreach iteration its own variable, so each command
                        // targets its own language.
                        model.TouchCommand = new Command(() =>
                        {
                            OnTouched(language.Value);
                        });
                        _languageViewModels.Add(model);
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateToggles();
                    UpdateLanguageSelection();

                    LanguageCollection.ItemsSource = _languageViewModels;
                    LanguageLayout.IsVisible = true;
                    LoadingLayout.IsVisible = false;
                    CloseButton.IsVisible = true;

                    // Each row gets a fixed 70 units, so 5 languages give 350.
                    LanguageCollection.HeightRequest = 70 * _languageViewModels.Count;
                    LanguageFrame.HeightRequest = 70 * _languageViewModels.Count;
                });
            });
        }

        void OnTouched(Localization.Language language)
        {
            AppServices.Instance.Sound.PlayClick();

            // The language is set first so UpdateToggles below fetches titles in the new language.
            // The formats are then overwritten with the language's defaults, replacing any earlier
            // choice.
            Localization.SetLanguage(language.Code);

            Localization.SetTimeFormat(language.DefaultTimeFormat);
            Localization.SetDateFormat(language.DefaultDateFormat);

            UpdateLanguageSelection();
            AppUI.Instance.UpdateLocalization();
            UpdateToggles();
        }

        void UpdateLanguageSelection()
        {
            foreach(var languageModel in _languageViewModels)
            {
                // A model is selected only when its code matches the active language.
                languageModel.Selected = languageModel.Language.Code == Localization.ActiveLanguage.Code;
            }
        }

        void UpdateToggles()
        {
            // Titles are looked up on each call, so running this again after a language change
            // relabels the toggles. Each toggle gets a getter and a setter closure.
            TimeToggle.Init<Localization.TimeFormat>(_app, Localization.Get("LocaleTimeFormat"), "TimeFormat", 
                () =>
                {
                    return Localization.GetTimeFormat();
                },
                (v) =>
                {
                    Localization.SetTimeFormat(v);
                }
            );

            DateToggle.Init<Localization.DateFormat>(_app, Localization.Get("LocaleDateFormat"), "DateFormat",
                () =>
                {
                    return Localization.GetDateFormat();
                },
                (v) =>
                {
                    Localization.SetDateFormat(v);
                }
            );

            MusicToggle.Init(_app, Localization.Get("SettingsPopupToggleMusic"), "Music", 
                () =>
                {
                    return _app.Options.IsMusicEnabled;
                },
                (v) => 
                {
                    // Updates both the stored option and the live sound service.
                    _app.Options.IsMusicEnabled = v;
                    AppServices.Instance.Sound.IsMusicEnabled = v;
                }
            );

            SoundToggle.Init(_app, Localization.Get("SettingsPopupToggleSound"), "Sound", 
                () =>
                {
                    return _app.Options.IsSoundEnabled;
                },
                (v) =>
                {
                    _app.Options.IsSoundEnabled = v;
                    AppServices.Instance.Sound.IsSoundEnabled = v;
                }
            );
        }

        async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            // RestartApp receives false when the restart was forced and true when only the
            // language changed.
            if (_initialLanguageCode != Localization.ActiveLanguage.Code || _forceRestart)
            {
                await AppUI.Instance.InitFonts(true, false);
                await AppUI.Instance.RestartApp(!_forceRestart);
            }
            else
            {
                await Popup.PopAsync(Navigation);
            }
        }
    }
}
