/*
 * Drives the theory screen. Each game tick it reads the active theory's state, then queues a
 * main-thread refresh of the currency bar, the equation frame, the bound context and the upgrade
 * lists. Init must run before Connect and Disconnect, which add and remove the tick and theory
 * handlers while the panel is shown. A change of active theory rebuilds the upgrade lists and
 * resets the graphs inside a game-thread section queued on the main thread. Dragging the currency
 * bar resizes the equation frame within the option limits and stores the new size as a fraction of
 * page height.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TheoryPanel : ContentView
	{
		/// <summary>
		/// Set as the BindingContext in the constructor; the XAML bindings read from it.
		/// </summary>
		private TheoryPanelContext _context = new TheoryPanelContext();

		private App _app;
		private BuyableList _upgradeList;
		private BuyableList _permanentUpgradeList;
		private BuyableList _singularUpgradeList;

		/// <summary>
		/// Starts true so the first update sizes the equation frame, and is set again on every size
		/// change because the frame height is derived from the page height.
		/// </summary>
		private bool _currencyBarUpdateNeeded = true;
		/// <summary>
		/// Set on press so that small finger movement (16 units or less) is ignored until the first
		/// real drag; after that, every move is applied.
		/// </summary>
		private bool _currencyBarTouchLocked;
		/// <summary>
		/// True only when, at press time, the frame was more than 1% of page height away from the
		/// default size; only then does a drag snap back to the default.
		/// </summary>
		private bool _currencyBarSnapToOriginal;
		private Point _currencyBarLastTouch;
		private double _mainEquationFrameHeight;
		private List<Label> _quaternaryValues = new List<Label>();
		private bool _isSwitchingBuyableList;
		private string _stringLocked = string.Concat(Localization.ActiveLanguage.AntiDirectionCharacter, LatexUtils.ReplaceNumberE(Localization.Get("MainPageXiLocked")));
		/// <summary>
		/// On the update from Init, the currency bar is highlighted when the theory's first
		/// currency has reached this value.
		/// </summary>
		private BigNumber _firstTheoryInstructionLimit = BigNumber.From(1e15);
		/// <summary>
		/// Set by a handler that Disconnect never removes, so a theory change made while the panel
		/// is hidden still makes Connect rebuild the lists.
		/// </summary>
		private bool _activeTheoryChanged = true;

		public TheoryPanel()
		{
			InitializeComponent();
			BindingContext = _context;
		}

		/// <summary>
		/// UpdateGraph is subscribed here and not removed by Disconnect, so graph points keep being
		/// added while the panel is hidden.
		/// </summary>
		public void Init(App app)
		{
			_app = app;
			CurrencyBar.Init(_app, _app.Theories);
			EquationGraph.Init(_app, "TheoryEquationGraph");
			Equation3DGraph.Init(_app, "TheoryEquation3DGraph");
			_app.TimeUpdater.TickCompleted += UpdateGraph;
			_app.Theories.ActiveTheoryChanged += () => { _activeTheoryChanged = true; };
			_app.Theories.ActiveTheoryChanged += OnActiveTheoryChanged;
			// Runs synchronously with the game thread so the first read of theory state is
			// consistent; passing true enables the currency highlight check.
			_app.TimeUpdater.SynchronizeWithGameThread(() => Update(true));
			OnActiveTheoryChanged();
		}

		/// <summary>
		/// Only visible graphs and lists are connected, because the hidden list of a toggle pair
		/// must stay disconnected until it is switched in.
		/// </summary>
		public void Connect()
		{
			_app.TimeUpdater.TickCompleted += Update;
			_app.Theories.ActiveTheoryPublished += OnActiveTheoryPublished;
			_app.Theories.ActiveTheoryChanged += OnActiveTheoryChanged;
			CurrencyBar.Connect();
			if (EquationGraph.IsVisible)
				EquationGraph.Connect(); 
			if (Equation3DGraph.IsVisible)
				Equation3DGraph.Connect();
			// Refreshes at once instead of waiting for the next tick.
			_app.TimeUpdater.SynchronizeWithGameThread(() => Update());
			if (_upgradeList != null && _upgradeList.IsVisible)
				_upgradeList.Connect();
			if (_permanentUpgradeList != null && _permanentUpgradeList.IsVisible)
				_permanentUpgradeList.Connect();
			if (_singularUpgradeList != null && _singularUpgradeList.IsVisible)
				_singularUpgradeList.Connect();

			if (_activeTheoryChanged)
				OnActiveTheoryChanged();
		}

		public void Disconnect()
		{
			_app.Theories.ActiveTheoryPublished -= OnActiveTheoryPublished;
			_app.Theories.ActiveTheoryChanged -= OnActiveTheoryChanged;
			_app.TimeUpdater.TickCompleted -= Update;
			CurrencyBar.Disconnect();
			EquationGraph.Disconnect();
			Equation3DGraph.Disconnect();
			_upgradeList?.Disconnect();
			_permanentUpgradeList?.Disconnect();
			_singularUpgradeList?.Disconnect();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			_currencyBarUpdateNeeded = true;
		}

		public void Update()
		{
			Update(false);
		}

		/// <summary>
		/// All theory and session values are read into locals on the calling thread first, and the
		/// queued UI work uses only those copies. With no active theory, strings are empty, heights
		/// are 0, scales are 1 and every flag is false.
		/// </summary>
		public void Update(bool fromInit)
		{
			var theory = _app.Theories.ActiveTheory;
			var theoryName = theory?.Name ?? "";
			var primaryEquation = theory?.PrimaryEquation ?? "";
			var secondaryEquation = theory?.SecondaryEquation ?? "";
			var tertiaryEquation = theory?.TertiaryEquation ?? "";
			var quaternaryValues = theory?.QuaternaryValues?.Select(v => v == null ? _invalidValue : v.Value).ToList();
			var isPublicationAvailable = theory?.PublicationAvailable ?? false;
			var hasSeenFirstTheory = _app.Session.HasSeenFirstTheory;
			var hasSeenTheoryUpgradePanel = _app.Session.HasSeenTheoryUpgradePanel;
			var hasSeenSecondTheory = _app.Session.HasSeenSecondTheory;
			var hasSeenLastTheory = _app.Session.HasSeenLastTheory;
			var unlockedTheoryCount = _app.Researches.TheoriesResearch.Level;
			var hasSeenPublication = _app.Session.HasSeenPublication;
			var canPublish = theory?.CanPublish() ?? false;
			var isResetStageSupported = theory?.CanResetStage() ?? false;
			var primaryEquationHeight = theory?.PrimaryEquationHeight ?? 0;
			var primaryEquationScale = theory?.PrimaryEquationScale ?? 1;
			var secondaryEquationHeight = theory?.SecondaryEquationHeight ?? 0;
			var secondaryEquationScale = theory?.SecondaryEquationScale ?? 1;
			var isLeftArrowVisible = theory?.CanGoToPreviousStage() ?? false;
			var isRightArrowVisible = theory?.CanGoToNextStage() ?? false;
			var isUpgradeAffordable = theory == null ? false : _app.Buyer.IsAnyAffordable(theory.UpgradeList);
			var isPermanentAffordable = theory == null ? false : _app.Buyer.IsAnyAffordable(theory.PermanentUpgradeList);
			BigNumber? firstCurrency = null;
			// With no theory or an empty currency list, the first currency counts as zero, so no
			// highlight starts.
			if (theory != null && theory.CurrencyList.Count > 0)
				firstCurrency = theory?.CurrencyList[0].Value;
			else
				firstCurrency = BigNumber.Zero;

			MainThread.InvokeOrQueue("TheoryPanel", () =>
			{
				UpdateCurrencyBar();

				if (fromInit)
				{
					CurrencyBar.StopHighlight();
					if (firstCurrency != null && firstCurrency >= _firstTheoryInstructionLimit)
						CurrencyBar.StartHighlight();
				}

				// Column widths are reset to star on every update.
				UpgradeGrid.ColumnDefinitions[0].Width = GridLength.Star;
				if (UpgradeGrid.ColumnDefinitions.Count > 1)
					UpgradeGrid.ColumnDefinitions[1].Width = GridLength.Star;

				SetContext(theory, theoryName, primaryEquation, primaryEquationHeight,
					secondaryEquation, secondaryEquationHeight, tertiaryEquation, isResetStageSupported,
					isPublicationAvailable, canPublish, isLeftArrowVisible, isRightArrowVisible,
					quaternaryValues, primaryEquationScale, secondaryEquationScale, isPermanentAffordable,
					isUpgradeAffordable, fromInit, unlockedTheoryCount, firstCurrency);

				// Labels beyond the theory's QuaternaryValues are hidden; with no theory, all are
				// hidden.
				for (var i = 1; i <= _quaternaryValues.Count; i++)
					_quaternaryValues[i - 1].IsVisible = theory != null && (theory.QuaternaryValues?.Count ?? 0) > i - 1;

				if (_upgradeList != null)
				{
					// The negated flag is passed, so true means nothing in that list is
					// affordable.
					_upgradeList.SetAffordableTitle(!isUpgradeAffordable);
				}
				if (_permanentUpgradeList != null)
				{
					_permanentUpgradeList.SetAffordableTitle(!isPermanentAffordable);
				}
			});
		}

		/// <summary>
		/// Runs on every tick. A point is added only for a theory with at least one currency, and
		/// it goes to each graph kind the theory reports using; both kinds can receive a point.
		/// </summary>
		private void UpdateGraph()
		{
			var theory = _app.Theories.ActiveTheory;
			if (theory != null && theory.CurrencyList.Count > 0)
			{
				if (theory.Use3DGraph())
					Equation3DGraph.AddValue(theory.Get3DGraphPoint());				
				if (theory.Use2DGraph())
					EquationGraph.AddValue(theory.Get2DGraphValue());
			}
		}

		/// <summary>
		/// Does nothing while MainPage is null, and leaves the flag set so a later update retries.
		/// For example, a page height of 800 and a stored percentage of 0.3 give a frame height
		/// request of 240.
		/// </summary>
		private void UpdateCurrencyBar()
		{
			if (_currencyBarUpdateNeeded && Application.Current.MainPage != null)
			{
				// The stored fraction is clamped before use, so an out-of-range option value
				// cannot size the frame beyond the limits.
				var frameHeightPercentage = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.TheoryEquationFrameSizePercentage);

				// Clamp value
				frameHeightPercentage = System.Math.Max(Options.MinEquationFrameSizePercentage, System.Math.Min(frameHeightPercentage, Options.MaxEquationFrameSizePercentage));

				// Make adjustments
				EquationFrame.HeightRequest = Application.Current.MainPage.Height * frameHeightPercentage;

				_currencyBarUpdateNeeded = false;
			}
		}

		/// <summary>
		/// On Moved, the vertical distance from the last applied touch is added to the tracked
		/// height and clamped to the min and max fractions of page height. For example, a 1000-unit
		/// page, a 200-unit frame and a 30-unit drag give 230, stored as 0.23.
		/// </summary>
		private void OnCurrencyBarTouched(object sender, TouchActionEventArgs e)
		{
			var absHeight = Application.Current.MainPage.Height;
			if (e.Type == TouchActionType.Pressed)
			{
				_currencyBarTouchLocked = true;
				_currencyBarSnapToOriginal = System.Math.Abs(EquationFrame.Height / absHeight - Options.DefaultEquationFrameSizePercentage) > 0.01;
				_currencyBarLastTouch = e.AbsoluteLocation;
				_mainEquationFrameHeight = EquationFrame.Height;
			}
			else if (e.Type == TouchActionType.Moved)
			{
				var v = e.AbsoluteLocation.Y - _currencyBarLastTouch.Y;
				if (!_currencyBarTouchLocked || System.Math.Abs(v) > 16)
				{
					var min = absHeight * Options.MinEquationFrameSizePercentage;
					var max = absHeight * Options.MaxEquationFrameSizePercentage;
					_mainEquationFrameHeight = System.Math.Max(min, System.Math.Min(_mainEquationFrameHeight + v, max));
					var requestedHeight = _mainEquationFrameHeight;
					// If the tracked height is within 0.02 of page height of the default, the
					// default height is requested exactly, while the tracked height keeps
					// following the finger.
					if (_currencyBarSnapToOriginal && System.Math.Abs(_mainEquationFrameHeight / absHeight - Options.DefaultEquationFrameSizePercentage) < 0.02)
					{
						requestedHeight = absHeight * Options.DefaultEquationFrameSizePercentage;
					}

					EquationFrame.HeightRequest = requestedHeight;
					// Updated only when a move is applied, so movement during the lock is measured
					// from the press point.
					_currencyBarLastTouch = e.AbsoluteLocation;

					// Stored as a fraction of page height rather than in units, so
					// UpdateCurrencyBar can restore it for a different page size.
					_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Options.TheoryEquationFrameSizePercentage = requestedHeight / absHeight);
					_currencyBarTouchLocked = false;
				}
			}
		}

		/// <summary>
		/// The rebuild is queued on the main thread and then run synchronously with the game
		/// thread. Old lists are deinitialized and replaced by one list per non-empty category. The
		/// quaternary labels and the change flag are cleared immediately, before the queued rebuild
		/// runs.
		/// </summary>
		private void OnActiveTheoryChanged()
		{
			var theory = _app.Theories.ActiveTheory;
			if (theory != null)
			{
				// Clear the lists for the new theory
				MainThread.InvokeOrQueue("TheoryPanelChangeUpgrades", () =>
				{ 
					_app.TimeUpdater.SynchronizeWithGameThread(() =>
					{
						_upgradeList?.Deinit();
						_permanentUpgradeList?.Deinit();
						_singularUpgradeList?.Deinit();

						_upgradeList = null;
						_permanentUpgradeList = null;
						_singularUpgradeList = null;

						var hasUpgradeList = theory.UpgradeList.Count > 0;
						var hasPermanentUpgradeList = theory.PermanentUpgradeList.Count > 0;
						var hasSingularUpgradeList = theory.SingularUpgradeList.Count > 0;

						if (hasUpgradeList)
						{
							_upgradeList = new BuyableList();
							_upgradeList.StyleClass = new[] { "BuyableListClass" };
							_upgradeList.Init(_app, theory.UpgradeList, Localization.Get("MainPageUpgrades"),
								true, BuyableTypes.TheoryUpgrades, theory.UpgradesBuyAmount, 
								onBuyableTapped: hasPermanentUpgradeList ? async () => await OnSwitchBuyableList() : null);
							_upgradeList.SetShowRefund(theory.AlwaysShowRefundButtons());
						}

						if (hasPermanentUpgradeList)
						{
							_permanentUpgradeList = new BuyableList() ;
							_permanentUpgradeList.StyleClass = new[] { "BuyableListClass" };
							_permanentUpgradeList.Init(_app, theory.PermanentUpgradeList,
								Localization.Get("TheoryPanelPermanent"), false, BuyableTypes.TheoryPermamentUpgrades,
								theory.PermanentUpgradesBuyAmount, onBuyableTapped: hasUpgradeList ? async () => await OnSwitchBuyableList() : null);
						}

						if (hasSingularUpgradeList)
						{
							// The singular list gets a fresh BuyAmount that is not tied to the
							// theory, and its buy-amount selector and header are hidden.
							var pseudoBuyAmount = new BuyAmount();
							_singularUpgradeList = new BuyableList();
							_singularUpgradeList.StyleClass = new[] { "BuyableListClass" };
							_singularUpgradeList.Init(_app, theory.SingularUpgradeList, "",
								false, BuyableTypes.TheoryPermamentUpgrades, pseudoBuyAmount);
							_singularUpgradeList.HideHeader();
							_singularUpgradeList.HideBuyAmount();
						}

						// Setup list grid
						UpgradeGrid.Children.Clear();
						// When a singular list exists, it takes row 0 and the regular and
						// permanent lists move to row 1, sharing the same cell.
						var upgradeListRow = hasSingularUpgradeList ? 1 : 0;
						if (hasUpgradeList)
							UpgradeGrid.Children.Add(_upgradeList, 0, upgradeListRow);
						if (hasPermanentUpgradeList)
							UpgradeGrid.Children.Add(_permanentUpgradeList, 0, upgradeListRow);
						if (hasSingularUpgradeList)
						{
							UpgradeGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
							UpgradeGrid.Children.Add(_singularUpgradeList);
							UpgradeGrid.Children.Add(new BoxView() { Style = Resources["HorizontalBar"] as Style }, 0, upgradeListRow);
						}

						// Hide one of the lists (only one can be visible at a time)
						if (hasUpgradeList && hasPermanentUpgradeList)
						{
							_permanentUpgradeList.IsVisible = false;
							_permanentUpgradeList.Disconnect();
						}

						// Both graphs are disconnected first, then only the kinds the theory uses
						// are shown and reconnected, and both are emptied.
						Equation3DGraph.Disconnect();
						EquationGraph.Disconnect();

						EquationGraph.IsVisible = theory.Use2DGraph();
						Equation3DGraph.IsVisible = theory.Use3DGraph();
						if (theory.Use3DGraph())
							Equation3DGraph.Connect();
						if (theory.Use2DGraph())
							EquationGraph.Connect();
						theory.ClearGraphRequested += ClearGraphs;
						Equation3DGraph.ClearGraph();
						EquationGraph.ClearGraph();
					});
				});
			}

			_quaternaryValues.Clear();

			_activeTheoryChanged = false;
		}

		private void ClearGraphs()
		{
			EquationGraph.ClearGraph();
			Equation3DGraph.ClearGraph();
		}

		private void OnActiveTheoryPublished()
		{
			// Clear the graph on publish
			MainThread.InvokeOrQueue("TheoryPanelPublish", () =>
			{
				EquationGraph.ClearGraph();
				Equation3DGraph.ClearGraph();
			});
		}

		/// <summary>
		/// Needs both lists to exist, because it is only wired up when both do. The visible list is
		/// the source. The target is connected before the 100 ms cross-fade, and the source is
		/// hidden only after both fades finish.
		/// </summary>
		private async Task OnSwitchBuyableList()
		{
			// Prevents toggling twice while animating
			if (_isSwitchingBuyableList)
				return;

			_isSwitchingBuyableList = true;

			BuyableList fromList;
			BuyableList targetList;
			if (_upgradeList.IsVisible)
			{
				fromList = _upgradeList;
				targetList = _permanentUpgradeList;
			}
			else
			{
				fromList = _permanentUpgradeList;
				targetList = _upgradeList;
			}
			fromList.Disconnect();
			targetList.Connect();

			targetList.Opacity = 0;
			targetList.IsVisible = true;

			await Task.WhenAll(new List<Task>()
			{
				fromList.FadeTo(0, 100),
				targetList.FadeTo(1, 100),
			});

			fromList.IsVisible = false;

			_isSwitchingBuyableList = false;
		}

		// Opens the theory selector
		private async void OnChangeTheory(object sender, System.EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			await Popup.TryPush(Navigation, new TheorySelectorPopup(_app));
		}

		private async void OnPublishTheory(object sender, System.EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			await Popup.TryPush(Navigation, new PublicationPopup(_app, _app.Theories));
		}

		private async void OnResetTheoryStage(object sender, System.EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			// Popup text is filled inside _app.Sync so the theory is read under game-thread
			// synchronization. The confirm action reads the active theory again when tapped, so it
			// resets whichever theory is active then.
			var popup = GenericPopup.CreateConfirmation(_app);
			_app.Sync(() =>
			{
				var theory = _app.Theories.ActiveTheory;
				popup.Title = theory.Name;
				popup.Message1 = theory.GetResetStageMessage();
				popup.Button1Action = () =>
				{
					_app.Sync(() => { _app.Theories.ActiveTheory.ResetStage(); });
				};
			});
			await Popup.TryPush(Navigation, popup);
		}

		private void OnLeftArrowTapped(object sender, System.EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			// The stage check is repeated inside Sync, because the arrow's visibility came from an
			// earlier update and the stage may have changed since.
			_app.Sync(() =>
			{
				if (_app.Theories.ActiveTheory.CanGoToPreviousStage())
					_app.Theories.ActiveTheory.GoToPreviousStage();
			});
		}

		private void OnRightArrowTapped(object sender, System.EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			_app.Sync(() =>
			{
				if (_app.Theories.ActiveTheory.CanGoToNextStage())
					_app.Theories.ActiveTheory.GoToNextStage();
			});
		}
	}

}
