/*
 * Provides a popup for viewing and editing the automatic supremacy settings: a mode toggle, a
 * ratio entry and a math expression entry. Edits are written into the app's automation state on
 * the game thread, and UpdateLayout copies that state back into the entries and shows only the
 * layout for the current mode. While the popup is shown, each completed tick refreshes the
 * displayed ratio or expression error and re-lays out once if the mode changed elsewhere. A focus
 * flag blocks closing, mode switches and entry overwrites while the player is typing.
 */
using CSharpMath.Rendering;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoSupremacySettingsPopup : PopupContentView
    {
        private readonly App _app;
        private bool _isInputFocused;
        /// <summary>
        /// Mode seen at the last refresh; UpdateModeProperty compares against it so a mode change
        /// triggers exactly one toggle update and relayout.
        /// </summary>
        private Automation.SupremacyModes _previousMode;

        public AutoSupremacySettingsPopup(App app)
        {
            _app = app;
            _previousMode = _app.Automation.SupremacyMode;

            InitializeComponent();
            Title = Localization.Get("AutoSupremacyTitle");
            RatioLabel.Text = Localization.Format(Localization.Get("AutoSupremacyRatioLabel"), "dψ/ψ");

            // The setter is ignored while an entry has focus, so switching mode cannot hide the
            // field being edited.
            ModeToggle.Init(_app, Localization.Get("AutoPrestModeTitle"), "AutoPrestMode",
                () => _app.Automation.SupremacyMode,
                v => 
                {
                    if (!_isInputFocused)
                    {
                        _app.Automation.SupremacyMode = v;
                        UpdateLayout();
                    }
                });

            _app.TimeUpdater.SynchronizeWithGameThread(() => UpdateLayout());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so only a visible popup receives tick
            // refreshes.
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
            // While typing, a background tap must not close the popup and lose the edit.
            CloseWhenBackgroundIsClicked = false;
        }

        private async Task OnInputUnfocused()
        {
            // The flag stays set for 200 ms after an entry completes, so closing stays blocked
            // during that window too.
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
            // A ratio below 0.1 is not stored: the entries are reset from automation state and a
            // warning is shown, so typing 0.05 reverts to the previous ratio text.
            if (ratio < BigNumber.From(0.1))
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() => UpdateLayout());
                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("AutoSupremacyTitle"), Localization.Get("AutoPrestigeRatioWarnMsg")));
            }
            else
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    // A ratio of exactly 300 also sets an achievement flag.
                    if (ratio == BigNumber.From(300))
                        _app.Achievements.FlagThisIsSparta = true;
                    _app.Automation.SupremacyRatio = ratio;
                    // The raw text is kept alongside the parsed value because UpdateLayout and the
                    // tick refresh put this string back into the entry.
                    _app.Automation.SupremacyRatioString = ratioString;
                });
            }

            await OnInputUnfocused();
        }

        private async void OnMathExpressionCompleted(object sender, EventArgs e)
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                // Any parse or evaluation error is picked up later from
                // SupremacyExpression.Exception during the tick refresh.
                _app.Automation.SupremacyExpression.ExpressionString = MathExpressionEntry.Text;
            });

            await OnInputUnfocused();
        }

        private async void OnMathExpressionInfoTouched(object sender, TouchActionEventArgs e)
        {
            // Only the release of a touch opens the info popup, so one tap pushes it once.
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.TryPush(Navigation, new MathExpressionInfoPopup(_app, _app.Session.SupremacyTestExpression));
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            if (!_isInputFocused)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.PopAsync(Navigation);
            }
        }

        private void UpdateLayout()
        {
            RatioEntry.Text = _app.Automation.SupremacyRatioString;
            MathExpressionEntry.Text = _app.Automation.SupremacyExpression.ExpressionString;

            var mode = _app.Automation.SupremacyMode;
            RatioLayout.IsVisible = mode == Automation.SupremacyModes.Ratio;
            MathExpressionLayout.IsVisible = mode == Automation.SupremacyModes.MathExpression;
        }

        private void UpdateModeProperty()
        {
            var mode = _app.Automation.SupremacyMode;
            // State is read on the calling thread and captured, then applied to controls on the
            // main thread below.
            var ratio = _app.Prestige.GetDeltaPsiRatio();
            _ = _app.Statistics.RealElapsedTimeSinceLastSupremacy;
            var exception = _app.Automation.SupremacyExpression.Exception;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (mode == Automation.SupremacyModes.Ratio)
                {
                    RatioValue.LaTeX = Localization.Format(Localization.Get("AutoPrestigeTimeCurrR"), ratio.ToString());
                    if (!_isInputFocused)
                        RatioEntry.Text = _app.Automation.SupremacyRatioString;
                }
                else
                {
                    // A BigNumberException hides the error label; any other exception message is
                    // escaped and wrapped in \text{} so it renders as plain text.
                    if (exception != null && !(exception is BigNumber.BigNumberException))
                    {
                        MathExpressionException.LaTeX = @"\text{" + LatexUtils.Escape(exception.Message) + @"}";
                        MathExpressionException.IsVisible = true;
                    }
                    else
                    {
                        MathExpressionException.IsVisible = false;
                    }

                    if (!_isInputFocused)
                        MathExpressionEntry.Text = _app.Automation.SupremacyExpression.ExpressionString;
                }

                // Covers mode changes not made through this popup's toggle, bringing the toggle
                // and visible layout back in line with automation state.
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
    }
}
