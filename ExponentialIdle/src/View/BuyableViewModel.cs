/*
 * Keeps the display state of one purchasable row in step with the game and turns the player's taps
 * into game actions. On each tick, OnTickCompleted reads the model, options and automation state
 * into locals. It then returns a closure that only writes those locals into bindable properties,
 * so the caller must run the returned action to see any change. Buy, toggle, refund and toggle-all
 * requests are queued to the game thread through TimeUpdater.SynchronizeWithGameThread. The refund
 * and availability checks are made again there before anything happens. A separate trigger fades a
 * Frame between full and half opacity.
 */
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

using static System.FormattableString;

namespace ExponentialIdle.View
{
	public class BuyableViewModel : NotifyPropertyChangedBase
	{
		public Buyable Buyable { get; private set; }
		private string _description = "";
		public string Description
		{
			get => _description;
			set => SetField(ref _description, value);
		}
		private short _descriptionFontSize = 10;
		public short DescriptionFontSize
		{
			get => _descriptionFontSize;
			set => SetField(ref _descriptionFontSize, value);
		}
		private string _cost = "";
		public string Cost
		{
			get => _cost;
			set => SetField(ref _cost, value);
		}

		private string _costFontFamily = "";
		public string CostFontFamily
		{
			get => _costFontFamily;
			set => SetField(ref _costFontFamily, value);
		}

		private string _levelText = "";
		public string LevelText
		{
			get => _levelText;
			set => SetField(ref _levelText, value);
		}

		private bool _isAffordable = false;
		public bool IsAffordable
		{
			get => _isAffordable;
			set => SetField(ref _isAffordable, value);
		}	

		private bool _isActive = false;
		public bool IsActive
		{
			get => _isActive;
			set => SetField(ref _isActive, value);
		}

		private bool _isBoxVisible = false;
		public bool IsBoxVisible
		{
			get => _isBoxVisible;
			set => SetField(ref _isBoxVisible, value);
		}

		private bool _isToggleVisible = false;
		public bool IsToggleVisible
		{
			get => _isToggleVisible;
			set => SetField(ref _isToggleVisible, value);
		}

		private bool _isRefundVisible = false;
		public bool IsRefundVisible
		{
			get => _isRefundVisible;
			set => SetField(ref _isRefundVisible, value);
		}

		private double _refundOpacity = 0.5;
		public double RefundOpacity
		{
			get => _refundOpacity;
			set => SetField(ref _refundOpacity, value);
		}

		private double _checkBoxWidth = 0;
		public double CheckBoxWidth
		{
			get => _checkBoxWidth;
			set => SetField(ref _checkBoxWidth, value);
		}

		/// <summary>
		/// Static, so one refund image source is shared by every row.
		/// </summary>
		private static ImageSource _refundImage = ImageSource.FromFile("refund.png");
		public ImageSource RefundImage
		{
			get =>  _refundImage;
		}

		public ICommand RequestBuyCommand { get; set; }
		public ICommand RequestToggleActiveCommand { get; set; }
		public ICommand RequestRefundActiveCommand { get; set; }

		private readonly App _app;
		private readonly BuyAmount _buyAmount;
		private readonly GlobalBuyableOptions _globalOptions;
		private readonly BuyableOptions _options;

		public ICommand RequestToggleAllActiveCommand { get; set; }

		/// <summary>
		/// Counts manual buy taps on this row; once it passes 1000 the buy handler also tests an
		/// achievement condition.
		/// </summary>
		public int _manualBoughtAmount;

		/// <summary>
		/// Supplied by the owner; it receives this row's current IsAutoBuyable value when the
		/// toggle-all command fires.
		/// </summary>
		private Action<bool> _toggleAllAutoBuyable;

		public BuyableViewModel(App app, Buyable buyable, BuyAmount buyAmount, GlobalBuyableOptions globalOptions, BuyableOptions options, Action<bool> toggleAllAutoBuyable)
		{
			_app = app;
			Buyable = buyable;
			_buyAmount = buyAmount;
			_globalOptions = globalOptions;
			_options = options;
			_toggleAllAutoBuyable = toggleAllAutoBuyable;

			RequestBuyCommand = new Command(() => OnBuyableBuyRequest());
			RequestToggleActiveCommand = new Command(() => OnToggleActiveRequest());
			RequestRefundActiveCommand = new Command(() => OnRefundActiveRequest());
			RequestToggleAllActiveCommand = new Command(() => OnToggleAllActiveRequest());

			// Starts at the larger math font; each tick action may switch to the smaller one.
			DescriptionFontSize = _mathFontSize12;
			CostFontFamily = _mathFontFamilyRegular;
		}


