/*
 * Shows a popup with the projected results of a prestige reset and a supremacy reset, plus
 * auto-buy toggles and buttons that open their automation settings. While the popup is shown, it
 * listens to the game tick and to automation property changes. Each handler reads game state into
 * locals, then hands only those values to Device.BeginInvokeOnMainThread for the UI update.
 * OnAppearing connects the toggles and subscriptions and OnDisappearing undoes each one, so the
 * two must run in pairs. Reset buttons run the reset through SynchronizeWithGameThread, then save
 * the session and close all popups.
 */
using CSharpMath.Forms;
using CSharpMath.SkiaSharp;
using ExponentialIdle.Controller;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrestigePopup : PopupContentView
    {
        /// <summary>
        /// Holds the game state, time updater and automation this popup reads and drives; assigned
        /// once in the constructor.
        /// </summary>
        private App _app;

        public PrestigePopup(App app)
        {
            _app = app;
            InitializeComponent();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // These subscriptions are removed in OnDisappearing; without that, the handlers would
            // keep updating this view after it closes.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            _app.Automation.PropertyChanged += OnAutomationPropertyChanged;

            // Each toggle gets a getter and setter bound to one automation flag, and Connect is
            // called only after Init has supplied them.
            PrestigeAutoBuyToggle.Init(_app, "PrestigeAutoBuyToggle",
                () => _app.Automation.PrestigeActive,
                (bool value) => _app.Automation.PrestigeActive = value);
            PrestigeAutoBuyToggle.Connect();

            SupremacyAutoBuyToggle.Init(_app, "SupremacyAutoBuyToggle",
                () => _app.Automation.SupremacyActive,
                (bool value) => _app.Automation.SupremacyActive = value);
            SupremacyAutoBuyToggle.Connect();

            // Hidden up front so the supremacy section appears only after
            // IsSupremacySectionAvailable passes while running in step with the game thread.
            SupremacyLayout.IsVisible = false;
            _app.TimeUpdater.SynchronizeWithGameThread(() => {
                if (IsSupremacySectionAvailable()) {
                    SupremacyLayout.IsVisible = true;
                }
                UpdatePrestigeLabels();
                UpdateAutoPrestigeLayout();
                UpdateAutoSupremacyLayout();
            });
        }

        public override void OnDisappearing()
        {
            // Teardown mirrors OnAppearing, with the base call made last.
            PrestigeAutoBuyToggle.Disconnect();
            SupremacyAutoBuyToggle.Disconnect();
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            _app.Automation.PropertyChanged -= OnAutomationPropertyChanged;
            base.OnDisappearing();
        }

        /// <summary>
        /// Only the labels are refreshed per tick; the automation layouts are refreshed through
        /// OnAutomationPropertyChanged instead.
        /// </summary>
        private void OnTickCompleted()
        {
            UpdatePrestigeLabels();
        }

        /// <summary>
        /// Any automation property change refreshes both layouts, whatever e.PropertyName names.
        /// </summary>
        private void OnAutomationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAutoPrestigeLayout();
            UpdateAutoSupremacyLayout();
        }

        private async void OnAutoPrestigeSettingsClicked(object sender, TouchActionEventArgs e)
        {
            // Acts only on the Released phase, so one tap opens the settings popup once rather
            // than on every touch phase.
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.TryPush(Navigation, new AutoPrestigeSettingsPopup(_app));
            }
        }

        private async void OnAutoSupremacySettingsClicked(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                await Popup.TryPush(Navigation, new AutoSupremacySettingsPopup(_app));
            }
        }

        /// <summary>
        /// All game values are read here on the calling thread, and the main-thread lambda uses
        /// only these captured locals. The prestige ψ label shows the current supremacy currency,
        /// while the supremacy ψ label shows the ψ a supremacy would give.
        /// </summary>
        private void UpdatePrestigeLabels()
        {
            var nextB = _app.Prestige.GetNextB();
            var nextMu = _app.Prestige.GetNextMu();
            var nextPsi = _app.Prestige.GetNextPsi();
            var deltaPsi = _app.Prestige.GetDeltaPsi();
            var supremacyCurrency = _app.PrestigeCurrency.Supremacy;

            var autoPrestigeEnabled = _app.Automation.PrestigeEnable;
            var isSupremacyRecommended = IsSupremacyRecommended();
            var isSupremacyAvailable = IsSupremacyAvailable();
            var supremacyCount = _app.Statistics.SupremacyCount;
            var infinite = _app.Prestige.IsInfinite(_app.Statistics.SupremacyCumulativeFunctionValue);

            Device.BeginInvokeOnMainThread(() => {
                // Rounding down keeps the shown values from exceeding the real ones.
                var roundingRule = BigNumber.ToStringRoundingRule.Down;
                PrestigeBValueLabel.LaTeX = @"\(" + nextB.ToString(3, 1, roundingRule) + @"\)";
                PrestigeMuValueLabel.LaTeX = @"\(" + nextMu.ToString(2, 1, roundingRule) + @"\)";
                PrestigePsiValueLabel.LaTeX = @"\(" + supremacyCurrency.ToString(2, 1, roundingRule) + @"\)";
                SupremacyBValueLabel.LaTeX = @"\(0.001\)";
                SupremacyMuValueLabel.LaTeX = @"\(0\)";
                SupremacyPsiValueLabel.LaTeX = @"\(" + nextPsi.ToString(2, 1, roundingRule) + @"\)";

                AutoPrestigeLayout.IsVisible = autoPrestigeEnabled;

                // The lock is hidden when supremacy is available and either infinite or
                // recommended. It turns into a warning when supremacy is available but not
                // recommended and at least one supremacy has been done. Otherwise it keeps its
                // current state. For example, if supremacy is available but not recommended and
                // nothing is infinite, with a supremacy count of 0, neither branch runs.
                if (isSupremacyAvailable && (infinite || isSupremacyRecommended))
                {
                    SupremacyLock.IsVisible = false;
                }
                else if (isSupremacyAvailable && supremacyCount > 0)
                {
                    // Can do supremacy but it's not recommended
                    SupremacyLock.Source = "warning.png";
                }
            });
        }

        private void UpdateAutoPrestigeLayout()
        {
            var autoPrestigeEnable = _app.Automation.PrestigeEnable;

            Device.BeginInvokeOnMainThread(() => {
                AutoPrestigeLayout.IsVisible = autoPrestigeEnable;
            });
        }

        private void UpdateAutoSupremacyLayout()
        {
            var autoSupremacyEnable = _app.Automation.SupremacyEnable;

            Device.BeginInvokeOnMainThread(() => {
                AutoSupremacyLayout.IsVisible = autoSupremacyEnable;
            });
        }


        /// <summary>
        /// The confirmation text depends on whether the current function value already counts as
        /// infinite for prestige.
        /// </summary>
        async void OnPrestigeClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            GenericPopup popup = new GenericPopup(_app);
            popup.Title = Localization.Get("PrestigePopupPrestigeTitle");
            if (_app.Prestige.IsInfinite(_app.Function.Value))
            {
                popup.Message1 = Localization.Get("PrestigePopupPrestigeReachInfinity");
            }
            else
            {
                popup.Message1 = Localization.Get("PrestigePopupPrestigeAbout");
            }
            popup.Message2 = Localization.Get("GenPopupContinue");
            popup.Button1Label = Localization.Get("GenPopupYes");
            popup.Button2Label = Localization.Get("GenPopupNo");
            popup.Button1ActionAsync = async () =>
            {
                // The reset runs before SaveSession, so the saved session reflects the state after
                // the reset.
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Prestige.Perform(ResetType.Prestige));
                AppUI.Instance.SaveSession();
                await Popup.PopAllAsync(Navigation);
            };

            await Popup.TryPush(Navigation, popup);
        }

        async void OnSupremacyClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // Both flags are computed while running in step with the game thread and copied out
            // before the dialog is built on the UI side.
            var isSupremacyAvailable = false;
            var isSupremacyRecommended = false;
            _app.TimeUpdater.SynchronizeWithGameThread(() => {
                isSupremacyAvailable = IsSupremacyAvailable();
                isSupremacyRecommended = IsSupremacyRecommended();
            });
            if (isSupremacyAvailable)
            {
                GenericPopup popup = new GenericPopup(_app);
                popup.Title = Localization.Get("PrestigePopupSupremacyTitle");
                popup.Message1 = isSupremacyRecommended
                    ? Localization.Get("PrestigePopupSupremacyAbout")
                    : Localization.Format(Localization.Get("PrestigePopupSupremacyEnough"), "ψ");
                popup.Message2 = Localization.Get("GenPopupContinue");
                popup.Button1Label = Localization.Get("GenPopupYes");
                popup.Button2Label = Localization.Get("GenPopupNo");
                popup.Button1ActionAsync = async () =>
                {
                    _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Prestige.Perform(ResetType.Supremacy));
                    AppUI.Instance.SaveSession();
                    await PopupNavigation.Instance.PopAllAsync();
                };

                await Popup.TryPush(Navigation, popup);
            }
            else
            {
                // If supremacy is not available, only an information popup is pushed, with
                // "dψ>1.5" passed as the format argument.
                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app,
Localization.Get("PrestigePopupSupremacyTitle"),
Localization.Format(Localization.Get("PrestigePopupSupremacyCannot"), "dψ>1.5")
));
            }
        }

        /// <summary>
        /// The section stays visible for good once any supremacy has been done. Otherwise it needs
        /// the next ψ to reach half the level-0 cost of the cheapest level-1 upgrade: with a cost
        /// of 10, next ψ must be at least 5. It returns false if there is no such upgrade.
        /// </summary>
        private bool IsSupremacySectionAvailable()
        {
            if (_app.Statistics.SupremacyCount > 0) return true;
            var cheapestLevel1SupremacyUpgrade = _app.Upgrades.GetCheapestLevel1SupremacyUpgrade();
            return (cheapestLevel1SupremacyUpgrade != null) && (_app.Prestige.GetNextPsi() >= cheapestLevel1SupremacyUpgrade.CostModel.GetCost(0) / BigNumber.Two);
        }

        /// <summary>
        /// This uses the ψ gain rather than the next total, and the full cost rather than half:
        /// with a cost of 10, delta ψ must be at least 10.
        /// </summary>
        private bool IsSupremacyAvailable()
        {
            var cheapestLevel1SupremacyUpgrade = _app.Upgrades.GetCheapestLevel1SupremacyUpgrade();
            return (cheapestLevel1SupremacyUpgrade != null) && (_app.Prestige.GetDeltaPsi() >= cheapestLevel1SupremacyUpgrade.CostModel.GetCost(0));
        }

        /// <summary>
        /// Compares the next ψ with the cost of the next level (GetCost at BoughtLevel) of the
        /// cheapest affordable supremacy upgrade. It returns false if there is none.
        /// </summary>
        private bool IsSupremacyRecommended()
        {
            var cheapestAffordableSupremacyUpgrade = _app.Upgrades.GetCheapestAffordableSupremacyUpgrade();
            return (cheapestAffordableSupremacyUpgrade != null) && (_app.Prestige.GetNextPsi() >= cheapestAffordableSupremacyUpgrade.CostModel.GetCost(cheapestAffordableSupremacyUpgrade.BoughtLevel));
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // Pops only when the popup stack is not empty, so a close tap with nothing on the
            // stack does nothing.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await Popup.PopAsync(Navigation);
            }
        }
    }
}
