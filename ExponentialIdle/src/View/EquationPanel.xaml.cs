/*
 * Hosts the main equation, the acceleration control, the currency bar and two buyable lists, only
 * one of which is shown at a time. Init wires every child to the App and starts with the variable
 * list live, while Connect and Disconnect subscribe or unsubscribe Update on the game tick and
 * refresh the children. Update reads game state on the calling thread and queues all view changes
 * onto the main thread. Dragging the currency bar resizes the equation frame and stores the new
 * size as a fraction of the page height in the options.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ExponentialIdle.Controller;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquationPanel : ContentView
    {
        private App _app;

        /// <summary>
        /// Set while a list fade is running, so repeated switch requests are ignored until it ends.
        /// </summary>
        bool _isSwitchingBuyableList;

        /// <summary>
        /// Set by OnSizeAllocated so the next Update reapplies the saved equation frame height
        /// once.
        /// </summary>
        bool _currencyBarUpdateNeeded = true;

        /// <summary>
        /// True from Pressed until the first drag larger than 16 units, which keeps taps from
        /// resizing the frame.
        /// </summary>
        bool _currencyBarTouchLocked;
        /// <summary>
        /// Set on press only when the frame is off its default size, so a drag can snap back to the
        /// default.
        /// </summary>
        bool _currencyBarSnapToOriginal;
        Point _currencyBarLastTouch;
        double _mainEquationFrameHeight;

        public EquationPanel()
        {
            InitializeComponent();
        }

        public void Init(App app)
        {
            _app = app;

            MainEquation.Init(app);
            AccelerationControl.Init(app);
            CurrencyBar.Init(app);

            VariableList.Init(
                _app,
                _app.Variables.VariableList,
                Localization.Get("MainPageVariables"),
                true,
                BuyableTypes.Variable,
                _app.BuyAmounts.Variables,
                async () => await OnSwitchBuyableList()
            );

            UpgradeList.Init(
                _app,
                _app.Upgrades.UpgradeList,
                Localization.Get("MainPageUpgrades"),
                true,
                BuyableTypes.Upgrade,
                _app.BuyAmounts.Upgrades,
                async () => await OnSwitchBuyableList()
            );
            // The upgrade list starts hidden and disconnected, so only the variable list follows
            // game updates.
            UpgradeList.IsVisible = false;

            UpgradeList.Disconnect();

            // Runs one Update through the game-thread sync so highlights and frame height are set
            // before the first tick.
            _app.TimeUpdater.SynchronizeWithGameThread(Update);
        }

        public void Connect()
        {
            _app.TimeUpdater.TickCompleted += Update;

            // Refresh connection state
            MainEquation.Connect();
            AccelerationControl.Connect();
            CurrencyBar.Connect();

            // Only the visible list is connected, matching the state OnSwitchBuyableList leaves
            // behind.
            if (VariableList.IsVisible)
            {
                VariableList.Connect();
            }

            if (UpgradeList.IsVisible)
            {
                UpgradeList.Connect();
            }

            // See: EquationPanel.Update()
            _app.TimeUpdater.SynchronizeWithGameThread(Update);
        }

        public void Disconnect()
        {
            _app.TimeUpdater.TickCompleted -= Update;

            MainEquation.Disconnect();
            AccelerationControl.Disconnect();
            CurrencyBar.Disconnect();

            if (VariableList.IsVisible)
            {
                VariableList.Disconnect();
            }

            if (UpgradeList.IsVisible)
            {
                UpgradeList.Disconnect();
            }
        }

        public void Update()
        {
            // Affordability is computed here, before the main-thread hop, so the queued UI code
            // only reads captured values.
            var isVariableAffordable = _app.Buyer.IsAnyAffordable(_app.Variables.VariableList);
            var isUpgradeAffordable = _app.Buyer.IsAnyAffordable(_app.Upgrades.UpgradeList);
            var placement = _app.Options.AccelerationButtonPlacement;

            MainThread.InvokeOrQueue("EquationPanel", () =>
            {
                // Each list's switch button lights up when the other list has something
                // affordable.
                UpgradeList.SetSwitchHighlight(isVariableAffordable);
                VariableList.SetSwitchHighlight(isUpgradeAffordable);
                AccelerationControl.VerticalOptions =
                    placement == Options.AccelerationButtonPlacements.Top ? LayoutOptions.Start : LayoutOptions.End;

                if (_currencyBarUpdateNeeded && Application.Current.MainPage != null)
                {
                    // The option is read through the game-thread sync rather than directly from
                    // the UI thread.
                    var requestedHeight = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.MainEquationFrameSizePercentage);

                    // Clamp the height (from getting too tiny or unreasonably large.)
                    requestedHeight = System.Math.Max(Options.MinEquationFrameSizePercentage, System.Math.Min(requestedHeight, Options.MaxEquationFrameSizePercentage));

                    // With a page height of 800 and a fraction of 0.3, the frame requests a height
                    // of 240.
                    MainEquationFrame.HeightRequest = Application.Current.MainPage.Height * requestedHeight;

                    // Wait until the panel is resized in OnSizeAllocated() and receive a new Update() call at next time.
                    _currencyBarUpdateNeeded = false;
                }
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            _currencyBarUpdateNeeded = true;
        }

        public async void OnEquationTapped(object sender, TouchActionEventArgs e)
        {
            // Only the press schedules a tap; the element then dims to 0.4 and returns to full
            // opacity over 100 ms each.
            if (e.Type == TouchActionType.Pressed)
            {
                _app.TimeUpdater.ScheduleTap();
                var equation = sender as VisualElement;
                await equation.FadeTo(0.4, 100);
                await equation.FadeTo(1.0, 100);
            }
        }

        void OnCurrencyBarTouched(object sender, TouchActionEventArgs e)
        {
            var screenHeight = Application.Current.MainPage.Height;

            if (e.Type == TouchActionType.Pressed)
            {
                _currencyBarTouchLocked = true;
                // With a screen height of 1000, a frame of 300 and a default of 0.25, the gap is
                // 0.05, which is above 0.01, so snapping is enabled.
                _currencyBarSnapToOriginal = System.Math.Abs(MainEquationFrame.Height / screenHeight - Options.DefaultEquationFrameSizePercentage) > 0.01;
                _currencyBarLastTouch = e.AbsoluteLocation;
                _mainEquationFrameHeight = MainEquationFrame.Height;
            }
            else if (e.Type == TouchActionType.Moved)
            {
                // Cancel tap operations when the finger moved some distance since Pressed
                var diffY = e.AbsoluteLocation.Y - _currencyBarLastTouch.Y;
                // After the lock clears, every later move applies its delta, even a small one.
                if (!_currencyBarTouchLocked || System.Math.Abs(diffY) > 16)
                {
                    var minHeight = screenHeight * Options.MinEquationFrameSizePercentage;
                    var maxHeight = screenHeight * Options.MaxEquationFrameSizePercentage;
                    // The frame grows by the vertical finger delta and is clamped between the min
                    // and max fractions of the screen height.
                    _mainEquationFrameHeight = System.Math.Max(minHeight, System.Math.Min(_mainEquationFrameHeight + diffY, maxHeight));

                    var requestedHeight = _mainEquationFrameHeight;
                    // Within 0.02 of the default fraction, the request snaps to exactly the
                    // default size.
                    if (_currencyBarSnapToOriginal && System.Math.Abs(_mainEquationFrameHeight / screenHeight - Options.DefaultEquationFrameSizePercentage) < 0.02)
                    {
                        requestedHeight = screenHeight * Options.DefaultEquationFrameSizePercentage;
                    }

                    MainEquationFrame.HeightRequest = requestedHeight;

                    // The last touch is updated after each applied move, so diffY stays
                    // incremental rather than measured from the press.
                    _currencyBarLastTouch = e.AbsoluteLocation;
                    // The stored option is the fraction of the screen height, the same unit Update
                    // multiplies by the page height.
                    _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.MainEquationFrameSizePercentage = requestedHeight / screenHeight);
                    _currencyBarTouchLocked = false;
                }
            }
        }

        async Task OnSwitchBuyableList()
        {
            if (_isSwitchingBuyableList)
            {
                return;
            }
            _isSwitchingBuyableList = true;

            BuyableList fromList, toList;
            if (VariableList.IsVisible)
            {
                fromList = VariableList;
                toList = UpgradeList;
            }
            else
            {
                fromList = UpgradeList;
                toList = VariableList;
            }

            fromList.Disconnect();
            // The target list is connected and made visible at opacity 0 before fading, so it
            // shows current data as it appears.
            toList.Connect();
            toList.Opacity = 0;
            toList.IsVisible = true;

            var hideTask = fromList.FadeTo(0, 100);
            var showTask = toList.FadeTo(1, 100);
            // Both fades run at the same time for 100 ms, and the source list is hidden only after
            // both finish.
            await Task.WhenAll(new List<Task> { hideTask, showTask });

            fromList.IsVisible = false;

            _isSwitchingBuyableList = false;
        }

        public void HardDeactivateAcceleration()
        {
            AccelerationControl.HardDeactivateAcceleration();
        }
    }
}
