/*
 * Exposes one theory to scripts. Scripts can read its state and set its buy amounts. Unless the
 * proxy is read-only, they can also build the theory (currencies, four kinds of upgrades,
 * milestone costs, achievements, story chapters) and refresh its equations. The constructor wraps
 * what the theory already holds into proxy lists. Each create call asks the theory to add the item
 * and appends a proxy to the matching list, which scripts see only as read-only views. A read-only
 * flag blocks building and ticking, and an actions flag guards buy amounts, the auto-buyer and
 * publication. For the active theory, the proxy also runs the script's publishing and published
 * callbacks around the theories' publication events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Apart from its flags, its state is the proxy lists, the three special upgrade fields and the
    /// two callbacks. Nothing is ever removed from the lists.
    /// </summary>
    public class TheoryProxy
    {
        private Services _services;
        private TheoriesBase _theories;
        private Theory _theory;
        /// <summary>
        /// Guards buy amounts, the auto-buyer switch and publish. It does not block building the
        /// theory.
        /// </summary>
        private bool _areActionsAllowed;
        /// <summary>
        /// Rejects every create, invalidate, tick, clearGraph, scale and height call with "Access
        /// denied." It also makes the proxies of the existing currencies read-only.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Only an active theory's proxy subscribes to the publication events and accepts the
        /// publishing and published callbacks.
        /// </summary>
        private bool _isActiveTheory;

        /// <summary>
        /// Holds the proxies in the theory's own order first, then in the order scripts create
        /// them.
        /// </summary>
        private List<CurrencyProxy> _currencies = new List<CurrencyProxy>();
        private List<UpgradeProxy> _upgrades = new List<UpgradeProxy>();
        private List<UpgradeProxy> _permanentUpgrades = new List<UpgradeProxy>();
        private List<UpgradeProxy> _milestoneUpgrades = new List<UpgradeProxy>();
        private List<UpgradeProxy> _singularUpgrades = new List<UpgradeProxy>();
        /// <summary>
        /// Null until the theory has such an upgrade or a script creates one. A proxy created by a
        /// script is also appended to _permanentUpgrades.
        /// </summary>
        private UpgradeProxy _publicationUpgrade;
        private UpgradeProxy _buyAllUpgrade;
        private UpgradeProxy _autoBuyerUpgrade;
        /// <summary>
        /// True from the publishing event until the published event. While it is true, publish()
        /// refuses to run.
        /// </summary>
        private bool _isActiveTheoryPublishing = false;
        /// <summary>
        /// Null means no callback. These fields are assigned only through the write-only publishing
        /// and published properties.
        /// </summary>
        private Action _publishing = null;
        private Action _published = null;

        /// <summary>
        /// Filled only when the theory is a CustomTheory.
        /// </summary>
        private List<AchievementProxy> _achievements = new List<AchievementProxy>();
        private List<StoryChapterProxy> _storyChapters = new List<StoryChapterProxy>();

        /// <summary>
        /// Level cap given to regular and permanent upgrades whose cost model does not support
        /// additive sums (see AddUpgradeProxy).
        /// </summary>
        private readonly int _customCostMaxLevel = 2000;

        internal TheoryProxy(Services services, TheoriesBase theories, Theory theory,
            bool areActionsAllowed, bool isReadOnly, bool isActiveTheory)
        {
            _services = services;
            _theories = theories;
            _theory = theory;
            _areActionsAllowed = areActionsAllowed;
            _isReadOnly = isReadOnly;
            _isActiveTheory = isActiveTheory;

            // Currency proxies take the theory's read-only state. On a read-only theory they can
            // neither be written nor be charged by a new upgrade (see AssertCurrency).
            foreach (var currency in theory.CurrencyList)
            {
                _currencies.Add(new CurrencyProxy(currency, isReadOnly));
            }

            // Existing upgrades can be modified exactly when the theory is not read-only. Their
            // actions follow areActionsAllowed.
            bool canModifyUpgrades = !isReadOnly;

            foreach (var upgrade in theory.UpgradeList)
            {
                _upgrades.Add(new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Regular,
                    areActionsAllowed, canModifyUpgrades));
            }
            foreach (var upgrade in theory.PermanentUpgradeList)
            {
                _permanentUpgrades.Add(new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Permanent,
                    areActionsAllowed, canModifyUpgrades));
            }
            foreach (var upgrade in theory.MilestoneUpgradeList)
            {
                _milestoneUpgrades.Add(new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Milestone,
                    areActionsAllowed, canModifyUpgrades));
            }
            foreach (var upgrade in theory.SingularUpgradeList)
            {
                _singularUpgrades.Add(new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Singular,
                    areActionsAllowed, canModifyUpgrades));
            }
            // The three special upgrades are wrapped as permanent ones. Here they only go into
            // their own fields, not into _permanentUpgrades.
            if (theory.PublicationUpgrade != null)
            {
                _publicationUpgrade = new UpgradeProxy(_services, theory.PublicationUpgrade, UpgradeProxy.UpgradeType.Permanent,
                    areActionsAllowed, canModifyUpgrades);
            }
            if (theory.BuyAllUpgrade != null)
            {
                _buyAllUpgrade = new UpgradeProxy(_services, theory.BuyAllUpgrade, UpgradeProxy.UpgradeType.Permanent,
                    areActionsAllowed, canModifyUpgrades);
            }
            if (theory.AutoBuyerUpgrade != null)
            {
                _autoBuyerUpgrade = new UpgradeProxy(_services, theory.AutoBuyerUpgrade, UpgradeProxy.UpgradeType.Permanent,
                    areActionsAllowed, canModifyUpgrades);
            }

            // Existing achievements and story chapters are wrapped with true. Those made later by
            // createAchievement and createStoryChapter get false.
            var customTheory = _theory as CustomTheory;
            if (customTheory != null)
            {
                foreach (var achievement in customTheory.AchievementList)
                {
                    _achievements.Add(new AchievementProxy(achievement, true));
                }

                foreach (var storyChapter in customTheory.StoryChapterList)
                {
                    _storyChapters.Add(new StoryChapterProxy(storyChapter, true));
                }
            }

            // A subscription keeps a reference to this proxy in the theories object until
            // Unsubscribe removes it.
            if (isActiveTheory)
            {
                _theories.ActiveTheoryPublishing += OnActiveTheoryPublishing;
                _theories.ActiveTheoryPublished += OnActiveTheoryPublished;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in the constructor. After it, publication events no longer
        /// run this proxy's callbacks and no longer set its publishing flag.
        /// </summary>
        internal void Unsubscribe()
        {
            _theories.ActiveTheoryPublishing -= OnActiveTheoryPublishing;
            _theories.ActiveTheoryPublished -= OnActiveTheoryPublished;
        }

        /// <summary>
        /// Every setter in this group throws, so a script that assigns to these properties gets an
        /// error.
        /// </summary>
        public int id
        {
            get => _theory.Id;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public string name
        {
            get => _theory.Name;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public string symbol
        {
            get => _theory.Symbol;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public string latexSymbol
        {
            get => _theory.LatexSymbol;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public bool isUnlocked
        {
            get => _theory.IsUnlocked;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// Each read returns a new read-only wrapper over the live list, so an earlier-read view
        /// also shows items created afterwards.
        /// </summary>
        public IList<CurrencyProxy> currencies
        {
            get => _currencies.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public IList<UpgradeProxy> upgrades
        {
            get => _upgrades.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public IList<UpgradeProxy> permanentUpgrades
        {
            get => _permanentUpgrades.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public IList<UpgradeProxy> milestoneUpgrades
        {
            get => _milestoneUpgrades.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public IList<UpgradeProxy> singularUpgrades
        {
            get => _singularUpgrades.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public UpgradeProxy publicationUpgrade
        {
            get => _publicationUpgrade;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public UpgradeProxy buyAllUpgrade
        {
            get => _buyAllUpgrade;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public UpgradeProxy autoBuyerUpgrade
        {
            get => _autoBuyerUpgrade;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public bool isPublicationAvailable
        {
            get => _theory.PublicationAvailable;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public bool isBuyAllAvailable
        {
            get => _theory.BuyAllAvailable;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public bool isAutoBuyerAvailable
        {
            get => _theory.AutoBuyerAvailable;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// The setter checks only areActionsAllowed, not read-only.
        /// </summary>
        public bool isAutoBuyerActive
        {
            get => _theory.AutoBuyerActive;
            set
            {
                AssertActionsAllowed();
                _theory.AutoBuyerActive = value;
            }
        }
        public BigNumberProxy tau
        {
            get => ToProxy(_theory.Tau);
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public BigNumberProxy tauPublished
        {
            get => ToProxy(_theory.LastPublication);
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// Passes the last published tau to GetBonus as it is, without the zero test and minimum of
        /// one used by the next two members.
        /// </summary>
        public BigNumberProxy publicationMultiplier
        {
            get => ToProxy(_theory.GetBonus(_theory.LastPublication));
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// The multiplier is 1 while tau is zero or less. Otherwise the bonus is raised to at least
        /// 1, so a bonus of 0.4 gives 1 and a bonus of 3 stays 3.
        /// </summary>
        public BigNumberProxy nextPublicationMultiplier
        {
            get => _theory.Tau <= BigNumber.Zero
                ? BigNumberProxy.ONE
                : ToProxy(_theory.GetBonus(_theory.Tau).Max(BigNumber.One));
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// Applies the rule of nextPublicationMultiplier to any given tau: null throws, zero or
        /// less gives ONE, otherwise the bonus with a minimum of one.
        /// </summary>
        public BigNumberProxy getPublicationMultiplier(BigNumberProxy tau)
        {
            AssertionHelper.AssertNotNull(nameof(tau), tau);
            if (tau <= BigNumberProxy.ZERO)
            {
                return BigNumberProxy.ONE;
            }
            return ToProxy(_theory.GetBonus(tau.ToBigNumber()).Max(BigNumber.One));
        }
        public bool canPublish
        {
            get => _theory.CanPublish();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public int milestonesUnused
        {
            get => _theory.GetMilestoneUpgradesLeft();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public int milestonesTotal
        {
            get => _theory.TotalMilestoneDone;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public BigNumberProxy nextMilestone
        {
            get => ToProxy(_theory.GetNextMilestone());
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }

        public string primaryEquation
        {
            get => _theory.PrimaryEquation;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public string secondaryEquation
        {
            get => _theory.SecondaryEquation;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public string tertiaryEquation
        {
            get => _theory.TertiaryEquation;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// A null list of quaternary values counts as zero entries.
        /// </summary>
        public int quaternaryCount
        {
            get => _theory.QuaternaryValues?.Count ?? 0;
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        /// <summary>
        /// Throws when there are no entries. Otherwise it passes 0 and Count - 1 to AssertRange as
        /// the bounds, so with three entries the bounds are 0 and 2. quaternaryValue checks the
        /// same way.
        /// </summary>
        public string quaternaryName(int index)
        {
            if (_theory.QuaternaryValues == null || _theory.QuaternaryValues.Count == 0)
            {
                ExceptionHelper.Throw("There are no quaternary entries.");
            }
            AssertionHelper.AssertRange(index, 0, _theory.QuaternaryValues.Count - 1);
            return _theory.QuaternaryValues[index].Name;
        }
        public string quaternaryValue(int index)
        {
            if (_theory.QuaternaryValues == null || _theory.QuaternaryValues.Count == 0)
            {
                ExceptionHelper.Throw("There are no quaternary entries.");
            }
            AssertionHelper.AssertRange(index, 0, _theory.QuaternaryValues.Count - 1);
            return _theory.QuaternaryValues[index].Value;
        }
        /// <summary>
        /// Scale and height setters need a theory that is not read-only and a value that passes
        /// AssertScale or AssertHeight.
        /// </summary>
        public double primaryEquationScale
        {
            get => _theory.PrimaryEquationScale;
            set
            {
                AssertNotReadOnly();
                AssertScale(value);
                _theory.PrimaryEquationScale = value;
            }
        }
        public double primaryEquationHeight
        {
            get => _theory.PrimaryEquationHeight;
            set
            {
                AssertNotReadOnly();
                AssertHeight(value);
                _theory.PrimaryEquationHeight = value;
            }
        }
        public double secondaryEquationScale
        {
            get => _theory.SecondaryEquationScale;
            set
            {
                AssertNotReadOnly();
                AssertScale(value);
                _theory.SecondaryEquationScale = value;
            }
        }
        public double secondaryEquationHeight
        {
            get => _theory.SecondaryEquationHeight;
            set
            {
                AssertNotReadOnly();
                AssertHeight(value);
                _theory.SecondaryEquationHeight = value;
            }
        }

        public IList<AchievementProxy> achievements
        {
            get => _achievements.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }
        public IList<StoryChapterProxy> storyChapters
        {
            get => _storyChapters.AsReadOnly();
            set => ExceptionHelper.ThrowErrorPropertyModified();
        }

        /// <summary>
        /// Checked the same way as in BuyAmountsProxy: permission first, then the value.
        /// </summary>
        public int buyAmountUpgrades
        {
            get => _theory.UpgradesBuyAmount.Amount;
            set => _theory.UpgradesBuyAmount.Amount = AssertBuyAmount(value);
        }
        public int buyAmountPermanentUpgrades
        {
            get => _theory.PermanentUpgradesBuyAmount.Amount;
            set => _theory.PermanentUpgradesBuyAmount.Amount = AssertBuyAmount(value);
        }

        private int AssertBuyAmount(int amount)
        {
            // It makes no sense to set the buy amount for inactive theory or read-only theory.
            if (!_areActionsAllowed)
            {
                ExceptionHelper.ThrowErrorActionNotAllowed();
            }

            // Only the five BuyAmount constants pass. For example, 50 goes on to the error.
            switch (amount)
            {
                case BuyAmount.One:
                case BuyAmount.Ten:
                case BuyAmount.TwentyFive:
                case BuyAmount.Hundred:
                case BuyAmount.Max:
                    return amount;
            }

            ExceptionHelper.Throw("The amount must be either 1, 10, 25, 100, or -1 (for maxmimum).");
            return BuyAmount.One;
        }

        /// <summary>
        /// With no arguments the currency is ρ, written \rho in LaTeX. With one symbol, that text
        /// is used for both.
        /// </summary>
        public CurrencyProxy createCurrency()
        {
            return createCurrency("ρ", "\\rho");
        }
        public CurrencyProxy createCurrency(string symbol)
        {
            return createCurrency(symbol, symbol);
        }
        /// <summary>
        /// Null symbols are rejected, but empty ones pass. The new proxy is always writable.
        /// </summary>
        public CurrencyProxy createCurrency(string symbol, string latexSymbol)
        {
            AssertNotReadOnly();
            AssertCurrencySymbol(symbol, latexSymbol);
            return AddCurrencyProxy(_theory.AddCurrency(symbol, latexSymbol));
        }

        /// <summary>
        /// The checks run in order: read-only, duplicate id, currency, cost. The first one to fail
        /// gives the error. Ids are compared only against regular upgrades, so a permanent upgrade
        /// may use the same id as a regular one.
        /// </summary>
        public UpgradeProxy createUpgrade(int id, CurrencyProxy currency, CostProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_upgrades, id);
            AssertCurrency(currency);
            AssertCost(cost);
            return AddUpgradeProxy(_theory.AddUpgrade(new TheoryUpgrade(
                id, ToCurrency(currency), ToCost(cost))));
        }

        /// <summary>
        /// Same checks as createUpgrade, with ids compared against the permanent upgrades.
        /// </summary>
        public UpgradeProxy createPermanentUpgrade(int id, CurrencyProxy currency, CostProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_permanentUpgrades, id);
            AssertCurrency(currency);
            AssertCost(cost);
            return AddPermanentUpgradeProxy(_theory.AddPermanentUpgrade(new TheoryUpgrade(
                id, ToCurrency(currency), ToCost(cost))));
        }

        /// <summary>
        /// Milestone upgrades get no currency and no cost model, only MaxLevel. Their ids are
        /// compared against milestone upgrades alone.
        /// </summary>
        public UpgradeProxy createMilestoneUpgrade(int id, int maxLevel)
        {
            AssertNotReadOnly();
            AssertIdUnused(_milestoneUpgrades, id);
            return AddMilestoneUpgradeProxy(_theory.AddMilestoneUpgrade(new TheoryUpgrade(
                id, null, null)
                {
                    MaxLevel = maxLevel
                }));
        }

        /// <summary>
        /// Same checks as createUpgrade, with ids compared against the singular upgrades only.
        /// </summary>
        public UpgradeProxy createSingularUpgrade(int id, CurrencyProxy currency, CostProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_singularUpgrades, id);
            AssertCurrency(currency);
            AssertCost(cost);
            return AddSingularUpgradeProxy(_theory.AddSingularUpgrade(new TheoryUpgrade(
                id, ToCurrency(currency), ToCost(cost))));
        }

        /// <summary>
        /// Publication, buy-all and auto-buyer upgrades share the permanent upgrades' ids. Each is
        /// appended to _permanentUpgrades and also stored in its own field. A second call replaces
        /// the field, and the earlier proxy stays in the list.
        /// </summary>
        public UpgradeProxy createPublicationUpgrade(int id, CurrencyProxy currency, BigNumberProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_permanentUpgrades, id);
            AssertCurrency(currency);
            AssertBigNumberCost(cost);
            _publicationUpgrade = AddPermanentUpgradeProxy(_theory.AddPublicationUpgrade(
                id, ToCurrency(currency), cost.ToBigNumber()));
            return _publicationUpgrade;
        }

        /// <summary>
        /// The numeric overloads wrap the number and call the BigNumber version, so the same checks
        /// apply.
        /// </summary>
        public UpgradeProxy createPublicationUpgrade(int id, CurrencyProxy currency, double cost)
        {
            return createPublicationUpgrade(id, currency, new BigNumberProxy(cost));
        }

        public UpgradeProxy createBuyAllUpgrade(int id, CurrencyProxy currency, BigNumberProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_permanentUpgrades, id);
            AssertCurrency(currency);
            AssertBigNumberCost(cost);
            _buyAllUpgrade = AddPermanentUpgradeProxy(_theory.AddBuyAllUpgrade(
                id, ToCurrency(currency), cost.ToBigNumber()));
            return _buyAllUpgrade;
        }

        public UpgradeProxy createBuyAllUpgrade(int id, CurrencyProxy currency, double cost)
        {
            return createBuyAllUpgrade(id, currency, new BigNumberProxy(cost));
        }

        public UpgradeProxy createAutoBuyerUpgrade(int id, CurrencyProxy currency, BigNumberProxy cost)
        {
            AssertNotReadOnly();
            AssertIdUnused(_permanentUpgrades, id);
            AssertCurrency(currency);
            AssertBigNumberCost(cost);
            _autoBuyerUpgrade = AddPermanentUpgradeProxy(_theory.AddAutoBuyerUpgrade(
                id, ToCurrency(currency), cost.ToBigNumber()));
            return _autoBuyerUpgrade;
        }

        public UpgradeProxy createAutoBuyerUpgrade(int id, CurrencyProxy currency, double cost)
        {
            return createAutoBuyerUpgrade(id, currency, new BigNumberProxy(cost));
        }

        /// <summary>
        /// The model goes to the theory as it is. Unlike upgrades, no level cap is set here for a
        /// model without additive sums.
        /// </summary>
        public void setMilestoneCost(CostProxy cost)
        {
            AssertNotReadOnly();
            AssertCost(cost);
            _theory.SetMilestoneCostModel(ToCost(cost));
        }

        /// <summary>
        /// The invalidate calls only forward to the theory. A read-only theory rejects them.
        /// </summary>
        public void invalidatePrimaryEquation()
        {
            AssertNotReadOnly();
            _theory.InvalidatePrimaryEquation();
        }
        public void invalidateSecondaryEquation()
        {
            AssertNotReadOnly();
            _theory.InvalidateSecondaryEquation();
        }
        public void invalidateTertiaryEquation()
        {
            AssertNotReadOnly();
            _theory.InvalidateTertiaryEquation();
        }
        public void invalidateQuaternaryValues()
        {
            AssertNotReadOnly();
            _theory.InvalidateQuaternaryValues();
        }

        /// <summary>
        /// Also run by every milestone upgrade proxy created here when its max level changes (see
        /// AddMilestoneUpgradeProxy).
        /// </summary>
        public void invalidateMaxMilestones()
        {
            AssertNotReadOnly();
            _theory.InvalidateMaxMilestones();
        }

        /// <summary>
        /// Raises the theory's ClearGraphRequested. Nothing happens when no handler is attached.
        /// </summary>
        public void clearGraph()
        {
            AssertNotReadOnly();
            _theory.ClearGraphRequested?.Invoke();
        }

        /// <summary>
        /// Both numbers must pass AssertionHelper.AssertNumber before DoTick receives them.
        /// </summary>
        public void tick(double elapsedTime, double multiplier)
        {
            AssertNotReadOnly();
            AssertionHelper.AssertNumber(elapsedTime);
            AssertionHelper.AssertNumber(multiplier);
            _theory.DoTick(elapsedTime, multiplier);
        }

        /// <summary>
        /// The checks read this proxy's theory, while the publication itself goes through
        /// _theories.PublishActiveTheory. When publication is unavailable or not possible yet, the
        /// call does nothing and gives no error. While a publication is in progress, including from
        /// inside the publishing and published callbacks, the call throws.
        /// </summary>
        public void publish()
        {
            AssertActionsAllowed();
            if (_isActiveTheoryPublishing)
            {
                ExceptionHelper.Throw("Cannot publish now.");
            }
            if (_theory.PublicationAvailable && _theory.CanPublish())
            {
                _theories.PublishActiveTheory();
            }
        }

        /// <summary>
        /// A lambda cannot capture a ref parameter, so the wrapper goes through callbackLocal and
        /// reaches the field after CreateAction returns. The wrapper takes no parameters. It does
        /// nothing while the context holds an error, and it stores a failure on the context
        /// labelled with the callback's name. A later assignment replaces the earlier callback.
        /// </summary>
        private void SetCallBack(string name, ref Action callback, object value)
        {
            if (!_isActiveTheory)
            {
                ExceptionHelper.Throw($"Cannot set the '{name}' callback on an inactive theory.");
            }
            AssertionHelper.AssertNotNull(name, value); // Not validating further.
            Action callbackLocal = null;
            FunctionCallHelper.CreateAction<Action>(_services.Context, name, value, c => callbackLocal = (Action)c);
            callback = callbackLocal;
        }
        /// <summary>
        /// Write-only: scripts assign a function, and reading throws.
        /// </summary>
        public object publishing
        {
            get => throw new Exception("This property cannot be read.");
            set => SetCallBack(nameof(publishing), ref _publishing, value);
        }
        public object published
        {
            get => throw new Exception("This property cannot be read.");
            set => SetCallBack(nameof(published), ref _published, value);
        }

        /// <summary>
        /// The flag is set before the publishing callback and cleared after the published callback,
        /// so a publish() call from either callback throws.
        /// </summary>
        private void OnActiveTheoryPublishing()
        {
            _isActiveTheoryPublishing = true;
            _publishing?.Invoke();
        }
        private void OnActiveTheoryPublished()
        {
            _published?.Invoke();
            _isActiveTheoryPublishing = false;
        }

        /// <summary>
        /// An empty name is rejected before the theory is touched. A null result from
        /// AddAchievementCategory means the id is already in use.
        /// </summary>
        public AchievementCategoryProxy createAchievementCategory(int id, string name)
        {
            AssertNotReadOnly();
            var customTheory = _theory as CustomTheory;
            if (customTheory == null)
            {
                ExceptionHelper.Throw("This action can only be executed on a custom theory.");
            }
            if (string.IsNullOrEmpty(name))
            {
                ExceptionHelper.Throw("'name' cannot be null or empty.");
            }
            var category = customTheory.AddAchievementCategory(id, name);
            if (category == null)
            {
                ExceptionHelper.Throw("Achievement category id already in use.");
            }
            return CreateAchievementCategoryProxy(category);
        }

        /// <summary>
        /// The public overloads all pass eight arguments: a null category when none is given, a
        /// hint only for secret achievements, and a null progress when none is given.
        /// </summary>
        public AchievementProxy createAchievement(int id, string name, string description, object unlockCondition)
        {
            return CreateAchievement(id, null, name, description, null, false, unlockCondition, null);
        }
        public AchievementProxy createAchievement(int id, string name, string description,
            object unlockCondition, object progress)
        {
            return CreateAchievement(id, null, name, description, null, false, unlockCondition, progress);
        }
        public AchievementProxy createSecretAchievement(int id, string name, string description,
            string hint, object unlockCondition)
        {
            return CreateAchievement(id, null, name, description, hint, true, unlockCondition, null);
        }
        private AchievementProxy CreateAchievement(int id, string name, string description, string hint, bool isSecret,
            object unlockCondition, object progress)
        {
            return CreateAchievement(id, null, name, description, hint, isSecret, unlockCondition, progress);
        }
        public AchievementProxy createAchievement(int id, AchievementCategoryProxy category,
            string name, string description, object unlockCondition)
        {
            return CreateAchievement(id, category, name, description, null, false, unlockCondition, null);
        }
        public AchievementProxy createAchievement(int id, AchievementCategoryProxy category,
            string name, string description, object unlockCondition, object progress)
        {
            return CreateAchievement(id, category, name, description, null, false, unlockCondition, progress);
        }
        public AchievementProxy createSecretAchievement(int id, AchievementCategoryProxy category,
            string name, string description, string hint, object unlockCondition)
        {
            return CreateAchievement(id, category, name, description, hint, true, unlockCondition, null);
        }
        /// <summary>
        /// All arguments are checked before anything is wrapped. Wrapping rejects an
        /// unlockCondition or progress that is not a function value. Errors are labelled with the
        /// id, e.g. "unlockCondition (Achievement id: 3): ...". The wrappers give false or 0 when
        /// the call fails or the context already holds an error. A duplicate id shows up only
        /// afterwards, when AddAchievement returns null.
        /// </summary>
        private AchievementProxy CreateAchievement(int id, AchievementCategoryProxy category,
            string name, string description, string hint, bool isSecret, object unlockCondition, object progress)
        {
            AssertNotReadOnly();
            var customTheory = _theory as CustomTheory;
            if (customTheory == null)
            {
                ExceptionHelper.Throw("This action can only be executed on a custom theory.");
            }
            if (string.IsNullOrEmpty(name))
            {
                ExceptionHelper.Throw("'name' cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(description))
            {
                ExceptionHelper.Throw("'description' cannot be null or empty.");
            }
            if (unlockCondition == null)
            {
                ExceptionHelper.Throw("'unlockCondition' cannot be null.");
            }
            if (isSecret && string.IsNullOrEmpty(hint))
            {
                ExceptionHelper.Throw("'hint' cannot be null or empty.");
            }
            Func<bool> safeUnlockCondition = null;
            FunctionCallHelper.CreateFunc<bool>(_services.Context, $"unlockCondition (Achievement id: {id})", unlockCondition,
                c => safeUnlockCondition = c, () => false);
            // Stays null when no progress function is given, and is passed to the theory as null.
            Func<double> safeProgress = null;
            if (progress != null)
            {
                FunctionCallHelper.CreateFunc<double>(_services.Context, $"progress (Achievement id: {id})", progress,
                    c => safeProgress = c, () => 0d);
            }
            // A missing hint is stored as an empty string.
            var achievement = customTheory.AddAchievement(id, category?.Category, name, description,
                hint ?? "", isSecret, safeUnlockCondition, safeProgress);
            if (achievement == null)
            {
                ExceptionHelper.Throw("Achievement id already in use.");
            }
            return AddAchievementProxy(achievement);
        }

        public StoryChapterProxy createStoryChapter(int id, string title, string text, object unlockCondition)
        {
            AssertNotReadOnly();
            var customTheory = _theory as CustomTheory;
            if (customTheory == null)
            {
                ExceptionHelper.Throw("This action can only be executed on a custom theory.");
            }
            if (string.IsNullOrEmpty(title))
            {
                ExceptionHelper.Throw("'title' cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(text))
            {
                ExceptionHelper.Throw("'text' cannot be null or empty.");
            }
            if (unlockCondition == null)
            {
                ExceptionHelper.Throw("'unlockCondition' cannot be null.");
            }
            // Wrapped like an achievement's condition: a failing call counts as false, and its
            // error is labelled with the chapter id.
            Func<bool> safeUnlockCondition = null;
            FunctionCallHelper.CreateFunc<bool>(_services.Context, $"unlockCondition (Story Chapter id: {id})", unlockCondition,
                c => safeUnlockCondition = c, () => false);
            // Splits on '\n' only. "a\nb" gives two lines, a trailing newline leaves an empty last
            // line, and "a\r\nb" keeps '\r' at the end of the first line.
            var storyChapterText = text.Split('\n').ToList();
            var storyChapter = customTheory.AddStoryChapter(id, title, storyChapterText, safeUnlockCondition);
            if (storyChapter == null)
            {
                ExceptionHelper.Throw("Story chapter id already in use.");
            }
            return AddStoryChapterProxy(storyChapter);
        }

        /// <summary>
        /// Pause and resume only set CustomTheory.Paused, and any other theory throws. Neither
        /// checks the read-only or actions flags.
        /// </summary>
        public void pause()
        {
            var customTheory = _theory as CustomTheory;
            if (customTheory != null)
            {
                customTheory.Paused = true;
            }
            else
            {
                ExceptionHelper.Throw("This theory cannot be paused.");
            }
        }

        public void resume()
        {
            var customTheory = _theory as CustomTheory;
            if (customTheory != null)
            {
                customTheory.Paused = false;
            }
            else
            {
                ExceptionHelper.Throw("This theory cannot be paused.");
            }
        }

        /// <summary>
        /// Services.ResetTheory decides whether a reset happens. A false result becomes a script
        /// error.
        /// </summary>
        public void reset()
        {
            if (!_services.ResetTheory(_theory))
            {
                ExceptionHelper.Throw("This theory cannot be reset.");
            }
        }

        /// <summary>
        /// Newly created currencies are wrapped as writable.
        /// </summary>
        private CurrencyProxy AddCurrencyProxy(ICurrencyModel currency)
        {
            _currencies.Add(new CurrencyProxy(currency, false));
            return _currencies.Last();
        }

        /// <summary>
        /// New proxies are created with actions allowed and modifiable, whatever this proxy's flags
        /// are. Only the create methods call this, after their read-only check. A cost model
        /// without additive sums gets the 2000-level cap.
        /// </summary>
        private UpgradeProxy AddUpgradeProxy(Buyable upgrade)
        {
            var upgradeProxy = new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Regular, true, true);
            if (!upgrade.CostModel.SupportsAdditive())
            {
                upgradeProxy.ForcedMaxLevel = _customCostMaxLevel;
            }
            _upgrades.Add(upgradeProxy);
            return _upgrades.Last();
        }

        private UpgradeProxy AddPermanentUpgradeProxy(Buyable upgrade)
        {
            var upgradeProxy = new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Permanent, true, true);
            if (!upgrade.CostModel.SupportsAdditive())
            {
                upgradeProxy.ForcedMaxLevel = _customCostMaxLevel;
            }
            _permanentUpgrades.Add(upgradeProxy);
            return _permanentUpgrades.Last();
        }

        /// <summary>
        /// Each milestone upgrade re-runs invalidateMaxMilestones when its max level changes. That
        /// goes through AssertNotReadOnly, which passes because only a proxy that is not read-only
        /// creates milestone upgrades.
        /// </summary>
        private UpgradeProxy AddMilestoneUpgradeProxy(Buyable upgrade)
        {
            var upgradeProxy = new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Milestone, true, true);
            upgradeProxy.OnMaxLevelChanged += () => invalidateMaxMilestones();
            _milestoneUpgrades.Add(upgradeProxy);
            return upgradeProxy;
        }

        /// <summary>
        /// Singular upgrades get no level cap, whatever their cost model is.
        /// </summary>
        private UpgradeProxy AddSingularUpgradeProxy(Buyable upgrade)
        {
            _singularUpgrades.Add(new UpgradeProxy(_services, upgrade, UpgradeProxy.UpgradeType.Singular, true, true));
            return _singularUpgrades.Last();
        }

        private AchievementCategoryProxy CreateAchievementCategoryProxy(AchievementCategory category)
        {
            return new AchievementCategoryProxy(category);
        }

        /// <summary>
        /// Wrapped with false, unlike the achievements found by the constructor, which get true.
        /// </summary>
        private AchievementProxy AddAchievementProxy(Achievement achievement)
        {
            _achievements.Add(new AchievementProxy(achievement, false));
            return _achievements.Last();
        }

        private StoryChapterProxy AddStoryChapterProxy(StoryChapter storyChapter)
        {
            _storyChapters.Add(new StoryChapterProxy(storyChapter, false));
            return _storyChapters.Last();
        }

        private BigNumberProxy ToProxy(BigNumber value)
        {
            return new BigNumberProxy(value);
        }

        /// <summary>
        /// ToCurrency and ToCost expect arguments that have already passed AssertCurrency or
        /// AssertCost.
        /// </summary>
        private ICurrencyModel ToCurrency(CurrencyProxy currency)
        {
            return currency.ToCurrency();
        }

        private ICostModel ToCost(CostProxy cost)
        {
            return cost.ToCostModel();
        }

        private void AssertNotReadOnly()
        {
            if (_isReadOnly)
            {
                ExceptionHelper.Throw("Access denied.");
            }
        }

        /// <summary>
        /// Compares the proxies' id property within the given list only.
        /// </summary>
        private void AssertIdUnused(List<UpgradeProxy> upgrades, int id)
        {
            if (upgrades.Exists(u => u.id == id))
            {
                ExceptionHelper.Throw("Upgrade id already in use.");
            }
        }

        /// <summary>
        /// Negative values fail first, then NaN and the infinities. So -1 and negative infinity
        /// report the sign, while NaN and positive infinity report the finiteness. AssertHeight
        /// applies the same rules.
        /// </summary>
        private void AssertScale(double value)
        {
            if (value < 0)
            {
                ExceptionHelper.Throw("The value must be greater or equal to zero.");
            }
            if (double.IsInfinity(value) || double.IsNaN(value))
            {
                ExceptionHelper.Throw("The value must be finite.");
            }
        }

        private void AssertHeight(double value)
        {
            if (value < 0)
            {
                ExceptionHelper.Throw("The value must be greater or equal to zero.");
            }
            if (double.IsInfinity(value) || double.IsNaN(value))
            {
                ExceptionHelper.Throw("The value must be finite.");
            }
        }

        private void AssertCurrencySymbol(string symbol, string latexString)
        {
            if (symbol == null)
            {
                ExceptionHelper.Throw("The currency symbol cannot be null.");
            }
            if (latexString == null)
            {
                ExceptionHelper.Throw("The currency LaTeX symbol cannot be null.");
            }
        }

        /// <summary>
        /// Rejects a currency proxy from a read-only theory, so upgrades only charge writable
        /// currencies.
        /// </summary>
        private void AssertCurrency(CurrencyProxy currency)
        {
            if (currency == null)
            {
                ExceptionHelper.Throw("The currency cannot be null.");
            }
            if (currency.IsReadOnly())
            {
                ExceptionHelper.Throw("This currency cannot be used for this upgrade.");
            }
        }

        private void AssertCost(CostProxy cost)
        {
            if (cost == null)
            {
                ExceptionHelper.Throw("The cost cannot be null.");
            }
        }
        /// <summary>
        /// ReferenceEquals tests for null without going through any equality operator
        /// BigNumberProxy may define. The sign is then compared against ZERO.
        /// </summary>
        private void AssertBigNumberCost(BigNumberProxy cost)
        {
            if (ReferenceEquals(cost, null))
            {
                ExceptionHelper.Throw("The cost cannot be null.");
            }
            if (cost < BigNumberProxy.ZERO)
            {
                ExceptionHelper.Throw("The cost cannot be negative.");
            }
        }
        /// <summary>
        /// Used by the auto-buyer setter and publish. The buy amounts check the same flag inside
        /// AssertBuyAmount.
        /// </summary>
        private void AssertActionsAllowed()
        {
            if (!_areActionsAllowed)
            {
                ExceptionHelper.ThrowErrorActionNotAllowed();
            }
        }
    }
}
