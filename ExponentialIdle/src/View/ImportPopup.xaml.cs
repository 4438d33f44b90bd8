/*
 * Previews a pasted save string and lets the user import it, with or without offline progress. The
 * constructor deserializes the string into fresh model objects that are separate from the running
 * game, and uses them to fill a two-column statistics grid. It also flags a save whose closed time
 * lies in the future, which blocks the import with progress. Both import buttons go through
 * Import, which asks for confirmation when the save has offline progress disabled. ImportState
 * then loads the session on the game thread, saves it while keeping the imported closed time, and
 * shows a success popup; closing that popup catches the game up or resumes it.
 */
using ExponentialIdle.Controller;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPopup : PopupContentView
    {
        // Fields.
        private App _app;
        /// <summary>
        /// Raw save string, parsed again in CreateStatistics, in IsOfflineProgressDisabled and by
        /// App.LoadSession during import.
        /// </summary>
        private string _stateString;
        /// <summary>
        /// Optional callback, run first in ImportState before any session change; null is allowed.
        /// </summary>
        private System.Action _onPreImport;
        /// <summary>
        /// Set by CreateStatistics when the save's closed time is later than now; Import then
        /// ignores requests to import with progress.
        /// </summary>
        private bool _disableImportWithProgress;

        // Constructors.
        public ImportPopup(App app, string stateString, System.Action onPreImport)
        {
            _app = app;
            _stateString = stateString;
            _onPreImport = onPreImport;

            InitializeComponent();
            Title = Localization.Get("ImpExpPopupImportTitle");

            // Must follow InitializeComponent, because AddStatistics writes into StatisticsGrid
            // and reads styles from Resources.
            CreateStatistics();
        }

        // Private methods.
        private async void OnImportClicked(object sender, System.EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            await Import(true);
        }

        private async void OnImportWithoutProgressClicked(object sender, System.EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            await Import(false);
        }

        private async void OnCancelClicked(object sender, System.EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            await Popup.PopAsync(Navigation);
        }

        private void CreateStatistics()
        {
            // The objects below exist only to read values for display; the live game state is not
            // touched here.
            var serializer = new Serializer(_stateString, true);

            var function = new Function();
            var prestigeCurrency = new PrestigeCurrency();
            var session = new Session();
            var statistics = new Statistics(function);
            var students = new Students();

            // The session is initialised with the app's expression context before its Deserialize
            // call.
            session.Init(_app.CreateExpressionContext);

            serializer.Deserialize(function);
            serializer.Deserialize(prestigeCurrency);
            serializer.Deserialize(session);
            serializer.Deserialize(statistics);
            serializer.Deserialize(students);

            // The last argument shifts the value label vertically: -1 for the currency rows and 0
            // for the prestige-type rows.
            AddStatistics("\\(f(t)\\):", "\\$\\(" + function.Value.ToString(4) + "\\)", -1);
            AddStatistics(Localization.Format(Localization.Get("ImportPopupStatLifetimeF"), "\\(f(t)\\)"), "\\$\\(" + statistics.LifetimeCumulativeFunctionValue.ToString(4) + "\\)", -1);
            // The μ, ψ and σ rows appear only when the matching prestige, supremacy or graduation
            // count is above zero.
            if (statistics.PrestigeCount > 0) AddStatistics("\\(\\mu\\):", "\\(" + prestigeCurrency.Prestige.ToString(2, 1, BigNumber.ToStringRoundingRule.Nearest) + "\\)", 0);
            if (statistics.SupremacyCount > 0) AddStatistics("\\(\\psi\\):", "\\(" + prestigeCurrency.Supremacy.ToString() + "\\)", 0);
            if (statistics.GraduationCount > 0) AddStatistics("\\(\\sigma\\):", "\\(" + students.Amount.ToString(0) + "\\)", 0);
            // A future closed time gives a negative span. For example, -1 day -2 hours has Days -1
            // and Hours -2, so negating each part gives positive numbers for the "later" message.
            var timeDiff = System.DateTime.UtcNow - session.SessionClosedTime;
            var timeDiffString = string.Empty;
            if (timeDiff.TotalSeconds < 0)
            {
                FutureLabel.IsVisible = true;
                // Only dims the button; its clicks still reach Import, which returns early.
                ImportButton.Opacity = 0.5;
                _disableImportWithProgress = true;
                timeDiffString = Localization.Format(Localization.Get("ImportPopupImportTimeLater"), -timeDiff.Days, -timeDiff.Hours, -timeDiff.Minutes, -timeDiff.Seconds);
            }
            else
            {
                timeDiffString = Localization.Format(Localization.Get("ImportPopupImportTimeAgo"), timeDiff.Days, timeDiff.Hours, timeDiff.Minutes, timeDiff.Seconds);
            }
            AddStatistics(Localization.Get("ImportPopupStatTime"), timeDiffString, 2);
        }

        private void AddStatistics(string name, string value, int valueTranslationY = 0)
        {
            // Need to offset colon for RTL text.
            if (Localization.ActiveLanguage.IsRTL && name[name.Length - 1] == ':')
            {
                // An RTL name such as "\\(\\mu\\):" becomes ":\\(\\mu\\)". The check indexes the
                // last character, so name must not be empty.
                name = ":" + name.Substring(0, name.Length - 1);
            }
            var nameLabel = new CSharpMath.Forms.TextView()
            {
                Style = Resources["StatsTypeLabel"] as Style,
                LaTeX = name,
            };
            var valueLabel = new CSharpMath.Forms.TextView()
            {
                Style = Resources["StatsValueLabel"] as Style,
                LaTeX = value,
                TranslationY = valueTranslationY,
            };

            // The row count before adding becomes the new row's index, so each call appends one
            // row, 20 units times the UI scale, below the previous ones.
            var rowIndex = StatisticsGrid.RowDefinitions.Count;
            StatisticsGrid.RowDefinitions.Add(new RowDefinition() { Height = 20 * AppServices.Instance.UI.Scale });
            StatisticsGrid.Children.Add(nameLabel, 0, rowIndex);
            StatisticsGrid.Children.Add(valueLabel, 1, rowIndex);
        }

        private async System.Threading.Tasks.Task Import(bool offlineProgress)
        {
            if (_disableImportWithProgress && offlineProgress)
            {
                return;
            }

            // Confirmation is needed only for a progress import of a save whose mode is Disabled;
            // confirming then runs ImportState with progress.
            if (offlineProgress && IsOfflineProgressDisabled())
            {
                // Ask confirmation to the user.
                var popup = GenericPopup.CreateConfirmation(_app);
                popup.Title = Localization.Get("ImportPopupImportOffProgTitle");
                popup.Message1 = Localization.Get("ImportPopupImportOffProgMsg");
                popup.Button1ActionAsync = () => ImportState(offlineProgress);
                await Popup.TryPush(Navigation, popup);
            }
            else
            {
                // Import.
                await ImportState(offlineProgress);
            }
        }

        private async System.Threading.Tasks.Task ImportState(bool offlineProgress)
        {
            try
            {
                _onPreImport?.Invoke();
                AppUI.Instance.ImportSleep();
                // The session is loaded inside SynchronizeWithGameThread, so the load is
                // coordinated with the game thread rather than running directly on the UI thread.
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.LoadSession(_stateString, true, false));

                // Keep the closed time of the imported session.
                var sessionClosedTime = _app.Session.SessionClosedTime;
                // The closed time is captured before SaveSession and written back afterwards, so
                // the imported value is kept after the save.
                AppUI.Instance.SaveSession();
                _app.Session.SessionClosedTime = sessionClosedTime;

                var popup = GenericPopup.CreateInformation(_app, Localization.Get("ImpExpPopupImportTitle"), Localization.Get("ImpExpPopupImpSuccMsg"));
                // Runs once the success popup disappears: it removes all popups, then either sets
                // offline progress to Enabled and catches up, or simply resumes.
                popup.DisappearingActionAsync = async () =>
                {
                    await Popup.PopAllAsync(Navigation);
                    if (offlineProgress)
                    {
                        // Importing with progress sets the mode to Enabled even when the save
                        // had it Disabled; that is what the confirmation warns about.
                        _app.TimeUpdater.SynchronizeWithGameThread(() => { _app.Options.OfflineProgressMode = Options.OfflineProgressModes.Enabled; return _app.Options.OfflineProgressMode; });
                        AppUI.Instance.ImportCatchup();
                    }
                    else
                    {
                        AppUI.Instance.ImportResume();
                    }
                };
                await Popup.TryPush(Navigation, popup);
            }
            catch (System.Exception)
            {
                // Any exception from the callback, loading or saving shows the "not valid" message
                // instead of the success popup.
                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("ImpExpPopupImportTitle"), Localization.Get("ImpExpPopupNotValidMsg")));
            }
        }

        private bool IsOfflineProgressDisabled()
        {
            // Reads only the Options section of the save, so that the mode can be checked without
            // loading the whole session.
            var serializer = new Serializer(_stateString, true);
            var options = new Options();
            serializer.Deserialize(options);
            return options.OfflineProgressMode == Options.OfflineProgressModes.Disabled;
        }
    }
}
