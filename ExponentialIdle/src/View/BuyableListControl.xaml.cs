/*
 * A Xamarin.Forms view that shows a titled list of buyables, with one row view model for each
 * buyable that is currently available. Init stores the app, the buyables and the buy amount, wires
 * the auto-buy toggle, builds the first rows on the game thread, binds them to BuyableLayout and
 * then calls Connect. After that, game ticks and property-change events drive the refreshes. Each
 * refresh reads game state on the calling thread and queues the visual changes through
 * Device.BeginInvokeOnMainThread. Disconnect and Deinit remove the handlers that Connect adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyableList : ContentView
    {
        private App _app;
        /// <summary>
        /// Enumerated again by Connect, Disconnect, UpdateBuyableList, ToggleAllAutoBuyable and Buy
        /// All, and its order drives the merge in UpdateBuyableList.
        /// </summary>
        private IEnumerable<Buyable> _buyables;
        private BuyAmount _buyAmount;

        /// <summary>
        /// Bound as the items source of BuyableLayout; it holds models only for available buyables,
        /// kept in the same relative order as _buyables.
        /// </summary>
        public ObservableCollection<BuyableViewModel> BuyableViewModels = new ObservableCollection<BuyableViewModel>();

        /// <summary>
        /// Starts true so the first tick after Init reconciles the rows; OnBuyablePropertyChanged
        /// sets it again whenever a buyable's IsAvailable changes.
        /// </summary>
        private bool _updateBuyableList = true;
        /// <summary>
        /// Cached once in Init and used to size the per-buyable list of buy amounts passed to Buy
        /// All.
        /// </summary>
        private int _buyableCount;
        private Action _onBuyableTapped;

        /// <summary>
        /// Written on the tick thread and cleared on the main thread, hence volatile; while set,
        /// further ticks skip their refresh.
        /// </summary>
        volatile bool _tickCompletedFlag = false;

        private BuyableOptions _options = new BuyableOptions();

        /// <summary>
        /// Localized strings are read once when the control is created.
        /// </summary>
        private string _stringBuyAmountXn = Localization.Get("BuyablesCostN");
        private string _stringBuyAmountMax = Localization.Get("BuyablesCostMax");

        private string _stringDirectionCharacter = Localization.ActiveLanguage.DirectionCharacter;
        private string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;
        /// <summary>
        /// Captured in Init so Disconnect unsubscribes from the same theory instance that Connect
        /// subscribed to, even if the active theory changes later.
        /// </summary>
        private Theory _activeTheory;

        public BuyableList()
        {
            InitializeComponent();
            // Every row template gets this control both as its root and as its single parent
            // value.
            BindableLayout.SetItemTemplate(BuyableLayout, new DataTemplate(() => new RowTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate()));
            BuyableTitleCost.BindingContext = _latexBindingContext;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this context already exists when
        /// the constructor binds BuyableTitleCost to it.
        /// </summary>
        private LatexBindingContext _latexBindingContext = new LatexBindingContext();
        
        /// <summary>
        /// Sets up the list and ends by calling Connect, so the caller only pairs it with Deinit.
        /// The tap callback is optional, and without it the switch image stays hidden.
        /// </summary>
        public void Init(
            App app,
            IEnumerable<Buyable> buyables,
            string title,
            bool useAutoBuyer,
            BuyableTypes buyableType,
            BuyAmount buyAmount,
            Action onBuyableTapped = null
            )
        {
            _app = app;
            _buyables = buyables;
            _options.UseAutoBuyer = useAutoBuyer;
            _options.BuyableType = buyableType;
            _buyAmount = buyAmount;
            _buyableCount = _buyables.Count();
            _onBuyableTapped = onBuyableTapped;

            // The getter and setter act on the flag that matches this list's type. For the two
            // theory types with no active theory, the getter reports false and the setter does
            // nothing, as do other types.
            AutoBuyToggle.Init(_app, "VarUpAutoBuyerToggle", () =>
            {
                switch (_options.BuyableType)
                {
                    case BuyableTypes.Variable:
                        return _app.Automation.VariableAutoBuyer.IsActive;
                    case BuyableTypes.Upgrade:
                        return _app.Automation.UpgradeAutoBuyer.IsActive;
                    case BuyableTypes.TheoryUpgrades:
                        if (_app.Theories.ActiveTheory != null)
                        {
                            return _app.Theories.ActiveTheory.AutoBuyerActive;
                        }
                        else
                        {
                            return false;
                        }
                    case BuyableTypes.CustomTheoryUpgrades:
                        if (_app.CustomTheories.ActiveTheory != null)
                        {
                            return _app.CustomTheories.ActiveTheory.AutoBuyerActive;
                        }
                        else
                        {
                            return false;
                        }
                    default:
                        return false;
                }
            }, value =>
            {
                switch (_options.BuyableType)
                {
                    case BuyableTypes.Variable:
                        _app.Automation.VariableAutoBuyer.IsActive = value;
                        break;
                    case BuyableTypes.Upgrade:
                        _app.Automation.UpgradeAutoBuyer.IsActive = value;
                        break;
                    case BuyableTypes.TheoryUpgrades:
                        if (_app.Theories.ActiveTheory != null)
                        {
                            _app.Theories.ActiveTheory.AutoBuyerActive = value;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case BuyableTypes.CustomTheoryUpgrades:
                        if (_app.CustomTheories.ActiveTheory != null)
                        {
                            _app.CustomTheories.ActiveTheory.AutoBuyerActive = value;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    default:
                        return;
                }
            });

            // Builds the initial rows on the game thread so IsAvailable is read in step with game
            // state; unavailable buyables get no row until UpdateBuyableList adds one.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                foreach (var buyable in buyables)
                {
                    if (buyable.IsAvailable)
                    {
                        var model = new BuyableViewModel(_app, buyable, _buyAmount, _globalOptions, _options,
                            (a) =>
                            {
                                // Every row shares this callback, so toggling auto-buy on one row
                                // applies to the whole list.
                                ToggleAllAutoBuyable(a);
                            });
                        BuyableViewModels.Add(model);

                    }
                }
            });
            _activeTheory = _app.Theories.ActiveTheory;
            BindableLayout.SetItemsSource(BuyableLayout, BuyableViewModels);

            BuyableTitle.Text = _stringAntiDirectionCharacter + title;
            SwitchImage.IsVisible = _onBuyableTapped != null;

            BuyAllLayout.IsVisible = useAutoBuyer;

            // Connect comes last, so its subscriptions and first refresh see a bound layout and a
            // set title.
            Connect();
        }

        public void Deinit()
        {
            Disconnect();
            _onBuyableTapped = null;
        }

        /// <summary>
        /// Each call adds the handlers again, so calls must alternate with Disconnect to avoid
        /// duplicate notifications.
        /// </summary>
        public void Connect()
        {
            foreach (var buyable in _buyables)
            {
                buyable.PropertyChanged += OnBuyablePropertyChanged;
            }

            _app.TimeUpdater.TickCompleted += OnTickCompleted;

            _app.Automation.PropertyChanged += OnAutomationPropertyChanged;
            _app.Automation.VariableAutoBuyer.PropertyChanged += OnAutomationPropertyChanged;
            _app.Automation.UpgradeAutoBuyer.PropertyChanged += OnAutomationPropertyChanged;

            _buyAmount.PropertyChanged += OnBuyAmountPropertyChanged;

            AutoBuyToggle.Connect();
            if (_activeTheory != null)
            {
                _activeTheory.PropertyChanged += OnAutomationPropertyChanged;
            }
            
            // The first refresh runs on the game thread; each Update method reads state there and
            // queues its visual changes for the main thread.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                UpdateCostLabel();
                UpdateBuyableList();

                UpdateBuyAllButton();
                UpdateSettings();
                UpdateEntries();
            });
        }

        /// <summary>
        /// The null checks let this run before Init has ever set the app, buyables or buy amount.
        /// </summary>
        public void Disconnect()
        {
            if (_buyables != null)
            {
                foreach (var buyable in _buyables)
                {
                    buyable.PropertyChanged -= OnBuyablePropertyChanged;
                }
            }

            if (_app != null)
            {
                _app.TimeUpdater.TickCompleted -= OnTickCompleted;

                _app.Automation.PropertyChanged -= OnAutomationPropertyChanged;
                _app.Automation.VariableAutoBuyer.PropertyChanged -= OnAutomationPropertyChanged;
                _app.Automation.UpgradeAutoBuyer.PropertyChanged -= OnAutomationPropertyChanged;

                if (_activeTheory != null)
                {
                    _activeTheory.PropertyChanged -= OnAutomationPropertyChanged;
                }
            }

            if (_buyAmount != null)
            {
                _buyAmount.PropertyChanged -= OnBuyAmountPropertyChanged;
            }

            AutoBuyToggle.Disconnect();
        }

        public void OffsetTitleY(double offset)
        {
            BuyableTitle.TranslationY = offset;
        }

        public void SetSwitchHighlight(bool highlight)
        {
            SwitchImage.Opacity = highlight ? 1.0 : 0.5;
        }

        /// <summary>
        /// Dims the title while nothing in the list can be bought.
        /// </summary>
        public void SetAffordableTitle(bool isUnaffordable)
        {
            BuyableTitle.Opacity = isUnaffordable ? 0.5 : 1.0;
        }

        public void SetShowRefund(bool showRefund)
        {
            _options.IsRefundActive = showRefund;
        }

        public void HideHeader()
        {
            Header.IsVisible = false;
        }

        public void SetMinimal()
        {
            _options.IsMinimal = true;
        }

        public void HideBuyAmount()
        {
            _options.HideBuyAmount = true;
        }

        /// <summary>
        /// Only marks the list as stale; the rows are rebuilt on the next tick rather than once per
        /// event.
        /// </summary>
        private void OnBuyablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAvailable")
            {
                _updateBuyableList = true;
            }
        }

        /// <summary>
        /// The flag is cleared by a main-thread action queued after this tick's updates. Ticks that
        /// arrive before the main thread reaches it are dropped instead of stacking more UI work.
        /// </summary>
        private void OnTickCompleted()
        {
            if (!_tickCompletedFlag)
            {
                _tickCompletedFlag = true;
                UpdateBuyAllButton();
                UpdateSettings();
                UpdateEntries();

                if (_updateBuyableList)
                {
                    UpdateBuyableList();
                    _updateBuyableList = false;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _tickCompletedFlag = false;
                });

            }
        }

        /// <summary>
        /// Other buy amount properties leave the cost label unchanged.
        /// </summary>
        private void OnBuyAmountPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Amount")
            {
                
                UpdateCostLabel();
            }
        }
        /// <summary>
        /// Any change on automation, either auto-buyer or the captured theory refreshes both the
        /// settings opacity and the button visibility.
        /// </summary>
        private void OnAutomationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSettings();
            UpdateBuyAllButton();
        }

        private void OnBuyableTapped(object sender, TouchActionEventArgs e)
        {
            if ((e.Type == TouchActionType.Released) && (_onBuyableTapped != null))
            {
                AppServices.Instance.Sound.PlayClick();
                _onBuyableTapped?.Invoke();
            }
        }

        /// <summary>
        /// The buy amount is advanced on the game thread; the resulting Amount change then reaches
        /// OnBuyAmountPropertyChanged, which relabels the cost.
        /// </summary>
        private void OnBuyAmountClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                _buyAmount.Next();
            });
        }

        /// <summary>
        /// Info mode lasts only while the finger is held: a press shows it, and a release,
        /// long-press release or cancel returns to descriptions.
        /// </summary>
        private void OnInfoTouchAction(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Pressed)
            {
                AppServices.Instance.Sound.PlayClick();
                ShowInfo();
            }
            else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased || e.Type == TouchActionType.Cancelled)
            {
                AppServices.Instance.Sound.PlayClick();
                HideInfo();
            }
        }

        /// <summary>
        /// The options object is locked because the same instance is handed to every row view
        /// model.
        /// </summary>
        public void ShowInfo()
        {
            lock (_globalOptions)
            {
                _globalOptions.Mode = BuyableDisplayModes.Info;
            }
        }

        public void HideInfo()
        {
            lock (_globalOptions)
            {
                _globalOptions.Mode = BuyableDisplayModes.Description;
            }
        }

        /// <summary>
        /// Flashes the row's parent grid to 0.6 opacity and back, 100 ms each way; the sender is
        /// taken as a Frame whose parent is a Grid.
        /// </summary>
        private async void OnBuyableClicked(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                Frame frame = sender as Frame;
                var grid = frame.Parent as Grid;
                await grid.FadeTo(0.6, 100);
                await grid.FadeTo(1.0, 100);
            }
        }

        /// <summary>
        /// Sets every buyable, including unavailable ones, to the opposite of isActive. For
        /// example, a row that reports true turns auto-buy off for the whole list.
        /// </summary>
        private void ToggleAllAutoBuyable(bool isActive)
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
           {
               foreach (var buyable in _buyables)
               {
                   buyable.IsAutoBuyable = !isActive;
               }
           });
        }

        /// <summary>
        /// Buy All passes the same buy amount once for each buyable, so the list length matches
        /// _buyables.
        /// </summary>
        private void OnBuyAllClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                _app.Buyer.BuyAll(_buyables, Enumerable.Repeat(_buyAmount, _buyableCount).ToList(), false);
            });
        }

        /// <summary>
        /// Toggles the settings state shared with the rows and updates its opacity at once, without
        /// waiting for a tick.
        /// </summary>
        private void OnSettingsTapped(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                _globalOptions.IsSettingsActive = !_globalOptions.IsSettingsActive;
                UpdateSettings();
            }
        }

        private void UpdateSettings()
        {
            AutoBuySettings.Opacity = _globalOptions.IsSettingsActive ? 1.0 : 0.5;
        }

        /// <summary>
        /// Each row's OnTickCompleted is called here, on the calling thread, and returns an action.
        /// All of these actions then run together in one main-thread callback.
        /// </summary>
        private void UpdateEntries()
        {
            List<Action> actions = new List<Action>();
            for (int i = 0; i < BuyableViewModels.Count; i++)
            {
                actions.Add(BuyableViewModels[i].OnTickCompleted());
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var action in actions)
                {
                    action.Invoke();
                }
            });
        }

        /// <summary>
        /// Shows the Max string when IsMax is set, otherwise the amount formatted into the N
        /// string; both are prefixed with the direction character.
        /// </summary>
        private void UpdateCostLabel()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_buyAmount.IsMax)
                {
                    _latexBindingContext.BuyableTitleCostLaTeX = _stringDirectionCharacter + _stringBuyAmountMax;
                }
                else
                {
                    _latexBindingContext.BuyableTitleCostLaTeX = _stringDirectionCharacter + Localization.Format(_stringBuyAmountXn, _buyAmount.Amount);
                }
            });
        }

        /// <summary>
        /// Availability is snapshotted on the calling thread. The main thread then walks _buyables
        /// with w and the rows with j. Example: buyables A, B, C with rows [A, C] and B newly
        /// available: A matches row 0 (j=1); B does not match C and is inserted at 1 (j=2); C
        /// matches row 2 (j=3).
        /// </summary>
        private void UpdateBuyableList()
        {
            List<bool> buyableAvailable = _buyables.Select(item => item.IsAvailable).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                int j = 0;
                int w = 0;

                foreach (var buyable in _buyables)
                {
                    bool isExist = false;
                    // Casting to object forces a reference comparison, so a row matches only the
                    // exact buyable instance it was built from.
                    if (j < BuyableViewModels.Count && (object)buyable == (object)BuyableViewModels[j].Buyable)
                    {
                        isExist = true;
                    }

                    if (isExist && !buyableAvailable[w])
                    {
                        // j is not advanced, so the next buyable is compared with the row that
                        // slides into this slot.
                        BuyableViewModels.RemoveAt(j);
                    }
                    else if (!isExist && buyable.IsAvailable)
                    {
                        var new_model = new BuyableViewModel(_app, buyable, _buyAmount, _globalOptions, _options,
                            (a) =>
                            {
                                ToggleAllAutoBuyable(a);
                            });
                        BuyableViewModels.Insert(j, new_model);
                        j++;
                    }
                    else if (isExist)
                    {
                        j++;
                    }

                    w++;
                }

                // Each row takes 50 units plus a 2-unit margin between rows. For example, 3 rows
                // give 3 × 52 − 2 = 154, plus 1 on iOS, and the result is scaled by the UI scale.
                int b_width = 50;
                int margin = 2;
                int l = (b_width + margin) * BuyableViewModels.Count - margin;
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    l += 1;
                }
                BuyableLayout.HeightRequest = l * AppServices.Instance.UI.Scale;
            });
        }

        /// <summary>
        /// For the two theory types, Buy All depends on the active theory's BuyAllAvailable, and is
        /// false with no active theory. For other types it depends on the automation's
        /// BuyAllButton. The settings area shows when either the button or the auto-buyer toggle is
        /// visible.
        /// </summary>
        private void UpdateBuyAllButton()
        {
            bool isBuyAllEnabled = _app.Automation.BuyAllButton;
            bool isAutoBuyerEnable = false;
            if (_options.BuyableType == BuyableTypes.TheoryUpgrades)
            {
                isBuyAllEnabled = _app.Theories.ActiveTheory?.BuyAllAvailable ?? false;
            }
            else if (_options.BuyableType == BuyableTypes.CustomTheoryUpgrades)
            {
                isBuyAllEnabled = _app.CustomTheories.ActiveTheory?.BuyAllAvailable ?? false;
            }

            switch (_options.BuyableType)
            {
                case BuyableTypes.Variable:
                    isAutoBuyerEnable = _app.Automation.VariableAutoBuyer.IsEnabled;
                    break;
                case BuyableTypes.Upgrade:
                    isAutoBuyerEnable = _app.Automation.UpgradeAutoBuyer.IsEnabled;
                    break;
                case BuyableTypes.TheoryUpgrades:
                    if (_app.Theories.ActiveTheory != null)
                    {
                        isAutoBuyerEnable = _app.Theories.ActiveTheory.AutoBuyerAvailable;
                    }
                    break;
                case BuyableTypes.CustomTheoryUpgrades:
                    if (_app.CustomTheories.ActiveTheory != null)
                    {
                        isAutoBuyerEnable = _app.CustomTheories.ActiveTheory.AutoBuyerAvailable;
                    }
                    break;
            }

            // Visibility is computed on the calling thread and applied on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                BuyAllButton.IsVisible = isBuyAllEnabled;
                AutoBuyToggle.IsVisible = isAutoBuyerEnable;
                AutoBuySettings.IsVisible = isBuyAllEnabled || isAutoBuyerEnable;
            });
        }
    }
}
