/*
 * Shows the publish screen for the active theory and keeps its text current while it is visible.
 * The constructor captures the active theory and sets up the milestone upgrade list inside
 * _app.Sync. OnAppearing subscribes to the tick and active-theory events, and OnDisappearing
 * removes both subscriptions. Each tick reads the theory's values, builds strings on the main
 * thread and writes them into the bound PublicationPopupContext. Publishing asks for confirmation,
 * publishes under Sync, saves the session and closes the popup; a change of active theory also
 * closes it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicationPopup : PopupContentView
    {
        private readonly string _stringBonusReach = Localization.Get("PublicationPopupReach");
        private readonly string _stringBonus = Localization.Get("PublicationPopupBonus");
        private readonly string _stringCurrentBonus = Localization.Get("PublicationPopupCurrent");
        /// <summary>
        /// Builds a template whose {0} and {1} are filled at the custom-theory branch of
        /// OnTickCompleted with maxRho and the currency symbol, giving the symbol, a colon, then
        /// the value and symbol; when the language code is "fr" a space is placed before the colon.
        /// </summary>
        private readonly string _stringMaxRho = Localization.Format(Localization.Get("StatsPopupStatMax"), "{1}" + (Localization.ActiveLanguage.Code == "fr" ? " " : "") + ": {0}{1}");
        private readonly string _stringNextMilestone = Localization.Get("PublicationPopupMileDesc");
        private readonly string _stringNoMilestone = Localization.Get("PublicationPopupMileDone");
        private readonly string _stringUpgradesLeft = Localization.Get("PublicationPopupMileLeft");

        /// <summary>
        /// Bound as BindingContext, so setting its properties is how tick results reach the view.
        /// </summary>
        private readonly PublicationPopupContext _context = new PublicationPopupContext();
        private App _app = null;
        private Theory _theory = null;
        private TheoriesBase _theories = null;

        public PublicationPopup(App app, TheoriesBase theories)
        {
            _app = app;
            _theories = theories;
            InitializeComponent();
            Title = Localization.Get("PublicationPopupTitle");
            IsPeekable = true;
            BindingContext = _context;

            _app.Sync(() =>
            {
                var buyAmount = new BuyAmount();
                // The theory is captured once here; later ticks keep reading this instance, and
                // OnActiveTheoryChanged compares against it.
                _theory = _theories.ActiveTheory;

                MilestoneUpgrades.Init(_app, _theory.MilestoneUpgradeList, Localization.Get("MainPageUpgrades"), false,
                    BuyableTypes.TheoryMilestoneUpgrades, buyAmount);
                MilestoneUpgrades.SetShowRefund(true);
                MilestoneUpgrades.HideHeader();
                MilestoneUpgrades.SetMinimal();
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing limits tick updates to the time
            // the popup is visible.
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            _theories.ActiveTheoryChanged += OnActiveTheoryChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            _theories.ActiveTheoryChanged -= OnActiveTheoryChanged;

            // Pairs with MilestoneUpgrades.Init in the constructor.
            MilestoneUpgrades.Deinit();
        }

        private void OnActiveTheoryChanged()
        {
            // The active theory is read under Sync, while the comparison and the pop run on the
            // main thread.
            var active = _app.Sync(() => _theories.ActiveTheory);
            MainThread.InvokeOrQueue(() =>
            {
                // Closes only when a different theory became active and Owner is set; an event
                // that leaves the same theory active keeps the popup open.
                if (active != _theory && Owner != null)
                {
                    Popup.PopAsync(Navigation, Owner).ConfigureAwait(false);
                }
            });
        }

        private void OnTickCompleted()
        {
            var lastPublication = _theory.LastPublication;
            var currentBonus = _theory.GetBonus(lastPublication);
            // Ratio of the bonus at the current tau to the bonus at the last publication; for
            // example, a bonus of 10 at tau over a current bonus of 4 gives a multiplier of 2.5.
            var bonusMultiplier = _theory.GetBonus(_theory.Tau) / currentBonus;
            var canPublish = _theory.CanPublish();
            var nextMilestone = _theory.GetNextMilestone();
            int upgradesLeft = _theory.GetMilestoneUpgradesLeft();
            var hasMilestonesLeft = _theory.HasMilestonesLeft();

            // For custom theories
            var maxRho = _theory.Tau;
            var currencyTarget = _theory.LastPublication;
            var currencySymbol = _theory.Symbol;
            bool isCustom = false;

            if (_theory is CustomTheory customTheory)
            {
                // Custom theories show their own currency instead of tau, so each tau-based value
                // is converted.
                var (customMaxRho, customCurrencySymbol) = customTheory.GetCurrencyFromTau(maxRho);
                var (customCurrencyTarget, _) = customTheory.GetCurrencyFromTau(currencyTarget);
                var (customNextMilestone, _) = customTheory.GetCurrencyFromTau(nextMilestone);
                // The converted values replace the defaults only when max rho, target and symbol
                // are all non-null; otherwise the tau values and theory symbol remain, yet
                // isCustom is still set below.
                if (customMaxRho != null && customCurrencyTarget != null && customCurrencySymbol != null)
                {
                    maxRho = customMaxRho;
                    currencyTarget = customCurrencyTarget;
                    nextMilestone = customNextMilestone;
                    currencySymbol = customCurrencySymbol;
                }

                isCustom = true;
            }

            // All theory values were read above, so this closure only uses captured locals and the
            // context.
            MainThread.InvokeOrQueue("PublicationPopup", () =>
            {
                if (canPublish)
                {
                    _context.PotentialBonus = Localization.Format(_stringBonus, bonusMultiplier);
                    if (isCustom)
                    {
                        _context.CurrentBonus = Localization.Format(_stringMaxRho, maxRho, currencySymbol) + "\n" + Localization.Format(_stringCurrentBonus, currentBonus);
                    }
                    else
                    {
                        _context.CurrentBonus = Localization.Format(_stringCurrentBonus, currentBonus);
                    }
                    // Opacity only signals availability; OnPublishClicked checks CanPublish again
                    // before acting.
                    _context.PublishOpacity = 1;
                }
                else
                {
                    // When publishing is not possible, the text shows the target to reach, which
                    // is the last publication value in the displayed currency.
                    _context.PotentialBonus = Localization.Format(_stringBonusReach, currencyTarget + currencySymbol);
                    _context.CurrentBonus = Localization.Format(_stringCurrentBonus, currentBonus);
                    _context.PublishOpacity = 0.5;
                }

                if (hasMilestonesLeft)
                {
                    _context.NextMilestone = Localization.Format(_stringNextMilestone, nextMilestone + currencySymbol);
                }
                else
                {
                    _context.NextMilestone = _stringNoMilestone;
                }

                _context.UpgradesLeft = Localization.Format(_stringUpgradesLeft, upgradesLeft);
            });
        }

        private async void OnPublicationMultiplierInfoTapped(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new PublicationMultiplierPopup(_app, _theories));
        }

        private async void OnPublishClicked(object sender, EventArgs e)
        {
            // Rechecked under Sync because the state may have changed since the last tick updated
            // the button.
            if (_app.Sync(() => !_theory.CanPublish())) return;

            AppServices.Instance.Sound.PlayClick();

            var content = GenericPopup.CreateConfirmation(_app);
            content.Message1 = Localization.Get("PublicationPopupConfirm");
            // Publishing runs only if the confirmation button is pressed, and the session is saved
            // right after it.
            content.Button1ActionAsync = async () =>
            {
                _app.Sync(() =>
                {
                    _theories.PublishActiveTheory();
                });

                AppUI.Instance.SaveSession();

                await Popup.PopAsync(Navigation);
            };
            await Popup.TryPush(Navigation, content);
        }

        void OnMilestoneInfoTouched(object sender, TouchActionEventArgs e)
        {
            // Pressing shows the milestone info at full opacity; release, cancel and long-press
            // release all restore 0.6 and hide it, so the info can't stay shown after the touch
            // ends.
            if (e.Type == TouchActionType.Pressed)
            {
                InfoLayout.Opacity = 1;
                MilestoneUpgrades.ShowInfo();
            }
            else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.Cancelled || e.Type == TouchActionType.LongpressReleased)
            {
                InfoLayout.Opacity = 0.6;
                MilestoneUpgrades.HideInfo();
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
