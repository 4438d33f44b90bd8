/*
 * Shows the player's prestige and supremacy currencies, with their pending gains, in a bar whose
 * columns appear only once the matching count is above zero. Init must run first: it creates the
 * binding context and queues a first refresh on the game thread. Connect hooks Update to each
 * completed tick and Disconnect unhooks it. Update reads game state on its calling thread, then
 * sends the label and width changes to the UI thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ExponentialIdle.Controller;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrestigeCurrencyBar : ContentView
    {
        // Connection to app logic
        private App _app;
        /// <summary>
        /// Bound to the XAML; Update writes every displayed value through it.
        /// </summary>
        private PrestigeCurrencyBarContext _context;

        public PrestigeCurrencyBar()
        {
            InitializeComponent();
        }

        public void Init(App app)
        {
            _app = app;
            _context = new PrestigeCurrencyBarContext();
            BindingContext = _context;
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Connect()
        {
            _app.TimeUpdater.TickCompleted += Update;
            // Refreshes at once so values that changed while disconnected show before the next
            // tick.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
        }

        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;
        }

        private void Update()
        {
            // All values are read here, outside the UI lambda, so the UI thread only formats this
            // snapshot.
            long supremacyCount = _app.Statistics.SupremacyCount;
            long prestigeCount = _app.Statistics.PrestigeCount;
            BigNumber supremacyCurrency = _app.PrestigeCurrency.Supremacy;
            BigNumber prestigeCurrency = _app.PrestigeCurrency.Prestige;
            BigNumber prestigeCurrencyIncrement = _app.Prestige.GetDeltaMu();
            BigNumber supremacyCurrencyIncrement = _app.Prestige.GetDeltaPsi();

            MainThread.InvokeOrQueue("PrestigeCurrencyBar", () =>
            {
                bool supremacyVisible = supremacyCount > 0;
                bool prestigeVisible = prestigeCount > 0;
                // When both counts are zero the grid hides, and the widths and labels keep their
                // last values.
                _context.CurrencyGridVisible = supremacyVisible || prestigeVisible;
                if (_context.CurrencyGridVisible)
                {
                    // A zero width collapses a column: prestigeCount 3 and supremacyCount 0 shows
                    // only the μ column.
                    _context.CurrencySupremacyWidth = supremacyVisible ? PrestigeCurrencyBarContext.GridLength1 : PrestigeCurrencyBarContext.GridLength0;
                    _context.CurrencyPrestigeWidth = prestigeVisible ? PrestigeCurrencyBarContext.GridLength1 : PrestigeCurrencyBarContext.GridLength0;
                    BigNumber.ToStringRoundingRule rule = BigNumber.ToStringRoundingRule.Down;
                    _context.CurrencySupremacyLabel = supremacyVisible ? supremacyCurrency.ToString(2, 1, rule) + "ψ" : "";
                    _context.CurrencyDSupremacyLabel = supremacyVisible ? "(+" + supremacyCurrencyIncrement.ToString(2, 1, rule) + ")" : "";
                    _context.CurrencyPrestigeLabel = prestigeVisible ? prestigeCurrency.ToString(2, 1, rule) + "μ" : "";
                    _context.CurrencyDPrestigeLabel = prestigeVisible ? "(+" + prestigeCurrencyIncrement.ToString(2, 1, rule) + ")" : "";
                }
            });
        }
    }
}
