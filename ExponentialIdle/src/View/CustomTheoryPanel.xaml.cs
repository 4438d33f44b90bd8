/*
 * Shows the active custom theory and keeps this panel in step with the game: equations, 2D and 3D
 * graphs, a currency bar, upgrade lists, and script-provided views (ViewProxy) that can replace or
 * sit on top of parts of the layout. Init subscribes to tick completion for graph sampling and to
 * active-theory changes, then builds the layout. Connect and Disconnect add and remove the
 * per-tick Update and the publish and id handlers while the panel is shown. Update reads theory
 * state into locals on the thread that raises the tick, then queues the UI work on the main
 * thread. Dragging the currency bar resizes the equation frame and stores the size in the options
 * as a fraction of page height.
 */
using CSharpMath.Structures;
using ExponentialIdle.Controller;
using ExponentialIdle.Js;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public partial class CustomTheoryPanel : ContentView
    {
        /// <summary>
        /// Set by Init; every other method dereferences it, so Init must run before Connect, Update
        /// or any event handler.
        /// </summary>
        private App _app;
        private CustomTheoryPanelContext _context = new CustomTheoryPanelContext();

        /// <summary>
        /// Built by OnActiveTheoryChanged and left null when the theory has no upgrades of that
        /// kind or supplies an upgrade-list delegate.
        /// </summary>
        private BuyableList _upgradeList;
        private BuyableList _permanentUpgradeList;
        private BuyableList _singularUpgradeList;

        /// <summary>
        /// Set by OnSizeAllocated and cleared by UpdateCurrencyBar once it has applied the frame
        /// height.
        /// </summary>
        private bool _currencyBarUpdateNeeded = true;
        /// <summary>
        /// True from a press until the first move past the 16-unit dead zone; after that, every
        /// move is applied.
        /// </summary>
        private bool _currencyBarTouchLocked;
        /// <summary>
        /// Decided at press time. It is true only when the frame started more than 1 percent of
        /// page height away from the default size, which enables snapping back during the drag.
        /// </summary>
        private bool _currencyBarSnapToOriginal;
        /// <summary>
        /// Reference point for drag deltas; it is only advanced when a move is applied.
        /// </summary>
        private Point _currencyBarLastTouch;

        /// <summary>
        /// Clamped height built up during a drag, kept apart from the requested height so a snap to
        /// default does not swallow further movement.
        /// </summary>
        private double _mainEquationFrameHeight;

        /// <summary>
        /// Views supplied by the active custom theory, each null when the theory supplies none;
        /// removed and replaced on every theory change and refreshed by Update.
        /// </summary>
        private ViewProxy _equationOverlay, _equationUnderlay, _equationDelegate, _currencyBarDelegate, _upgradeListDelegate, _uiDelegate;
        /// <summary>
        /// Kept so the same effect instance can be removed from the delegate view's Effects when
        /// the theory changes.
        /// </summary>
        private TouchEffect _currencyBarDelegateTouchEffect;

        /// <summary>
        /// Removed from TheoryGrid and set to null on every theory change.
        /// </summary>
        private Grid _errorGrid;

        /// <summary>
        /// Cleared at the end of every OnActiveTheoryChanged call.
        /// </summary>
        private List<Label> _quaternaryValues = new List<Label>();
        private List<string> lastQuaternaryNames = new List<string>();

        /// <summary>
        /// Prefixes the localized text with the active language's direction character after passing
        /// it through LatexUtils.ReplaceNumberE.
        /// </summary>
        private string _stringLocked = Localization.ActiveLanguage.AntiDirectionCharacter + LatexUtils.ReplaceNumberE(Localization.Get("MainPageXiLocked"));

        /// <summary>
        /// Makes OnSwitchBuyableList ignore calls while a cross-fade is still running.
        /// </summary>
        private bool _isSwitchingBuyableList = false;

        public CustomTheoryPanel()
        {
            InitializeComponent();
            // Binding happens before Init, so XAML bindings work before any app reference exists.
            BindingContext = _context;
        }

        /// <summary>
        /// Order matters: the app reference and subcontrols are set up first, then events are
        /// subscribed, one Update runs synchronized with the game thread, and finally the layout is
        /// built for whatever theory is already active.
        /// </summary>
        public void Init(App app)
        {
            _app = app;
            CurrencyBar.Init(_app, _app.CustomTheories);
            EquationGraph.Init(_app, "TheoryEquationGraph");
            Equation3DGraph.Init(_app, "TheoryEquation3DGraph");
            // This subscription lives for the panel's lifetime, so Disconnect does not stop graph
            // sampling.
            _app.TimeUpdater.TickCompleted += UpdateGraph;
            _app.CustomTheories.ActiveTheoryChanged += OnActiveTheoryChanged;
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
            OnActiveTheoryChanged();
        }

        /// <summary>
        /// Pair each call with Disconnect, since every call adds the handlers again.
        /// </summary>
        public void Connect()
        {
            _app.TimeUpdater.TickCompleted += Update;
            _app.CustomTheories.ActiveTheoryPublished += OnActiveTheoryPublished;
            _app.CustomTheories.IdsInvalidated += OnIdsInvalidated;
            CurrencyBar.Connect();
            // Graphs and lists are only connected when visible. This matches
            // OnActiveTheoryChanged, which shows only the graphs the theory uses, and
            // OnSwitchBuyableList, which connects only the list being shown.
            if (EquationGraph.IsVisible)
                EquationGraph.Connect();
            if (Equation3DGraph.IsVisible)
                Equation3DGraph.Connect();
            // Refreshes immediately instead of waiting for the next tick.
            _app.TimeUpdater.SynchronizeWithGameThread(() => Update());
            if (_upgradeList != null && _upgradeList.IsVisible)
                _upgradeList.Connect();
            if (_permanentUpgradeList != null && _permanentUpgradeList.IsVisible)
                _permanentUpgradeList.Connect();
            if (_singularUpgradeList != null && _singularUpgradeList.IsVisible)
                _singularUpgradeList.Connect();
        }

        /// <summary>
        /// Leaves the Init subscriptions in place, so UpdateGraph still runs and the layout still
        /// follows theory changes while the panel is hidden.
        /// </summary>
        public void Disconnect()
        {
            _app.CustomTheories.ActiveTheoryPublished -= OnActiveTheoryPublished;
            _app.CustomTheories.IdsInvalidated -= OnIdsInvalidated;
            _app.TimeUpdater.TickCompleted -= Update;
            CurrencyBar.Disconnect();
            // Unlike Connect, every child is disconnected whatever its visibility.
            EquationGraph.Disconnect();
            Equation3DGraph.Disconnect();
            _upgradeList?.Disconnect();
            _permanentUpgradeList?.Disconnect();
            _singularUpgradeList?.Disconnect();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // An InvalidCodePathException from the base layout is discarded, and the frame-height
            // flag below is still set.
            try
            {
                base.OnSizeAllocated(width, height);
            }
            catch (InvalidCodePathException)
            {
            }

            // A new size means the equation frame height, which is a fraction of page height, must
            // be recomputed.
            _currencyBarUpdateNeeded = true;
        }

        /// <summary>
        /// Marks the active custom theory's cached equations and quaternary values as invalid, on
        /// the main thread. A non-custom active theory yields null from the cast and is skipped.
        /// </summary>
        private void OnIdsInvalidated()
        {
            MainThread.InvokeOrQueue(() =>
            {
                var theory = _app.CustomTheories.ActiveTheory as CustomTheory;
                if (theory != null)
                {
                    theory.InvalidatePrimaryEquation();
                    theory.InvalidateSecondaryEquation();
                    theory.InvalidateTertiaryEquation();
                    theory.InvalidateQuaternaryValues();
                }
            });
        }

        /// <summary>
        /// Runs on each tick while connected. The theory is read here and only the resulting
        /// snapshot is handed to the main thread.
        /// </summary>
        public void Update()
        {
            // The as cast gives null for a non-custom theory or none at all. Every read below then
            // falls back to empty strings, false, height 0 or scale 1.
            var theory = _app.CustomTheories.ActiveTheory as CustomTheory;

            var theoryName = theory?.Name ?? "";

            var primaryEquation = theory?.PrimaryEquation ?? "";
            var secondaryEquation = theory?.SecondaryEquation ?? "";
            var tertiaryEquation = theory?.TertiaryEquation ?? "";
            var quaternaryValues = theory?.QuaternaryValues;
            // Null entries become _invalidValue in both lists, so names and values stay the same
            // length and aligned by index.
            var quaternaryNames = quaternaryValues?.Select(v => v == null ? _invalidValue : v.Name)?.ToList();
            var quaternaryValuesList = quaternaryValues?.Select(v => v == null ? _invalidValue : v.Value)?.ToList();
            var isPublicationAvailable = theory?.PublicationAvailable ?? false;
            var canPublish = theory?.CanPublish() ?? false;
            var isResetStageSupported = theory?.CanResetStage() ?? false;
            var primaryEquationHeight = theory?.PrimaryEquationHeight ?? 0;
            var primaryEquationScale = theory?.PrimaryEquationScale ?? 1;
            var secondaryEquationHeight = theory?.SecondaryEquationHeight ?? 0;
            var secondaryEquationScale = theory?.SecondaryEquationScale ?? 1;
            var isLeftArrowVisible = theory?.CanGoToPreviousStage() ?? false;
            var isRightArrowVisible = theory?.CanGoToNextStage() ?? false;
            // Without a theory both flags are false; otherwise Buyer reports whether any item in
            // that list can be bought.
            var isUpgradeAffordable = theory == null ? false : _app.Buyer.IsAnyAffordable(theory.UpgradeList);
            var isPermanentAffordable = theory == null ? false : _app.Buyer.IsAnyAffordable(theory.PermanentUpgradeList);
            var hasError = theory?.Services.Context.HasError ?? false;

            // The queued lambda uses the values captured above and does not read the theory's
            // state again.
            MainThread.InvokeOrQueue("CustomTheoryPanel", () =>
            {
                UpdateUI(theory, theoryName, isResetStageSupported, isPublicationAvailable, canPublish,
                    isPermanentAffordable, isUpgradeAffordable,
                    primaryEquation, primaryEquationHeight, primaryEquationScale, secondaryEquation, secondaryEquationHeight, secondaryEquationScale, tertiaryEquation,
                    isLeftArrowVisible, isRightArrowVisible,
                    quaternaryValuesList, quaternaryNames);
            });

            // View proxies are refreshed only when the theory's script context reports no error,
            // each paired with its key string.
            if (theory != null && (!hasError))
            {
                UpdateViewProxy(theory, "CTEquationUnderlay", _equationUnderlay);
                UpdateViewProxy(theory, "CTEquationOverlay", _equationOverlay);
                UpdateViewProxy(theory, "CTEquationDelegate", _equationDelegate);
                UpdateViewProxy(theory, "CTCurrencyDelegate", _currencyBarDelegate);
                UpdateViewProxy(theory, "CTUpgradeListDelegate", _upgradeListDelegate);
                UpdateViewProxy(theory, "CTUIDelegate", _uiDelegate);
            }
        }

        /// <summary>
        /// Runs on every tick from the Init subscription. Points are added only once the theory has
        /// at least one currency, and a theory using both graph kinds feeds both.
        /// </summary>
        private void UpdateGraph()
        {
            var theory = _app.CustomTheories.ActiveCustomTheory;
            if (theory != null && theory.CurrencyList.Count > 0)
            {
                if (theory.Use3DGraph())
                    Equation3DGraph.AddValue(theory.Get3DGraphPoint(), theory.Get3DGraphTranslation());
                if (theory.Use2DGraph())
                    EquationGraph.AddValue(theory.Get2DGraphValue());
            }
        }

        /// <summary>
        /// Does nothing while MainPage is null and leaves the flag set, so a later call retries.
        /// </summary>
        private void UpdateCurrencyBar()
        {
            if (_currencyBarUpdateNeeded && Application.Current.MainPage != null)
            {
                // Read on the game thread, then clamped to the allowed range. For example, on an
                // 800-unit page with a stored 0.6 and a maximum of 0.5, the height becomes 400.
                var value = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.TheoryEquationFrameSizePercentage);
                value = Math.Max(Options.MinEquationFrameSizePercentage, Math.Min(value, Options.MaxEquationFrameSizePercentage));
                EquationFrame.HeightRequest = Application.Current.MainPage.Height * value;
                _currencyBarUpdateNeeded = false;
            }
        }

        /// <summary>
        /// A press records the starting state; a move resizes the frame. Other touch types change
        /// nothing.
        /// </summary>
        private void OnCurrencyBarTouched(object sender, TouchActionEventArgs e)
        {
            double mainPageHeight = Application.Current.MainPage.Height;
            if (e.Type == TouchActionType.Pressed)
            {
                _currencyBarTouchLocked = true;
                // For example, with a 1000-unit page and a default of 0.3, a 300-unit frame gives
                // 0 and no snapping, while a 450-unit frame gives 0.15, above 0.01, so snapping is
                // enabled.
                _currencyBarSnapToOriginal = Math.Abs(EquationFrame.Height / mainPageHeight - Options.DefaultEquationFrameSizePercentage) > 0.01;
                _currencyBarLastTouch = e.AbsoluteLocation;
                _mainEquationFrameHeight = EquationFrame.Height;
            }
            else if (e.Type == TouchActionType.Moved)
            {
                var delta = e.AbsoluteLocation.Y - _currencyBarLastTouch.Y;
                // The first applied move must exceed 16 units. Because the last touch is not
                // advanced before then, that first delta includes everything moved since the
                // press.
                if (!_currencyBarTouchLocked || Math.Abs(delta) > 16)
                {
                    var minHeight = mainPageHeight * Options.MinEquationFrameSizePercentage;
                    var maxHeight = mainPageHeight * Options.MaxEquationFrameSizePercentage;
                    // Accumulates the delta and clamps it between the minimum and maximum
                    // fractions of page height.
                    _mainEquationFrameHeight = Math.Max(minHeight, Math.Min(_mainEquationFrameHeight + delta, maxHeight));
                    var requestedHeight = _mainEquationFrameHeight;
                    // Snaps when within 2 percent of the default. With a 1000-unit page and a
                    // default of 0.3, a dragged height of 315 gives 0.315 and requests 300, but
                    // the accumulated 315 is kept, so further dragging leaves the snap smoothly.
                    if (_currencyBarSnapToOriginal && Math.Abs(_mainEquationFrameHeight / mainPageHeight - Options.DefaultEquationFrameSizePercentage) < 0.02)
                    {
                        requestedHeight = mainPageHeight * Options.DefaultEquationFrameSizePercentage;
                    }
                    EquationFrame.HeightRequest = requestedHeight;
                    _currencyBarLastTouch = e.AbsoluteLocation;
                    // Stored as a fraction on the game thread so UpdateCurrencyBar can rebuild the
                    // height later.
                    _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.TheoryEquationFrameSizePercentage = requestedHeight / mainPageHeight);
                    _currencyBarTouchLocked = false;
                }
            }
        }

        /// <summary>
        /// Tears down and rebuilds the whole layout for the new theory. The work runs on the main
        /// thread while synchronized with the game thread, so the theory's lists and delegate
        /// getters are read under that synchronization.
        /// </summary>
        private void OnActiveTheoryChanged() 
        {
            var theory = _app.CustomTheories.ActiveTheory;
            if (theory != null)
            {
                MainThread.InvokeOrQueue("CustomTheoryPanelChangeUpgrades", () => {
                    _app.TimeUpdater.SynchronizeWithGameThread(() =>
                    {
                        // Old lists are deinitialized and proxy views are taken out of their
                        // parent grids, so the rebuild starts from empty fields.
                        if (_upgradeList != null)
                        {
                            _upgradeList.Deinit();
                            _upgradeList = null;
                        }
                        if (_permanentUpgradeList != null)
                        {
                            _permanentUpgradeList.Deinit();
                            _permanentUpgradeList = null;
                        }
                        if (_singularUpgradeList != null)
                        {
                            _singularUpgradeList.Deinit();
                            _singularUpgradeList = null;
                        }

                        if (_equationOverlay != null)
                        {
                            MainEquationGrid.Children.Remove(_equationOverlay.View);
                            _equationOverlay = null;
                        }
                        if (_equationUnderlay != null)
                        {
                            MainEquationGrid.Children.Remove(_equationUnderlay.View);
                            _equationUnderlay = null;
                        }
                        if (_equationDelegate != null)
                        {
                            MainEquationGrid.Children.Remove(_equationDelegate.View);
                            _equationDelegate = null;
                        }
                        if (_currencyBarDelegate != null)
                        {
                            TheoryGrid.Children.Remove(_currencyBarDelegate.View);
                            _currencyBarDelegate.View.Effects.Remove(_currencyBarDelegateTouchEffect);
                            _currencyBarDelegate = null;
                        }
                        if (_upgradeListDelegate != null)
                        {
                            UpgradeGrid.Children.Remove(_upgradeListDelegate.View);
                            _upgradeListDelegate = null;
                        }
                        if (_uiDelegate != null)
                        {
                            TheoryGrid.Children.Remove(_uiDelegate.View);
                            _uiDelegate = null;
                        }
                        if (_errorGrid != null)
                        {
                            TheoryGrid.Children.Remove(_errorGrid);
                            _errorGrid = null;
                        }

                        // Also removes the upgrade-list delegate view and the separator added for
                        // singular upgrades.
                        UpgradeGrid.Children.Clear();

                        // Both graphs are stopped and emptied; they are reconnected below only if
                        // used and not replaced by an equation delegate.
                        Equation3DGraph.Disconnect();
                        EquationGraph.Disconnect();
                        Equation3DGraph.ClearGraph();
                        EquationGraph.ClearGraph();

                        var customTheory = theory as CustomTheory;
                        // A UI delegate takes precedence over every other delegate getter.
                        _uiDelegate = customTheory.GetUIDelegate();

                        // The delegate fills everything below row 0: the equation frame is hidden,
                        // the currency bar and upgrade grid are removed, and the grid is reduced
                        // to two rows.
                        if (_uiDelegate != null)
                        {
                            EquationFrame.IsVisible = false;
                            CurrencyBar.IsVisible = false;
                            UpgradeGrid.IsVisible = false;
                            TheoryGrid.Children.Remove(CurrencyBar);
                            TheoryGrid.Children.Remove(UpgradeGrid);
                            TheoryGrid.RowDefinitions = new RowDefinitionCollection
                            {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Star }
                            };

                            TheoryGrid.Children.Add(_uiDelegate.View, 0, 1);
                        }
                        else
                        {
                            // Restores the four-row layout with the currency bar in row 2 and
                            // upgrades in row 3, re-adding both if a previous UI delegate removed
                            // them.
                            EquationFrame.IsVisible = true;
                            CurrencyBar.IsVisible = true;
                            UpgradeGrid.IsVisible = true;
                            if (!TheoryGrid.Children.Contains(CurrencyBar))
                                TheoryGrid.Children.Add(CurrencyBar, 0, 2);
                            if (!TheoryGrid.Children.Contains(UpgradeGrid))
                                TheoryGrid.Children.Add(UpgradeGrid, 0, 3);
                            TheoryGrid.RowDefinitions = new RowDefinitionCollection
                            {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Star }
                            };

                            // An equation delegate replaces the graphs, equations and stage
                            // arrows. Otherwise the underlay is inserted at index 0 to sit behind
                            // the equations and the overlay is appended to sit on top.
                            _equationDelegate = customTheory.GetEquationDelegate();
                            if (_equationDelegate != null)
                            {
                                EquationGraph.IsVisible = false;
                                Equation3DGraph.IsVisible = false;
                                EquationsGrid.IsVisible = false;
                                LeftArrowImage.IsVisible = false;
                                RightArrowImage.IsVisible = false;
                                MainEquationGrid.Children.Add(_equationDelegate.View);
                            }
                            else
                            {
                                EquationsGrid.IsVisible = true;
                                _equationUnderlay = customTheory.GetEquationUnderlay();
                                if (_equationUnderlay != null)
                                {
                                    EquationsGrid.IsVisible = true;
                                    MainEquationGrid.Children.Insert(0, _equationUnderlay.View);
                                }
                                _equationOverlay = customTheory.GetEquationOverlay();
                                if (_equationOverlay != null)
                                {
                                    EquationsGrid.IsVisible = true;
                                    MainEquationGrid.Children.Add(_equationOverlay.View);
                                }
                            }

                            // The delegate takes row 2 in place of the hidden CurrencyBar. Its own
                            // TouchEffect routes drags to OnCurrencyBarTouched, so it still
                            // resizes the equation frame.
                            _currencyBarDelegate = customTheory.GetCurrencyBarDelegate();
                            if (_currencyBarDelegate != null)
                            {
                                CurrencyBar.IsVisible = false;
                                TheoryGrid.Children.Add(_currencyBarDelegate.View, 0, 2);
                                _currencyBarDelegateTouchEffect = new TouchEffect();
                                _currencyBarDelegateTouchEffect.TouchAction += OnCurrencyBarTouched;
                                _currencyBarDelegate.View.Effects.Add(_currencyBarDelegateTouchEffect);
                            }

                            _upgradeListDelegate = customTheory.GetUpgradeListDelegate();
                            if (_upgradeListDelegate != null)
                            {
                                UpgradeGrid.Children.Add(_upgradeListDelegate.View);
                            }
                        }
                        

                        // Builds one BuyableList for each non-empty upgrade list of the theory.
                        if (_upgradeListDelegate == null)
                        {
                            bool isUpgradesDisplayed = theory.UpgradeList.Count > 0;
                            bool isPermanentUpgradesDisplayed = theory.PermanentUpgradeList.Count > 0;
                            bool isSingularUpgradesDisplayed = theory.SingularUpgradeList.Count > 0;
                            // The toggle is offered only when both regular and permanent upgrades
                            // exist; both lists then get a callback that runs OnSwitchBuyableList.
                            bool isUpgradesToggleEnabled = isUpgradesDisplayed && isPermanentUpgradesDisplayed;
                            if (isUpgradesDisplayed)
                            {
                                _upgradeList = new BuyableList() { StyleClass = new[] { "BuyableListClass" } };
                                _upgradeList.Init(_app, theory.UpgradeList, Localization.Get("MainPageUpgrades"), true, BuyableTypes.CustomTheoryUpgrades, theory.UpgradesBuyAmount, isUpgradesToggleEnabled ? new Action(async () => await OnSwitchBuyableList()) : null);
                                _upgradeList.SetShowRefund(theory.AlwaysShowRefundButtons());
                            }
                            if (isPermanentUpgradesDisplayed)
                            {
                                _permanentUpgradeList = new BuyableList() { StyleClass = new[] { "BuyableListClass" } };
                                _permanentUpgradeList.Init(_app, theory.PermanentUpgradeList, Localization.Get("TheoryPanelPermanent"), false, BuyableTypes.CustomTheoryPermamentUpgrades, theory.PermanentUpgradesBuyAmount, isUpgradesToggleEnabled ? new Action(async () => await OnSwitchBuyableList()) : null);
                            }
                            if (isSingularUpgradesDisplayed)
                            {
                                // The singular list gets its own fresh BuyAmount and shows neither
                                // a header nor a buy-amount control.
                                var buyAmount = new BuyAmount();
                                _singularUpgradeList = new BuyableList() { StyleClass = new[] { "BuyableListClass" } };
                                _singularUpgradeList.Init(_app, theory.SingularUpgradeList, "", false, BuyableTypes.CustomTheoryPermamentUpgrades, buyAmount, null);
                                _singularUpgradeList.HideHeader();
                                _singularUpgradeList.HideBuyAmount();
                            }

                            // When singular upgrades exist they take row 0 and the other lists
                            // move to row 1. Regular and permanent lists share one cell, and
                            // visibility decides which one shows.
                            int row = isSingularUpgradesDisplayed ? 1 : 0;
                            if (isUpgradesDisplayed)
                                UpgradeGrid.Children.Add(_upgradeList, 0, row);
                            if (isPermanentUpgradesDisplayed)
                                UpgradeGrid.Children.Add(_permanentUpgradeList, 0, row);
                            if (isSingularUpgradesDisplayed)
                            {
                                UpgradeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                UpgradeGrid.Children.Add(_singularUpgradeList);
                                UpgradeGrid.Children.Add(new BoxView { Style = Resources["HorizontalBar"] as Style }, 0, row);
                            }
                            // With both lists present, the regular list shows first and the
                            // permanent list starts hidden and disconnected.
                            if (isUpgradesDisplayed && isPermanentUpgradesDisplayed)
                            {
                                _permanentUpgradeList.IsVisible = false;
                                _permanentUpgradeList.Disconnect();
                            }
                        }

                        // Graph visibility follows the theory's Use2DGraph and Use3DGraph, and
                        // only visible graphs are connected.
                        if (_equationDelegate == null)
                        {
                            EquationGraph.IsVisible = theory.Use2DGraph();
                            Equation3DGraph.IsVisible = theory.Use3DGraph();

                            if (Equation3DGraph.IsVisible)
                                Equation3DGraph.Connect();
                            if (EquationGraph.IsVisible)
                                EquationGraph.Connect();

                            theory.ClearGraphRequested += ClearGraphs;
                        }
                    });
                });
            }

            // Runs immediately, before the queued rebuild.
            _quaternaryValues.Clear();
        }

        /// <summary>
        /// Handler for the theory's ClearGraphRequested event.
        /// </summary>
        private void ClearGraphs()
        {
            EquationGraph.ClearGraph();
            Equation3DGraph.ClearGraph();
        }

        /// <summary>
        /// Publishing empties both graphs on the main thread.
        /// </summary>
        private void OnActiveTheoryPublished() 
        {
            MainThread.InvokeOrQueue("CustomTheoryPanelPublish", () => {
                EquationGraph.ClearGraph();
                Equation3DGraph.ClearGraph();
            });
        }

        /// <summary>
        /// Cross-fades between the regular and permanent lists over 100 ms. The target is connected
        /// and made visible at zero opacity before fading, and the source is hidden only after both
        /// fades finish.
        /// </summary>
        private async System.Threading.Tasks.Task OnSwitchBuyableList()
        {
            if (_isSwitchingBuyableList)
                return;
            _isSwitchingBuyableList = true;
            BuyableList from;
            BuyableList to;
            // Direction comes from which list is visible now, so repeated calls alternate.
            if (_upgradeList.IsVisible)
            {
                from = _upgradeList;
                to = _permanentUpgradeList;
            }
            else
            {
                from = _permanentUpgradeList;
                to = _upgradeList;
            }
            from.Disconnect();
            to.Connect();
            to.Opacity = 0;
            to.IsVisible = true;
            var task1 = from.FadeTo(0, 100);
            var task2 = to.FadeTo(1, 100);
            await System.Threading.Tasks.Task.WhenAll(new System.Collections.Generic.List<System.Threading.Tasks.Task> { task1, task2 });
            from.IsVisible = false;
            _isSwitchingBuyableList = false;
        }

        private async void OnChangeTheory(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // The selector popup opens only once the QED chapter is unlocked, which is read
            // through _app.Sync.
            var unlocked = _app.Sync(() => _app.Story.QEDChapter.IsUnlocked);
            if (unlocked)
                await Popup.TryPush(Navigation, new CustomTheorySelectorPopup(_app));
        }

        private async void OnPublishTheory(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, new PublicationPopup(_app, _app.CustomTheories));
        }

        /// <summary>
        /// The popup's title, message and confirm action are set inside _app.Sync before it is
        /// shown.
        /// </summary>
        private async void OnResetTheoryStage(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            GenericPopup popup = GenericPopup.CreateConfirmation(_app);
            _app.Sync(() => 
            {
                var theory = _app.CustomTheories.ActiveTheory;
                popup.Title = theory.Name;
                popup.Message1 = theory.GetResetStageMessage();
                // When clicked, the confirm action reads ActiveTheory again instead of using the
                // theory captured above.
                popup.Button1Action = () =>
                {
                    _app.Sync(() => _app.CustomTheories.ActiveTheory.ResetStage());
                };
            });
            await Popup.TryPush(Navigation, popup);
        }
    }
}