		/// <summary>
		/// Reused by every returned tick action for both the cost and the level text, so it is
		/// cleared before each build; running two of those actions at once would mix their text.
		/// </summary>
		readonly StringBuilder _stringBuilder = new StringBuilder();

		/// <summary>
		/// Decimal thresholds for the cost: below 9.995 at most two decimals, up to 99.95 at most
		/// one, above that none.
		/// </summary>
		BigNumber _tenLimit = BigNumber.From(9.995);
		BigNumber _hundredLimit = BigNumber.From(99.95);

		/// <summary>
		/// Localized strings and direction flags are read once when the instance is built, so an
		/// existing instance keeps the language it started with.
		/// </summary>
		string _stringCostBought = Localization.Get("BuyablesCostBought");
		string _stringCostFree = Localization.Get("BuyablesCostFree");
		string _stringLevel = Localization.Get("BuyablesLevel");
		bool _isRTL = Localization.ActiveLanguage.IsRTL;
		string _stringAntiDirectionCharacter = Localization.ActiveLanguage.AntiDirectionCharacter;
		string _stringDirectionCharacter = Localization.ActiveLanguage.DirectionCharacter;

		/// <summary>
		/// Direct casts from the application resources throw during construction if a key is
		/// missing or holds another type.
		/// </summary>
		short _mathFontSize12 = (short)Application.Current.Resources["MathFontSize12"];
		short _mathFontSize10 = (short)Application.Current.Resources["MathFontSize10"];

		string _mathFontFamilyRegular = (string)Application.Current.Resources["FontFamilyCMURegular"];
		string _mathFontFamilyNumbers = (string)Application.Current.Resources["FontFamilyCMUNumbers"];

