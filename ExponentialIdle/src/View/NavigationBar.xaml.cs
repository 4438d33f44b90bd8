/*
 * Keeps a navigation bar's indicators in step with game state and opens popups from its buttons.
 * Init binds a fresh context and refreshes once, and Connect subscribes Update to the time
 * updater's tick. Each Update step reads game values on the calling thread, then queues a keyed
 * UI-thread action that writes them into the bound context. Every button goes through DoClick,
 * which acts only on touch release, plays a click and dims the control while its action runs. Init
 * must run before Connect or Disconnect, since both use _app.
 */
using ExponentialIdle.Controller;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationBar : ContentView
    {
        private App _app;
        private NavigationBarContext _context;

        /// <summary>
        /// Read once from application resources; the unboxing casts throw if the resources do not
        /// hold boxed shorts.
        /// </summary>
        private short _fontSize9;
        private short _fontSize10;

        public Action PreviousPanelClicked { get; set; }
        public Action NextPanelClicked { get; set; }

        public NavigationBar()
        {
            InitializeComponent();

            _fontSize9 = (short)Application.Current.Resources["FontSize9"];
            _fontSize10 = (short)Application.Current.Resources["FontSize10"];
        }

        public void Init(App app)
        {
            _app = app;
            _context = new NavigationBarContext();
            BindingContext = _context;

            // Refreshes once without subscribing to ticks; Connect adds the per-tick subscription.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                Update();
            });
        }

        public void Connect()
        {
            // Calling Connect twice without Disconnect adds the handler twice, so Update would run
            // twice per tick.
            _app.TimeUpdater.TickCompleted += Update;
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                Update();
            });
        }

        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;
        }

        private void Update()
        {
            UpdatePanelsAvailability();
            UpdatePrestigeAvailability();
            UpdateRewardsAvailability();
            UpdateStarsAvailability();
        }

        private void UpdatePanelsAvailability()
        {
            // All values are captured before queueing, so the queued lambda reads only these
            // locals and not live game state.
            var isStudentAvailable = _app.Story.SuccessfulCareer.IsUnlocked;
            var isTheoryAvailable = _app.Researches.IsTheoryAvailable;
            var hasSeenStudents = _app.Session.HasSeenStudents;
            var hasSeenTheories = _app.Session.HasSeenTheories;
            var hasSeenCustomTheories = _app.Session.HasSeenCustomTheories;
            var isCustomTheoryAvailable = _app.Story.QEDChapter.IsUnlocked;

            MainThread.InvokeOrQueue("NavigationBarStudents", () =>
            {
                _context.IsStudentVisible = isStudentAvailable;
                // && binds tighter than ||: students seen but theories available and unseen gives
                // false || true, so the new-panel marker shows.
                _context.IsNewPanelAvailable =
                !hasSeenStudents && isStudentAvailable ||
                !hasSeenTheories && isTheoryAvailable ||
                !hasSeenCustomTheories && isCustomTheoryAvailable;
            });
        }

        private void UpdatePrestigeAvailability()
        {
            var isPrestigeAvailable = _app.Prestige.IsAvailable();

            MainThread.InvokeOrQueue("NavigationBarPrestige", () =>
            {
                // An unavailable prestige only dims the button; it stays clickable and
                // OnPrestigeClicked decides what to show.
                _context.PrestigeOpacity = isPrestigeAvailable ? 1 : 0.5;
            });
        }

        private void UpdateStarsAvailability()
        {
            // Same access test that OnPrestigeClicked uses; without access the star bonuses are
            // never reported affordable.
            var canAccess = _app.Statistics.SupremacyCount > 0 || _app.Function.B >= BigNumber.One;
            var isAffordable = canAccess && _app.Buyer.IsAnyAffordable(_app.StarBonuses.StarBonusList);
            var starUsableAmount = _app.Stars.UsableAmount;

            MainThread.InvokeOrQueue("NavigationBarStars", () =>
            {
                _context.IsStarBonusAffordable = isAffordable;
                _context.StarAmount = starUsableAmount.ToString(0);

                _context.IsStarAmountVisible = !starUsableAmount.IsZero;
                // The formatted amount picks the font size: "1234567" (7 characters) keeps
                // FontSize10, while "12345678" (8 characters) switches to the smaller FontSize9.
                _context.StarFontSize = _context.StarAmount.Length >= 8 ? _fontSize9 : _fontSize10;
            });
        }

        private void UpdateRewardsAvailability()
        {
            // Rewards count as available when a reward end time is set, or when the ad-removal
            // flags are both active and purchased.
            var available = _app.Rewards.EndTime != null || (_app.Session.RemoveAdsActive && _app.Session.RemoveAdsPurchased);

            MainThread.InvokeOrQueue("NavigationBarRewards", () =>
            {
                _context.RewardsOpacity = available ? 1 : 0.5;
            });
        }

        public async void OnPreviousPanelClicked(object sender, TouchActionEventArgs e)
        {
            // Panel arrows do nothing until students are visible; passing null for the async
            // action makes DoClick run the synchronous callback.
            if (_context.IsStudentVisible)
                await DoClick(sender, e, null, () =>
                {
                    PreviousPanelClicked?.Invoke();
                });
        }

        public async void OnNextPanelClicked(object sender, TouchActionEventArgs e)
        {
            if (_context.IsStudentVisible)
                await DoClick(sender, e, null, () =>
                {
                    NextPanelClicked?.Invoke();
                });
        }

        public async void OnPrestigeClicked(object sender, TouchActionEventArgs e)
        {
            await DoClick(sender, e, async () =>
            {
                // Any one of the three conditions opens the prestige popup; otherwise an
                // information popup explains why prestige cannot be done yet.
                if (_app.Statistics.SupremacyCount > 0 || _app.Function.B >= BigNumber.One || _app.Prestige.IsAvailable())
                {
                    await Popup.TryPush(Navigation, new PrestigePopup(_app));
                }
                else
                {
                    var popup = GenericPopup.CreateInformation(_app);
                    popup.Title = Localization.Get("PrestigePopupPrestigeTitle");
                    popup.Message1 = Localization.Format(Localization.Get("PrestigePopupPrestigeCannot"), "db", "100%");
                    await Popup.TryPush(Navigation, popup);
                }
            });
        }

        public async void OnStarClicked(object sender, TouchActionEventArgs e)
        {
            await DoClick(sender, e, async () =>
            {
                await Popup.TryPush(Navigation, new StarBonusesPopup(_app));
            });
        }

        public async void OnRewardsClicked(object sender, TouchActionEventArgs e)
        {
            await DoClick(sender, e, async () =>
            {
                await Popup.TryPush(Navigation, new RewardsPopup(_app));
            });
        }

        public async void OnAchievementsClicked(object sender, TouchActionEventArgs e)
        {
            await DoClick(sender, e, async () =>
            {
                await Popup.TryPush(Navigation, new AchievementsPopup(_app));
            });
        }

        public async void OnSettingsClicked(object sender, TouchActionEventArgs e)
        {
            await DoClick(sender, e, async () =>
            {
                await Popup.TryPush(Navigation, new SettingsPopup(_app));
            });
        }

        /// <summary>
        /// Ignores every touch type other than Released, so a press alone never triggers the
        /// action; sender must be a VisualElement for the fades to work.
        /// </summary>
        public async Task DoClick(object sender, TouchActionEventArgs e, Func<Task> asyncAction, Action action = null)
        {
            var control = sender as VisualElement;

            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();

                // Started without awaiting, so the 100 ms fade to half opacity runs alongside the
                // action.
                var fadeOutTask = control.FadeTo(0.5, 100);

                // The async action takes precedence; the synchronous action runs only when no
                // async action is given.
                if (asyncAction != null)
                    await asyncAction?.Invoke();
                else
                    action?.Invoke();

                await fadeOutTask;

                // Opacity is restored only after both the action and the first fade have finished.
                await control.FadeTo(1, 100);
            }
        }
    }
}
