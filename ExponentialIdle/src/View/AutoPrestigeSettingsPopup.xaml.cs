/*
 * A popup lets the player choose how automatic prestige is triggered (by a ratio, an elapsed time
 * or a math expression) and edit the threshold for that mode. Each entry's completion handler
 * parses the text and writes the new value into the automation settings inside
 * SynchronizeWithGameThread. Rejected input instead restores the fields from the stored settings
 * and pushes a warning popup. While the popup is shown it listens to TickCompleted, refreshes the
 * live value for the active mode on the main thread, and rebuilds the layout when the mode
 * changes. A focus flag blocks mode switches, closing and entry overwrites while the user is
 * typing.
 */
using CSharpMath.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPrestigeSettingsPopup : PopupContentView
    {
        private App _app;
        /// <summary>
        /// Set when an entry gains focus and cleared 200 ms after that entry's completion handler
        /// finishes; while true, tick refreshes leave entry text alone, toggle changes are ignored
        /// and CanClose returns false.
        /// </summary>
        private bool _isInputFocused;
        /// <summary>
        /// Last mode seen by UpdateModeProperty; when the current mode differs from it, the toggle
        /// and layout are rebuilt.
        /// </summary>
        private Automation.PrestigeModes _previousMode;

        public AutoPrestigeSettingsPopup(App app)
        {
            _app = app;
            _previousMode = _app.Automation.PrestigeMode;

            InitializeComponent();

            Title = Localization.Get("AutoPrestigeTitle");
            RatioLabel.Text = Localization.Format(Localization.Get("AutoPrestigeRatioLabel"), "db/b");

            // The setter is ignored while an entry has focus, so UpdateLayout cannot replace the
            // entry texts or swap the visible layout mid-edit.
            ModeToggle.Init(_app, Localization.Get("AutoPrestModeTitle"), "AutoPrestMode", () =>
            {
                return _app.Automation.PrestigeMode;
            },
            v =>
            {
                if (!_isInputFocused)
                {
                    _app.Automation.PrestigeMode = v;
                    UpdateLayout();
                }
            });

            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                UpdateLayout();
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The tick handler is attached only while the popup is visible and is detached in
            // OnDisappearing.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
        }

        public override void OnDisappearing()
        {
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;

            base.OnDisappearing();
        }

        private void OnInputFocused(object sender, EventArgs e)
        {
            _isInputFocused = true;
            CloseWhenBackgroundIsClicked = false;
        }

        private async Task OnInputUnfocused()
        {
            // For 200 ms after an entry completes, the popup still refuses to close and ignores
            // background clicks.
            await Task.Delay(200);

            _isInputFocused = false;
            CloseWhenBackgroundIsClicked = true;
        }

        public override bool CanClose()
        {
            return !_isInputFocused;
        }

        private void OnTickCompleted()
        {
            UpdateModeProperty();
        }

        private async void OnRatioCompleted(object sender, EventArgs e)
        {
            var ratioString = RatioEntry.Text;
            var ratio = BigNumber.From(ratioString);

            // Anything below 0.1 is rejected, so 0.05 fails and 0.1 is accepted; UpdateLayout puts
            // the stored ratio string back into the entry.
            if (ratio < BigNumber.From(0.1))
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    UpdateLayout();
                    _app.Achievements.FlagAutoPrestigeRatioLessThanOne = true;
                });

                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("AutoPrestigeRatioWarnTitle"), Localization.Get("AutoPrestigeRatioWarnMsg")));
            }
            else
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    // Only an exact ratio of 300 sets this flag.
                    if (ratio == BigNumber.From(300))
                    {
                        _app.Achievements.FlagThisIsSparta = true;
                    }

                    _app.Automation.PrestigeRatio = ratio;
                    // The raw text is kept alongside the parsed value so that UpdateLayout shows
                    // the text as the user typed it.
                    _app.Automation.PrestigeRatioString = ratioString;
                });
            }

            await OnInputUnfocused();
        }

        private async void OnTimeCompleted(object sender, EventArgs e)
        {
            // Time must parse and be at least 30 seconds: "2:05" gives 125 and is stored, while
            // "0:20" gives 20 and is rejected.
            if (StringToSeconds(TimeEntry.Text, out var time) && time >= 30)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    _app.Automation.PrestigeTime = time;
                });
            }
            else
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    UpdateLayout();
                });

                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("AutoPrestigeTimeWarnTitle"), Localization.Get("AutoPrestigeTimeWarnMsg")));
            }

            await OnInputUnfocused();
        }

        private async void OnMathExpressionCompleted(object sender, EventArgs e)
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                // The expression is stored without validation here; any error later shows up
                // through PrestigeExpression.Exception in UpdateModeProperty.
                _app.Automation.PrestigeExpression.ExpressionString = MathExpressionEntry.Text;
            });

            await OnInputUnfocused();
        }

        private async void OnMathExpressionInfoTouched(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.TryPush(Navigation, new MathExpressionInfoPopup(_app, _app.Session.PrestigeTestExpression));
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            // Closing is ignored while an entry has focus.
            if (!_isInputFocused)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.PopAsync(Navigation);
            }
        }

        #region Update

        /// <summary>
        /// Copies all three stored settings into their entries and shows only the layout for the
        /// current mode.
        /// </summary>
        private void UpdateLayout()
        {
            RatioEntry.Text = _app.Automation.PrestigeRatioString;
            TimeEntry.Text = SecondsToString(_app.Automation.PrestigeTime);
            MathExpressionEntry.Text = _app.Automation.PrestigeExpression.ExpressionString;

            var mode = _app.Automation.PrestigeMode;
            RatioLayout.IsVisible = mode == Automation.PrestigeModes.Ratio;
            TimeLayout.IsVisible = mode == Automation.PrestigeModes.Time;
            MathExpressionLayout.IsVisible = mode == Automation.PrestigeModes.MathExpression;
        }

        private void UpdateModeProperty()
        {
            // Values are read on the ticking thread, and only the UI writes are marshalled to the
            // main thread.
            var mode = _app.Automation.PrestigeMode;
            var ratio = _app.Prestige.GetDeltaBRatio();
            var time = _app.Statistics.RealElapsedTimeSinceLastPrestige;
            var expressionException = _app.Automation.PrestigeExpression.Exception;

            Device.BeginInvokeOnMainThread(() =>
            {
                switch (mode)
                {
                    case Automation.PrestigeModes.Ratio:
                        RatioValue.LaTeX = Localization.Format(Localization.Get("AutoPrestigeTimeCurrR"), ratio.ToString());
                        if (!_isInputFocused)
                        {
                            RatioEntry.Text = _app.Automation.PrestigeRatioString;
                        }

                        break;

                    case Automation.PrestigeModes.Time:
                        TimeValue.LaTeX = Localization.Format(Localization.Get("AutoPrestigeTimeCurrT"), SecondsToString((long)time));
                        if (!_isInputFocused)
                        {
                            TimeEntry.Text = SecondsToString(_app.Automation.PrestigeTime);
                        }

                        break;

                    default:
                        // BigNumberException errors are not displayed; any other error message is
                        // escaped and wrapped in \text{} for the LaTeX view.
                        if (expressionException != null && !(expressionException is BigNumber.BigNumberException))
                        {
                            MathExpressionException.LaTeX = @"\text{" + LatexUtils.Escape(expressionException.Message) + "}";
                            MathExpressionException.IsVisible = true;
                        }
                        else
                        {
                            MathExpressionException.IsVisible = false;
                        }
                        if (!_isInputFocused)
                        {
                            MathExpressionEntry.Text = _app.Automation.PrestigeExpression.ExpressionString;
                        }

                        break;
                }

                // A mode change that did not come through this toggle is detected here; the toggle
                // is refreshed, the layout is rebuilt through _app.Sync, and the new mode is
                // remembered so this runs once per change.
                if (mode != _previousMode)
                {
                    ModeToggle.UpdateToggle();
                    _app.Sync(() =>
                    {
                        UpdateLayout();
                    });
                    _previousMode = mode;
                }
            });
        }

        private string SecondsToString(long seconds)
        {
            // Formats as minutes:seconds with at least two digits each, so 125 gives "02:05".
            // Minutes are not folded into hours, so 3725 gives "62:05".
            return (seconds / 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
        }

        private bool StringToSeconds(string text, out long seconds)
        {
            long weight = 1;
            seconds = 0;

            // Parts are read right to left, each weighted by a further factor of 60, so "1:02:03"
            // gives 3 + 2·60 + 1·3600 = 3723. Parts are not range-checked, so "1:90" gives 150.
            foreach (string t in text.Split(':').Reverse())
            {
                if (long.TryParse(t, out var s))
                {
                    seconds += s * weight;
                    weight *= 60;
                }
                else
                {
                    // Any part that fails to parse rejects the whole text, including the empty
                    // part left by "5:".
                    return false;
                }
            }

            return true;
        }
        #endregion Update
    }
}