		public Action OnTickCompleted()
		{
			// Concurrently readed values
			bool isSettingsActive = false;
			BuyableDisplayModes displayMode;
			// Mode and IsSettingsActive are read under one lock so the pair comes from the same
			// moment.
			lock (_globalOptions)
			{
				displayMode = _globalOptions.Mode;
				isSettingsActive = _globalOptions.IsSettingsActive;
			}
			// Thread safe values
			bool useAutoBuyer = _options.UseAutoBuyer;
			BuyableTypes buyableType = _options.BuyableType;
			bool isRefundActive = _options.IsRefundActive;
			bool isMinimal = _options.IsMinimal;
			bool hideBuyAmount = _options.HideBuyAmount;
			// Thread safe values
			int level = Buyable.Level;
			int boughtLevel = Buyable.BoughtLevel;
			int freeLevel = Buyable.FreeLevel;
			int maxLevel = Buyable.MaxLevel;
			int amount = GetBuyAmount();
			// Info mode applies only when the buyable supplies GetInfo; otherwise the dynamic
			// description is used, then the static one.
			bool isInfo = displayMode == BuyableDisplayModes.Info && Buyable.GetInfo != null;
			string description = isInfo ? Buyable.GetInfo(amount) : (Buyable.GetDynamicDescription != null ? Buyable.GetDynamicDescription(amount) : Buyable.Description);
			// Freeness is tested at the current bought level, not at the level after the purchase.
			bool isFree = Buyable.CostModel.IsFree(Buyable.BoughtLevel);
			BigNumber cost = GetCost(amount);
			BigNumber currency = Buyable.CurrencyModel.Value;
			string units = Buyable.CurrencyModel.Units;
			bool leftSide = Buyable.CurrencyModel.LeftSide;
			bool isActive = Buyable.IsAutoBuyable;
			// For theory types the answer comes from the active theory, and with none active `??
			// false` turns it off; unknown types use the global buy-all button here but get false
			// for the auto-buyer.
			bool isBuyAllButtonEnabled = buyableType switch
			{
				BuyableTypes.Variable => _app.Automation.BuyAllButton,
				BuyableTypes.Upgrade => _app.Automation.BuyAllButton,
				BuyableTypes.TheoryUpgrades => _app.Theories.ActiveTheory?.BuyAllAvailable ?? false,
				BuyableTypes.CustomTheoryUpgrades => _app.CustomTheories.ActiveTheory?.BuyAllAvailable ?? false,
				_ => _app.Automation.BuyAllButton
			};
			bool isAutoBuyerEnable = buyableType switch
			{
				BuyableTypes.Variable => _app.Automation.VariableAutoBuyer.IsEnabled,
				BuyableTypes.Upgrade => _app.Automation.UpgradeAutoBuyer.IsEnabled,
				BuyableTypes.TheoryUpgrades => _app.Theories.ActiveTheory?.AutoBuyerAvailable ?? false,
				BuyableTypes.CustomTheoryUpgrades => _app.CustomTheories.ActiveTheory?.AutoBuyerAvailable ?? false,
				_ => false
			};
			// Decimals is captured as a local because the closure narrows it for each cost.
			bool canBeRefunded = CanBeRefunded();
			int decimals = Buyable.CurrencyModel.Decimals;
			int maxDepth = Buyable.CurrencyModel.MaxDepth;

			return () =>
			{
				// The toggle shows only in settings mode, for rows that use an auto-buyer, and
				// when buy-all or the auto-buyer is available for this type.
				IsToggleVisible = isSettingsActive && useAutoBuyer && (isBuyAllButtonEnabled|| isAutoBuyerEnable);
				IsRefundVisible = isRefundActive;
				RefundOpacity = canBeRefunded ? 0.5 : 0.2;
				// The checkbox column is 32 wide on phones and 64 elsewhere, and collapses to 0
				// when neither the toggle nor refund is visible.
				CheckBoxWidth = (IsToggleVisible || IsRefundVisible) ? Device.Idiom == TargetIdiom.Phone ? 32 : 64 : 0;
				IsActive = isActive;
				IsBoxVisible = !isActive && !IsToggleVisible;

				// A row at max level is never affordable, even when free.
				IsAffordable = level < maxLevel && (cost <= currency || isFree);
				_stringBuilder.Clear();
				// The cost text follows this priority: blank in info or minimal mode, then the
				// bought text at max level, then the free text, then the formatted number.
				if (isInfo || isMinimal)
				{
					Cost = "";
				}
				else if (level >= maxLevel)
				{
					_stringBuilder.Append(_stringAntiDirectionCharacter);
					_stringBuilder.Append(_stringCostBought);

					Cost = _stringBuilder.ToString();
					CostFontFamily = _mathFontFamilyRegular;
				}
				else if (isFree)
				{
					_stringBuilder.Append(_stringAntiDirectionCharacter);
					_stringBuilder.Append(_stringCostFree);

					Cost = _stringBuilder.ToString();
					CostFontFamily = _mathFontFamilyRegular;
				}
				else
				{
					_stringBuilder.Append(_stringAntiDirectionCharacter);
					// Example: with currency decimals 3, a cost of 5 shows 2 decimals, 50 shows 1
					// and 500 shows 0; Math.Min keeps a currency with fewer decimals at its own
					// count.
					if (cost < _tenLimit)
					{
						decimals = Math.Min(decimals, 2);
					}
					else if (cost <= _hundredLimit)
					{
						decimals = Math.Min(decimals, 1);
					}
					else
					{
						decimals = 0;
					}
					// In left-to-right languages "(xN) " comes before the cost; in right-to-left
					// it is appended after it as " (xN)".
					if (!hideBuyAmount && !_isRTL)
					{
						_stringBuilder.Append("(x");
						_stringBuilder.Append(amount);
						_stringBuilder.Append(") ");
					}

					// LeftSide decides whether the currency units sit before or after the number.
					if (leftSide)
					{
						_stringBuilder.Append(units);
						cost.ToString(decimals, _stringBuilder, maxDepth);
					}
					else
					{
						cost.ToString(decimals, _stringBuilder, maxDepth);
						_stringBuilder.Append(units);
					}
					if (!hideBuyAmount && _isRTL)
					{
						_stringBuilder.Append(" (x");
						_stringBuilder.Append(amount);
						_stringBuilder.Append(")");
					}
					Cost = _stringBuilder.ToString();
					CostFontFamily = _mathFontFamilyNumbers;
				}

				if (isInfo)
				{
					LevelText = "";
				}
				else
				{
					_stringBuilder.Clear();
					// For bought 5, free 2 and max 10, right-to-left gives "(2+)5/10" and
					// left-to-right gives "5(+2)/10"; a max of int.MaxValue is treated as uncapped
					// and drops the "/max" part.
					if (_isRTL)
					{
						if (freeLevel != 0)
						{
							_stringBuilder.Append("(");
							_stringBuilder.Append(freeLevel);
							_stringBuilder.Append("+)");
						}
						_stringBuilder.Append(boughtLevel);
						if (maxLevel != int.MaxValue)
						{
							_stringBuilder.Append("/");
							_stringBuilder.Append(maxLevel);
						}
					}
					else
					{
						_stringBuilder.Append(boughtLevel);
						if (freeLevel != 0)
						{
							_stringBuilder.Append("(+");
							_stringBuilder.Append(freeLevel);
							_stringBuilder.Append(")");
						}
						if (maxLevel != int.MaxValue)
						{
							_stringBuilder.Append("/");
							_stringBuilder.Append(maxLevel);
						}
					}
					if (isMinimal)
					{
						LevelText = _stringAntiDirectionCharacter + _stringBuilder.ToString();
					}
					else
					{
						LevelText = _stringAntiDirectionCharacter + Localization.Format(_stringLevel, _stringBuilder.ToString());
					}
				}
				// The description uses the smaller font whenever info, refund or toggle takes up
				// room in the row.
				var minimizedFontVisible = isInfo || IsRefundVisible || IsToggleVisible;
				DescriptionFontSize = minimizedFontVisible ? _mathFontSize10 : _mathFontSize12;
				// Every other property has already been set by this point, so a failing
				// description leaves the rest of the row updated.
				try
				{
					Description = description;
				}
				catch (Exception)
				{
					// LaTeX might fail
				}
			};
		}

