/*
 * Refreshes the popup's prestige values and carries out a supremacy reset. The reset is passed
 * through the time updater's game-thread synchronization, then the session is saved and every open
 * popup is closed.
 */
using CSharpMath.Forms;
using Esprima;
using ExponentialIdle.Controller;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class PrestigePopup : PopupContentView {
        protected override void OnCommonRefresh() {
            _app.Prestige.GetNextPsi();
            _app.Prestige.GetDeltaPsi();
            var isInfinite = _app.Prestige.IsInfinite(_app.Statistics.SupremacyCumulativeFunctionValue);
            var isSupremacyAvailable = IsSupremacyAvailable();
            // An infinite cumulative supremacy function value counts as recommended, whatever
            // IsSupremacyRecommended returns.
            var isSupremacyRecommended = IsSupremacyRecommended() || isInfinite;
        }

        async Task DoSupremacy() {
            // Hands the reset to the game-thread synchronizer instead of calling Perform directly
            // here.
            _app.TimeUpdater.SynchronizeWithGameThread(() => {
                _app.Prestige.Perform(ResetType.Supremacy);
            });
            AppUI.Instance.SaveSession();
            await Popup.PopAllAsync(Navigation);
        }
    }
}
