/*
 * Gives script code a view of the running App's state, and a controlled way to act on it. Value
 * properties build a new BigNumberProxy on each read, and their setters throw. The constructor
 * builds fixed lists of per-item proxies and subscribes to the App's theory and reset events;
 * Unsubscribe detaches the same handlers. Every action, such as changing the active theory,
 * resetting or buying, is gated by the actions flag fixed at construction. Callbacks stored
 * through write-only properties run from the event handlers. While those handlers run, the
 * _isResetting and _isActiveTheoryChanging flags make nested reset calls and active-theory changes
 * throw.
 */
using Jint.Native.Function;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle.Js
{
	public class GameProxy
	{
		private readonly App _app;
		/// <summary>
		/// Filled once in the constructor, so items added to the App's lists later never appear
		/// here.
		/// </summary>
		private readonly List<VariableProxy> _variables = new List<VariableProxy>();
		private readonly List<UpgradeProxy> _regularUpgrades = new List<UpgradeProxy>();
		private readonly List<UpgradeProxy> _prestigeUpgrades = new List<UpgradeProxy>();
		private readonly List<UpgradeProxy> _supremacyUpgrades = new List<UpgradeProxy>();
		private readonly List<UpgradeProxy> _starBonuses = new List<UpgradeProxy>();
		private readonly List<ResearchProxy> _researchUpgrades = new List<ResearchProxy>();
		private readonly List<TheoryProxy> _theories = new List<TheoryProxy>();
		private readonly List<AchievementProxy> _achievements = new List<AchievementProxy>();
		private readonly List<StoryChapterProxy> _storyChapters = new List<StoryChapterProxy>();
		private readonly AutomationProxy _automation;
		private readonly BuyAmountsProxy _buyAmounts;
		private readonly StatisticsProxy _statistics;
		private readonly SettingsProxy _settings;
		/// <summary>
		/// Passed to every item proxy, and used for the script context in SetCallBack and for the
		/// minigame reward hooks.
		/// </summary>
		private Services _services;
		/// <summary>
		/// Set once in the constructor; gates every action below and is also given to the variable,
		/// upgrade, research, automation, buy-amount and settings proxies.
		/// </summary>
		private bool _areActionsAllowed;
		/// <summary>
		/// True from OnPreReset until OnPostReset, so a reset started from a pre or post callback
		/// throws instead of nesting.
		/// </summary>
		private bool _isResetting;
		/// <summary>
		/// True from OnActiveTheoryChanging until the end of OnActiveTheoryChanged; the
		/// activeTheory setter throws during that window.
		/// </summary>
		private bool _isActiveTheoryChanging;
		/// <summary>
		/// A separate proxy from the matching entry in _theories, rebuilt on every change with the
		/// actions flag.
		/// </summary>
		private TheoryProxy _activeTheory;
		/// <summary>
		/// Each callback field stays null until script assigns the matching property, and the
		/// handlers skip it while null.
		/// </summary>
		private Action _prePrestige;
		private Action _postPrestige;
		private Action _preSupremacy;
		private Action _postSupremacy;
		private Action _preGraduation;
		private Action _postGraduation;
		private Action _activeTheoryChanging;
		private Action _activeTheoryChanged;

		internal GameProxy(App app, Services services, bool areActionsAllowed)
		{
			_app = app;
			_services = services;
			_areActionsAllowed = areActionsAllowed;

			// Collect variables.
			var variables = _app.Variables;
			foreach (var variable in variables.VariableList)
				_variables.Add(new VariableProxy(services, variables, variable, areActionsAllowed, false));

			// Collect upgrades.
			foreach (var upgrade in _app.Upgrades.RegularUpgradeList)
				_regularUpgrades.Add(new UpgradeProxy(services, upgrade, UpgradeProxy.UpgradeType.Other, areActionsAllowed, false));
			foreach (var upgrade in _app.Upgrades.PrestigeUpgradeList)
				_prestigeUpgrades.Add(new UpgradeProxy(services, upgrade, UpgradeProxy.UpgradeType.Other, areActionsAllowed, false));
			foreach (var upgrade in _app.Upgrades.SupremacyUpgradeList)
				_supremacyUpgrades.Add(new UpgradeProxy(services, upgrade, UpgradeProxy.UpgradeType.Other, areActionsAllowed, false));
			foreach (var starBonus in _app.StarBonuses.StarBonusList)
				_starBonuses.Add(new UpgradeProxy(services, starBonus, UpgradeProxy.UpgradeType.Other, areActionsAllowed, false));
			foreach (var research in _app.Researches.ResearchList)
				_researchUpgrades.Add(new ResearchProxy(services, _app.Researches, research, areActionsAllowed, false));

			// Collect theories.
			foreach (var theory in _app.Theories.TheoryList)
				_theories.Add(new TheoryProxy(services, _app.Theories, theory, false, true, false));

			// Collect achievements.
			foreach (var achievement in _app.Achievements.AchievementList)
				_achievements.Add(new AchievementProxy(achievement, true));

			// Collect story chapters.
			foreach (var chapter in _app.Story.ChapterList)
				_storyChapters.Add(new StoryChapterProxy(chapter, true));

			// Initialize proxies.
			_automation = new AutomationProxy(_app.Automation, _app.Prestige, areActionsAllowed);
			_buyAmounts = new BuyAmountsProxy(_app.BuyAmounts, areActionsAllowed);
			_statistics = new StatisticsProxy(_app.Function, _app.Statistics);
			_settings = new SettingsProxy(_app.Options, areActionsAllowed);

			// Subscribe to active theory logic.
			OnActiveTheoryChanged();

			var theories = _app.Theories;
			theories.ActiveTheoryChanging += OnActiveTheoryChanging;
			theories.ActiveTheoryChanged += OnActiveTheoryChanged;

			// Subscribe to reset logic.
			_app.Prestige.PrePerform += OnPreReset;
			_app.Prestige.PostPerform += OnPostReset;
		}

		/// <summary>
		/// Must be called before this object is dropped; otherwise the App events keep referencing
		/// it and its handlers and callbacks keep running. It undoes every subscription the
		/// constructor and the item proxies made.
		/// </summary>
		internal void Unsubscribe()
		{
			foreach (var theory in _theories)
				theory.Unsubscribe();
			_activeTheory?.Unsubscribe();

			var theories = _app.Theories;
			theories.ActiveTheoryChanging -= OnActiveTheoryChanging;
			theories.ActiveTheoryChanged -= OnActiveTheoryChanged;

			_app.Prestige.PrePerform -= OnPreReset;
			_app.Prestige.PostPerform -= OnPostReset;
		}

		public BigNumberProxy f
		{
			get { return new BigNumberProxy(_app.Function.Value); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy t
		{
			get { return new BigNumberProxy(_app.Time.Value); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy dt
		{
			get { return new BigNumberProxy(_app.Time.Delta); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy acceleration
		{
			get { return new BigNumberProxy(_app.Time.AccelerationMultiplier); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy b
		{
			get { return new BigNumberProxy(_app.Function.B); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy db
		{
			get { return new BigNumberProxy(_app.Prestige.GetDeltaB()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy x
		{
			get { return new BigNumberProxy(_app.Variables.ComposeAll()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		/// <summary>
		/// Index 0 returns the composed variable value x, and index i above 0 reads Layers[i - 1];
		/// with 2 layers, xi(1) reads Layers[0] and xi(2) reads Layers[1], so the range runs up to
		/// Layers.Count.
		/// </summary>
		public BigNumberProxy xi(int index)
		{
			AssertionHelper.AssertRange(index, 0, _app.Function.Layers.Count);
			return index == 0 ? x : new BigNumberProxy(_app.Function.Layers[index - 1].Value);
		}

		public BigNumberProxy mu
		{
			get { return new BigNumberProxy(_app.PrestigeCurrency.Prestige); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy dmu
		{
			get { return new BigNumberProxy(_app.Prestige.GetDeltaMu()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy psi
		{
			get { return new BigNumberProxy(_app.PrestigeCurrency.Supremacy); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy dpsi
		{
			get { return new BigNumberProxy(_app.Prestige.GetDeltaPsi()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		/// <summary>
		/// stars is the usable amount, while starsTotal below reports the whole amount.
		/// </summary>
		public BigNumberProxy stars
		{
			get { return new BigNumberProxy(_app.Stars.UsableAmount); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy starsTotal
		{
			get { return new BigNumberProxy(_app.Stars.Amount); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy phi
		{
			get { return new BigNumberProxy(_app.Researches.ComposeAllPhi()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy tau
		{
			get { return new BigNumberProxy(_app.Theories.ComposeAllTau()); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy sigma
		{
			get { return new BigNumberProxy(_app.Students.UsableAmount); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BigNumberProxy sigmaTotal
		{
			get { return new BigNumberProxy(_app.Students.Amount); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public bool isRewardActive
		{
			get { return _app.Rewards.IsRewardActive; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public bool isCalculatingOfflineProgress
		{
			get { return _app.Session.IsCalculatingOfflineProgress; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public TheoryProxy activeTheory
		{
			get { return _activeTheory; }
			// A null value stops the active theory. A different theory, or any theory when none is
			// active, starts only if it is unlocked; a locked one is ignored without an error.
			// Assigning the theory that is already active does nothing.
			set
			{
				AssertActionsAllowed();

				if (_isActiveTheoryChanging)
					throw new Exception("Cannot change active theory now.");

				if (value == null)
				{
					_app.Theories.StopActiveTheory();
				}
				else if ((_app.Theories.ActiveTheory != null && value.id != _app.Theories.ActiveTheory.Id) || _app.Theories.ActiveTheory == null)
				{
					if (value.isUnlocked)
						_app.Theories.StartTheory(value.id);
				}
			}
		}

		/// <summary>
		/// Each read wraps the list again, so script can index it but cannot add or remove items.
		/// </summary>
		public IList<VariableProxy> variables
		{
			get { return _variables.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<UpgradeProxy> regularUpgrades
		{
			get { return _regularUpgrades.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<UpgradeProxy> prestigeUpgrades
		{
			get { return _prestigeUpgrades.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<UpgradeProxy> supremacyUpgrades
		{
			get { return _supremacyUpgrades.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<UpgradeProxy> starBonuses
		{
			get { return _starBonuses.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<ResearchProxy> researchUpgrades
		{
			get { return _researchUpgrades.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<TheoryProxy> theories
		{
			get { return _theories.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<AchievementProxy> achievements
		{
			get { return _achievements.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public IList<StoryChapterProxy> storyChapters
		{
			get { return _storyChapters.AsReadOnly(); }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public AutomationProxy automation
		{
			get { return _automation; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public BuyAmountsProxy buyAmounts
		{
			get { return _buyAmounts; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public StatisticsProxy statistics
		{
			get { return _statistics; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		public SettingsProxy settings
		{
			get { return _settings; }
			set { ExceptionHelper.ThrowErrorPropertyModified(); }
		}

		/// <summary>
		/// Unlike supremacy and graduate, no eligibility check is made here before performing the
		/// reset.
		/// </summary>
		public void prestige()
		{
			AssertActionsAllowed();

			if (_isResetting)
				ExceptionHelper.Throw("Cannot Prestige now.");

			_app.Prestige.Perform(ResetType.Prestige);
		}

		public void supremacy()
		{
			AssertActionsAllowed();

			if (_isResetting)
				ExceptionHelper.Throw("Cannot Supremacy now.");

			// Returns without effect while the lifetime cumulative function value is below 50
			// passed through Exp10 twice.
			if (_app.Statistics.LifetimeCumulativeFunctionValue < BigNumber.From(50).Exp10().Exp10())
				return;

			_app.Prestige.Perform(ResetType.Supremacy);
		}

		public void graduate()
		{
			AssertActionsAllowed();

			if (_isResetting)
				ExceptionHelper.Throw("Cannot Graduate now.");

			// Graduation needs both the SecondInfinity threshold and a nonzero student gain;
			// failing either returns without effect or error.
			if (_app.Statistics.LifetimeCumulativeFunctionValue < Prestige.SecondInfinity)
				return;

			if (_app.Prestige.GetDeltaStudents().IsZero)
				return;

			_app.Prestige.Perform(ResetType.Graduation);
		}

		public void buy(IEnumerable<UpgradeProxy> upgrades)
		{
			// Forwards the maximum amount with the toggle respected (ignoreToggle false).
			buy(upgrades, BuyAmount.Max);
		}

		/// <summary>
		/// The toggle is respected here (ignoreToggle false); the next overload lets the caller
		/// choose.
		/// </summary>
		public void buy(IEnumerable<UpgradeProxy> upgrades, int amount)
		{
			AssertBuyables(upgrades);
			_app.Buyer.BuyAll(ToBuyables(upgrades), new BuyAmount { Amount = amount }, false);
		}

		public void buy(IEnumerable<UpgradeProxy> upgrades, int amount, bool ignoreToggle)
		{
			AssertBuyables(upgrades);
			_app.Buyer.BuyAll(ToBuyables(upgrades), new BuyAmount { Amount = amount }, ignoreToggle);
		}

		/// <summary>
		/// Refunds run one upgrade at a time with the same amount, in the order the sequence yields
		/// them, with no toggle option.
		/// </summary>
		public void refund(IEnumerable<UpgradeProxy> upgrades, int amount)
		{
			AssertBuyables(upgrades);
			var buyAmount = new BuyAmount { Amount = amount };
			foreach (var upgrade in upgrades)
				_app.Buyer.Refund(upgrade.ToBuyable(), buyAmount);
		}

		/// <summary>
		/// The field receives callbackLocal's value when this method returns, so only an assignment
		/// made during the CreateAction call reaches it. Passing null clears the field.
		/// </summary>
		private void SetCallBack(string name, ref Action callback, object value)
		{
			Action callbackLocal = null;
			if (value != null)
			{
				FunctionCallHelper.CreateAction<Action>(_services.Context, name, value, (object c) => callbackLocal = (Action)c);
			}
			callback = callbackLocal;
		}

		/// <summary>
		/// Write-only: the getter always throws, so script can set a callback but not read it back.
		/// </summary>
		public object prePrestige
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(prePrestige), ref _prePrestige, value); }
		}

		public object postPrestige
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(postPrestige), ref _postPrestige, value); }
		}

		public object preSupremacy
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(preSupremacy), ref _preSupremacy, value); }
		}

		public object postSupremacy
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(postSupremacy), ref _postSupremacy, value); }
		}

		public object preGraduation
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(preGraduation), ref _preGraduation, value); }
		}

		public object postGraduation
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(postGraduation), ref _postGraduation, value); }
		}

		public object activeTheoryChanging
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(activeTheoryChanging), ref _activeTheoryChanging, value); }
		}

		public object activeTheoryChanged
		{
			get { throw new Exception("This property cannot be read."); }
			set { SetCallBack(nameof(activeTheoryChanged), ref _activeTheoryChanged, value); }
		}

		/// <summary>
		/// Rejects a base reward below 1, and returns 1 when no reward hook is supplied in the
		/// services.
		/// </summary>
		public int getMinigameReward(int baseReward)
		{
			AssertionHelper.AssertGE(baseReward, 1);
			return _services.GetMinigameReward?.Invoke(baseReward) ?? 1;
		}

		/// <summary>
		/// Does nothing when no hook is supplied, after the check that reward is at least 1.
		/// </summary>
		public void addMinigameReward(int reward)
		{
			AssertionHelper.AssertGE(reward, 1);
			_services.AddMinigameReward?.Invoke(reward);
		}

		/// <summary>
		/// The flag is set before the callback runs, so a prestige, supremacy or graduate call made
		/// from within it throws. ResetType values other than the three listed still set the flag
		/// but run no callback.
		/// </summary>
		private void OnPreReset(ResetType resetType)
		{
			_isResetting = true;

			switch (resetType)
			{
				case ResetType.Prestige:
					_prePrestige?.Invoke();
					break;
				case ResetType.Supremacy:
					_preSupremacy?.Invoke();
					break;
				case ResetType.Graduation:
					_preGraduation?.Invoke();
					break;
			}
		}

		/// <summary>
		/// The flag is cleared only after the post callback, so that callback cannot start another
		/// reset either.
		/// </summary>
		private void OnPostReset(ResetType resetType)
		{
			switch (resetType)
			{
				case ResetType.Prestige:
					_postPrestige?.Invoke();
					break;
				case ResetType.Supremacy:
					_postSupremacy?.Invoke();
					break;
				case ResetType.Graduation:
					_postGraduation?.Invoke();
					break;
			}

			_isResetting = false;
		}

		/// <summary>
		/// Setting the flag before the callback makes any activeTheory assignment inside the
		/// callback throw.
		/// </summary>
		private void OnActiveTheoryChanging()
		{
			_isActiveTheoryChanging = true;
			_activeTheoryChanging?.Invoke();
		}

		private void OnActiveTheoryChanged()
		{
			// The old proxy is unsubscribed before replacement, so it stops tracking the theory it
			// wrapped.
			_activeTheory?.Unsubscribe();
			_activeTheory = null;

			if (_app.Theories.ActiveTheory != null)
				_activeTheory = new TheoryProxy(_services, _app.Theories, _app.Theories.ActiveTheory, _areActionsAllowed, true, true);

			// The callback sees the new _activeTheory, and the flag is cleared only after it
			// returns, ending the window that OnActiveTheoryChanging opened.
			_activeTheoryChanged?.Invoke();
			_isActiveTheoryChanging = false;
		}

		/// <summary>
		/// The Select is lazy: each ToBuyable call runs only when BuyAll enumerates the result.
		/// </summary>
		private IEnumerable<Buyable> ToBuyables(IEnumerable<UpgradeProxy> upgrades)
		{
			return upgrades.Select(u => u.ToBuyable());
		}

		private void AssertActionsAllowed()
		{
			if (!_areActionsAllowed)
				ExceptionHelper.ThrowErrorActionNotAllowed();
		}

		/// <summary>
		/// Null always throws. If this proxy allows actions, the items are not checked. Otherwise
		/// the first upgrade whose own AreActionsAllowed is false makes AssertActionsAllowed throw,
		/// because _areActionsAllowed is false here. A set where every upgrade allows actions
		/// passes even though this proxy does not.
		/// </summary>
		private void AssertBuyables(IEnumerable<UpgradeProxy> buyables)
		{
			if (buyables == null)
				ExceptionHelper.Throw("'upgrades' cannot be null.");

			if (!_areActionsAllowed)
			{
				foreach (var buyable in buyables)
				{
					if (!buyable.AreActionsAllowed)
						AssertActionsAllowed();
				}
			}
		}
	}
}