		public void OnBuyableBuyRequest()
		{
			// This is a post-increment, so the check sees the count before this tap. The
			// achievement test runs from the 1001st tap on and is queued ahead of the buy.
			if (_manualBoughtAmount++ >= 1000)
			{
				_app.TimeUpdater.SynchronizeWithGameThread(() =>
				{
					if (Buyable is Variable && Buyable.CostModel.IsFree(Buyable.BoughtLevel) && Buyable.Level >= 1000)
					{
						_app.Achievements.FlagWhyAreYouDoingThis = true;
					}
				});
			}
			// Availability is checked again on the game thread, because the state may change
			// between the tap and the queued work.
			_app.TimeUpdater.SynchronizeWithGameThread(() =>
			{
				if (Buyable.IsAvailable)
				{
					_app.Buyer.Buy(Buyable, _buyAmount);
				}
			});
		}

		public void OnToggleActiveRequest()
		{
			AppServices.Instance.Sound.PlayClick();
			// The click sound plays at once on the caller, while the flip itself runs on the game
			// thread.
			_app.TimeUpdater.SynchronizeWithGameThread(() => Buyable.IsAutoBuyable = !Buyable.IsAutoBuyable);
		}

		public void OnRefundActiveRequest()
		{
			// Refund eligibility is checked again on the game thread, and the sound plays only
			// when the refund actually goes ahead.
			_app.TimeUpdater.SynchronizeWithGameThread(() =>
			{
				if (CanBeRefunded())
				{
					AppServices.Instance.Sound.PlayClick();
					_app.Buyer.Refund(Buyable, GetRefundAmount());
				}
			});
		}

		public void OnToggleAllActiveRequest()
		{
			AppServices.Instance.Sound.PlayClick();
			_toggleAllAutoBuyable(Buyable.IsAutoBuyable);
		}

		/// <summary>
		/// The result is always at least 1. Max mode asks the buyer for the affordable amount.
		/// Otherwise the requested amount is clamped to the remaining levels: at level 8 of 10 with
		/// amount 25 this gives 2, and at max level 0 becomes 1.
		/// </summary>
		int GetBuyAmount()
		{
			if (_buyAmount.IsMax)
			{
				return Math.Max(1, _app.Buyer.GetMaxBuyableAmount(Buyable));
			}
			else
			{
				return Math.Max(1, Math.Min(Buyable.MaxLevel - Buyable.Level, _buyAmount.Amount));
			}
		}

		/// <summary>
		/// The refund never exceeds the bought levels, so free levels are never counted; max mode
		/// refunds all bought levels.
		/// </summary>
		int GetRefundAmount()
		{
			if (_buyAmount.IsMax)
			{
				return Buyable.BoughtLevel;
			}
			else
			{
				return Math.Min(Buyable.BoughtLevel, _buyAmount.Amount);
			}
		}

		/// <summary>
		/// Without a CanBeRefunded delegate, any row with at least one bought level is refundable.
		/// </summary>
		bool CanBeRefunded()
		{
			return (Buyable.CanBeRefunded?.Invoke(GetRefundAmount()) ?? true)
				&& Buyable.BoughtLevel > 0;
		}

		BigNumber GetCost(int amount)
		{
			return _app.Buyer.GetCost(Buyable, amount);
		}
	}

	/// <summary>
	/// On fades the frame to full opacity and Off fades it to half, over 100 ms; running animations
	/// are cancelled first so quick toggles don't stack.
	/// </summary>
	public class BuyableAnimationTrigger : TriggerAction<Frame>
	{
		public enum AnimationAction
		{
			On,
			Off,
		}

		public AnimationAction Action { get; set; }

		protected async override void Invoke(Frame frame)
		{
			if (frame != null)
			{
				frame.CancelAnimations();
				uint length = 100;

				switch (Action)
				{
					case AnimationAction.On:
						await frame.FadeTo(1, length);
						break;
					case AnimationAction.Off:
						await frame.FadeTo(0.5, length);
						break;
				}
			}
		}
	}
}
