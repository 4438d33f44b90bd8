/*
 * Shows the game's statistics as a list of description/value rows bound to the Entries layout. On
 * appearing it subscribes to tick completion and builds the rows through the time updater's
 * game-thread synchronization; rows for supremacy and graduation are built only when those counts
 * are above zero. Rows whose values change keep a field reference, start empty and are refilled by
 * UpdateEntries after every tick, while the other rows get their value once at creation.
 * UpdateEntries reads the values into locals on the calling thread and posts the row assignments
 * to the main thread. Disappearing removes the tick subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPopup : PopupContentView
    {
        /// <summary>
        /// Source of every statistic shown, and of the time updater whose tick event drives the
        /// refresh.
        /// </summary>
        private readonly App _app;

        /// <summary>
        /// One displayed row. Both properties are set through the inherited SetField, and
        /// UpdateEntries replaces Value after each tick.
        /// </summary>
        private class Entry : NotifyPropertyChangedBase
        {
            private string _description;
            private string _value;

            #region Properties
            /// <summary>
            /// The description of the statistic.
            /// </summary>
            public string Description
            {
                get { return _description; }
                set { SetField(ref _description, value); }
            }

            /// <summary>
            /// Usually math text wrapped by ToMathString; the time rows instead hold the localized
            /// day/hour/minute/second text.
            /// </summary>
            public string Value
            {
                get { return _value; }
                set { SetField(ref _value, value); }
            }
            #endregion

            #region Constructor
            public Entry() { }
            #endregion
        }

        /// <summary>
        /// Display order is insertion order, so the sequence of CreateEntry calls decides the row
        /// order on screen.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// Rows refreshed each tick. The supremacy and graduation fields stay null when their rows
        /// were not built, and SetEntry skips them.
        /// </summary>
        private Entry _tickCountEntry;
        private Entry _prestigeCountEntry;
        private Entry _supremacyCountEntry;
        private Entry _graduationCountEntry;

        private Entry _cumulativeFunctionValueEntry;
        private Entry _lifetimeFunctionValueEntry;
        private Entry _supremacyFunctionValueEntry;
        private Entry _graduationFunctionValueEntry;
        private Entry _variableYEntry;
        private Entry _maxDtEntry;
        private Entry _tickStarChanceEntry;
        private Entry _tapStarsEntry;
        private Entry _tickStarsEntry;
        private Entry _achievementStarsEntry;
        private Entry _totalStarsEntry;
        private Entry _achievementsEntry;
        private Entry _storyChaptersEntry;
        private Entry _automationRateEntry;

        /// <summary>
        /// Time rows, each filled from a seconds count or, for overall time, from the installation
        /// time.
        /// </summary>
        private Entry _timeSinceLastPrestigeEntry;
        private Entry _timeSinceLastSupremacyEntry;
        private Entry _timeSinceLastGraduationEntry;
        private Entry _inGameTimePlayedEntry;
        private Entry _currentGameTimeEntry;
        private Entry _overallTimePlayedEntry;

        #region Constructor
        /// <summary>
        /// The title is localized once here; the rows are only built when the popup appears.
        /// </summary>
        public StatisticsPopup(App app)
        {
            _app = app;
            InitializeComponent();
            Title = Localization.Get("StatsPopupTitle");
        }
        #endregion

        #region Page Overrides
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing before the rows exist is harmless: a tick that arrives first finds null
            // fields, which SetEntry ignores.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;

            CreateEntries();
            // The rows are added before binding because a List<T> raises no change events, so rows
            // added after this call would not appear.
            BindableLayout.SetItemsSource(Entries, _entries);
        }

        public override void OnDisappearing()
        {
            // Stops the per-tick refresh while the popup is hidden.
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            base.OnDisappearing();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs once for each completed tick and refreshes all dynamic rows.
        /// </summary>
        private void OnTickCompleted()
        {
            UpdateEntries();
        }
        #endregion

        #region Entries
        private void CreateEntries()
        {
            // All reads for the static rows and the display conditions happen inside this
            // synchronized callback.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                // The conditions are checked once per build, so a first supremacy or graduation
                // while the popup is open adds no rows until it is built again.
                var shouldDisplaySupremacy = _app.Statistics.SupremacyCount > 0;
                var shouldDisplayGraduation = _app.Statistics.GraduationCount > 0;

                // A string value makes a static row; the ref overload makes a row that
                // UpdateEntries refills.
                CreateEntry(Localization.Get("StatsPopupStatEqTap"),  ToMathString(_app.Statistics.EquationTapCount.ToString()));
                CreateEntry(Localization.Get("StatsPopupStatTickCount"), ref _tickCountEntry);
                CreateEntry(Localization.Get("StatsPopupStatPCount"), ref _prestigeCountEntry);
                if (shouldDisplaySupremacy)
                {
                    CreateEntry(Localization.Get("StatsPopupStatSCount"), ref _supremacyCountEntry);
                }
                if (shouldDisplayGraduation)
                {
                    CreateEntry(Localization.Get("StatsPopupStatGCount"), ref _graduationCountEntry);
                }
                // The localized description gets the math text \(f(t)\) substituted in.
                CreateEntry(Localization.Format(Localization.Get("StatsPopupStatCumulF"), $"\\(f(t)\\)"), ref _cumulativeFunctionValueEntry);
                if (shouldDisplaySupremacy)
                {
                    CreateEntry(Localization.Format(Localization.Get("StatsPopupStatSupF"), $"\\(f(t)\\)"), ref _supremacyFunctionValueEntry);
                }
                if (shouldDisplayGraduation)
                {
                    CreateEntry(Localization.Format(Localization.Get("MathExpGraduationF"), $"\\(f(t)\\)"), ref _graduationFunctionValueEntry);
                }
                CreateEntry(Localization.Format(Localization.Get("StatsPopupStatLifeF"), $"\\(f(t)\\)"), ref _lifetimeFunctionValueEntry);
                CreateEntry(Localization.Format(Localization.Get("StatsPopupStatValueY"), $"\\(y\\)"), ref _variableYEntry);
                CreateEntry(Localization.Format(Localization.Get("StatsPopupStatMax"), $"\\(dt\\)"), ref _maxDtEntry);
                // Shows \infty when the prestige infinity equals Prestige.FourthInfinity;
                // otherwise it shows the number itself.
                CreateEntry(Localization.Get("StatsPopupStatInf"), ToMathString(_app.Prestige.Infinity == Prestige.FourthInfinity ? "\\infty" : _app.Prestige.Infinity.ToString()));
                // Tap chance as a percentage with format 0.00#, e.g. probability 0.0123 gives
                // "1.23", and 0.12345 gives "12.345". The percent sign is written as \% for the
                // math text.
                CreateEntry(Localization.Get("StatsPopupStatTapChance"), ToMathString($"{_app.Stars.GetEffectiveProbability(1, 1) * 100:0.00#}" + "\\%"));
                CreateEntry(Localization.Get("StatsPopupStatTickChange"), ref _tickStarChanceEntry);
                CreateEntry(Localization.Get("StatsPopupStatTapStars"), ref _tapStarsEntry);
                CreateEntry(Localization.Get("StatsPopupStatTickStars"), ref _tickStarsEntry);
                CreateEntry(Localization.Get("StatsPopupStatGameStars"), ToMathString(_app.Stars.MinigameAmount.ToString(0)));
                CreateEntry(Localization.Get("StatsPopupStatAchievStars"), ref _achievementStarsEntry);
                CreateEntry(Localization.Get("StatsPopupStatTotalStars"), ref _totalStarsEntry);
                CreateEntry(Localization.Get("StatsPopupStatSpentStars"), ToMathString((_app.Stars.UsedAmount + _app.Stars.PermanentUsedAmount).ToString(0)));
                CreateEntry(Localization.Get("StatsPopupStatAchiev"), ref _achievementsEntry);
                CreateEntry(Localization.Get("StatsPopupStatStory"), ref _storyChaptersEntry);
                CreateEntry(Localization.Get("StatsPopupStatReward"), ToMathString(_app.Statistics.AdWatchedCount.ToString()));
                CreateEntry(Localization.Get("StatsPopupStatAutoRate"), ref _automationRateEntry);

                CreateEntry(Localization.Get("StatsPopupStatTimeP"), ref _timeSinceLastPrestigeEntry);
                if (shouldDisplaySupremacy)
                {
                    CreateEntry(Localization.Get("StatsPopupStatTimeS"), ref _timeSinceLastSupremacyEntry);
                }
                if (shouldDisplayGraduation)
                {
                    CreateEntry(Localization.Get("StatsPopupStatTimeG"), ref _timeSinceLastGraduationEntry);
                }
                CreateEntry(Localization.Get("StatsPopupStatTimeOnline"), ref _inGameTimePlayedEntry);
                CreateEntry(Localization.Get("StatsPopupStatTimeGame"), ref _currentGameTimeEntry);
                CreateEntry( Localization.Get("StatsPopupStatTimeTotal"), ref _overallTimePlayedEntry);
                // Fills the dynamic rows right away so they are not blank until the next tick.
                UpdateEntries();
            });
        }

        /// <summary>
        /// Appends the row and returns it through Last(), which is the item just added.
        /// </summary>
        Entry CreateEntry(string description, string value)
        {
            _entries.Add(new Entry
            {
                Description = description,
                Value = value
            });

            return _entries.Last();
        }

        /// <summary>
        /// Stores the new row in the caller's field with an empty value until UpdateEntries sets
        /// it.
        /// </summary>
        void CreateEntry(string description, ref Entry entry)
        {
            entry = CreateEntry(description, "");
        }

        /// <summary>
        /// Every value is captured into a local before the main-thread post, so the strings are
        /// built from one snapshot taken on the calling thread.
        /// </summary>
        void UpdateEntries()
        {
            var tickCount = _app.Statistics.TickCount;
            var prestigeCount = _app.Statistics.PrestigeCount;
            var supremacyCount = _app.Statistics.SupremacyCount;
            var graduationCount = _app.Statistics.GraduationCount;
            var cumulativeFunctionValue = _app.Function.CumulativeValue;
            var supremacyFunctionValue = _app.Statistics.SupremacyCumulativeFunctionValue;
            var graduationFunctionValue = _app.Statistics.GraduationCumulativeFunctionValue;
            var lifeTimeCumulativeFunctionValue = _app.Statistics.LifetimeCumulativeFunctionValue;
            // The value of y comes from the variable at index 1 in VariableList, composed with
            // arguments null and 0.
            var variableY = _app.Variables.VariableList[1].Compose(null, 0);
            var maxDt = _app.Statistics.MaxBaseDt;
            // Tick star chance uses the arguments 0.1 and the current effective time delta as a
            // double, formatted like the tap chance.
            var tickStarChance = $"{(_app.Stars.GetEffectiveProbability(.1, _app.Time.EffectiveDelta.ToDouble()) * 100):0.00#}" + "\\%";
            var tapStars = _app.Stars.TapAmount;
            var tickStars = _app.Stars.TickAmount;
            var achievementStars = _app.Stars.AchievementAmount;
            var totalStarAmount = _app.Stars.Amount;
            // Only active achievements count, so an unlocked but inactive one is left out of both
            // the completed count and the total.
            var achievementCompleted = _app.Achievements.AchievementList.Sum((achievement) => achievement.IsUnlocked && achievement.IsActive ? 1 : 0);
            var achievementTotal = _app.Achievements.AchievementList.Sum(achievement => achievement.IsActive ? 1 : 0);
            // Completed story chapters are the unlocked ones, out of every chapter in the list.
            var storyCompleted = _app.Story.ChapterList.Sum((chapter) => chapter.IsUnlocked ? 1 : 0);
            var storyTotal = _app.Story.ChapterList.Count;
            var automationRate = _app.Automation.Rate;

            var timeSinceLastPrestige = _app.Statistics.RealElapsedTimeSinceLastPrestige;
            var timeSinceLastSupremacy = _app.Statistics.RealElapsedTimeSinceLastSupremacy;
            var timeSinceLastGraduation = _app.Statistics.RealElapsedTimeSinceLastGraduation;
            var onlineTime = _app.Statistics.RealElapsedOnlineTime;
            var gameTime = _app.Statistics.RealElapsedGameTime;
            var installationTime = _app.Statistics.InstallationTime;

            // The assignments run later on the main thread, so the rows change after this method
            // has already returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetEntry(_tickCountEntry, ToMathString(tickCount.ToString()));
                SetEntry(_prestigeCountEntry, ToMathString(prestigeCount.ToString()));
                SetEntry(_supremacyCountEntry, ToMathString(supremacyCount.ToString()));
                SetEntry(_graduationCountEntry, ToMathString(graduationCount.ToString()));
                SetEntry(_cumulativeFunctionValueEntry, ToMathString(cumulativeFunctionValue.ToString()));
                SetEntry(_supremacyFunctionValueEntry, ToMathString(supremacyFunctionValue.ToString()));
                SetEntry(_graduationFunctionValueEntry, ToMathString(graduationFunctionValue.ToString()));
                SetEntry(_lifetimeFunctionValueEntry, ToMathString(lifeTimeCumulativeFunctionValue.ToString()));
                SetEntry(_variableYEntry, ToMathString(variableY.ToString()));
                SetEntry(_maxDtEntry, ToMathString(maxDt.ToString()));
                SetEntry(_tickStarChanceEntry, ToMathString(tickStarChance));
                SetEntry(_tapStarsEntry, ToMathString(tapStars.ToString(0)));
                SetEntry(_tickStarsEntry, ToMathString(tickStars.ToString(0)));
                SetEntry(_achievementStarsEntry, ToMathString(achievementStars.ToString(0)));
                SetEntry(_totalStarsEntry, ToMathString(totalStarAmount.ToString(0)));
                SetEntry(_achievementsEntry, ToMathString(achievementCompleted.ToString() + "/" + achievementTotal.ToString()));
                SetEntry(_storyChaptersEntry, ToMathString(storyCompleted.ToString() + "/" + storyTotal.ToString()));
                // Shows 1000 divided by the automation rate with one decimal, e.g. rate 250 gives
                // "4.0". Spaces in the localized text become \;\; so the spacing stays visible in
                // the math text.
                SetEntry(_automationRateEntry, ToMathString(Localization.Format(Localization.Get("StatsPopupStatAutoRateValue"), (1000.0 / automationRate).ToString("0.0"))).Replace(" ", "\\;\\; "));
                {
                    // Each time row turns a seconds count into a TimeSpan and passes its days,
                    // hours, minutes and seconds to the same localized format.
                    var ts = TimeFromSeconds(timeSinceLastPrestige);
                    SetEntry(_timeSinceLastPrestigeEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }

                {
                    var ts = TimeFromSeconds(timeSinceLastSupremacy);
                    SetEntry(_timeSinceLastSupremacyEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }

                {
                    var ts = TimeFromSeconds(timeSinceLastGraduation);
                    SetEntry(_timeSinceLastGraduationEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }

                {
                    var ts = TimeFromSeconds(onlineTime);
                    SetEntry(_inGameTimePlayedEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }

                {
                    var ts = TimeFromSeconds(gameTime);
                    SetEntry(_currentGameTimeEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }

                {
                    // Overall time is the wall-clock span from InstallationTime to DateTime.UtcNow
                    // at the moment this block runs on the main thread.
                    var ts = DateTime.UtcNow - installationTime;
                    SetEntry(_overallTimePlayedEntry, Localization.Format(Localization.Get("StatsPopupStatTimeValue"),ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
                }
            });
        }

        /// <summary>
        /// Rows not built for this popup, such as the supremacy rows when the count is zero, are
        /// null and are skipped.
        /// </summary>
        void SetEntry(Entry entry, string value)
        {
            if (entry == null)
            {
                return;
            }

            entry.Value = value;
        }

        /// <summary>
        /// Plays the click sound, then removes this popup from the navigation stack.
        /// </summary>
        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// TimeSpan.FromSeconds throws for NaN or for values beyond the TimeSpan range. Any such
        /// failure shows as zero time, e.g. double.MaxValue gives 0 days 0 hours 0 minutes 0
        /// seconds.
        /// </summary>
        private TimeSpan TimeFromSeconds(double seconds)
        {
            try
            {
                return TimeSpan.FromSeconds(seconds);
            }
            catch(Exception)
            {
                return TimeSpan.FromSeconds(0);
            }
        }
        /// <summary>
        /// Wraps text in \( and \) delimiters, e.g. "42" becomes "\(42\)".
        /// </summary>
        string ToMathString(string value)
        {
            return "\\(" + value + "\\)";
        }
        #endregion
    }
}
