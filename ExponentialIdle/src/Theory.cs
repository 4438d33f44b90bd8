/*
 * Serves as the base for a theory: it owns currencies, four upgrade lists, tau, publication state
 * and milestone progress, while subclasses supply the equations, the bonus formula and the
 * per-tick simulation. Each DoTick runs the subclass tick, raises Tau to the first currency if
 * that is higher, then turns log10 of tau into completed milestones through the milestone cost
 * model. Milestone upgrades are paid from a derived currency equal to milestones completed minus
 * milestone levels bought. Equation strings and quaternary entries are built on first read and
 * cached until an Invalidate method sets them back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle
{
   public abstract class Theory : NotifyPropertyChangedBase
   {
      #region Subscripts
      private static BigNumber _maxCurrency = BigNumber.From(500).Exp10();
      /// <summary>
      /// Unicode subscript digits indexed by digit value, read by GetSubscript.
      /// </summary>
      private static char[] _subscripts = new char[10] { '₀', '₁', '₂', '₃', '₄', '₅', '₆', '₇', '₈', '₉'};
      #endregion

      public int Id { get; private set; }
      public string Symbol { get; private set; }
      public string LatexSymbol { get; private set; }
      public string Name { get; protected set; }

      protected TheoryLocalization LocalizationHelper { get; } = new TheoryLocalization();

      public bool IsUnlocked { get; set; }

      public Buyable PublicationUpgrade { get; private set; }
      public Buyable BuyAllUpgrade { get; private set; }
      public Buyable AutoBuyerUpgrade { get; private set; }

      /// <summary>
      /// Each availability flag is true only after its upgrade has been added and bought once; all
      /// three upgrades are created with MaxLevel 1.
      /// </summary>
      public bool PublicationAvailable
      {
         get => PublicationUpgrade != null && PublicationUpgrade.Level > 0;
      }
      public bool BuyAllAvailable
      {
         get => BuyAllUpgrade != null && BuyAllUpgrade.Level > 0;
      }
      public bool AutoBuyerAvailable
      {
         get => AutoBuyerUpgrade != null && AutoBuyerUpgrade.Level > 0;
      }
      public bool AutoBuyerActive { get; set; }

      public int TotalMilestoneDone { get; set; }

      /// <summary>
      /// DoTick compares the cost at the current milestone count against log10 of tau, and
      /// GetNextMilestone raises the cost back with Exp10, so the costs are exponents of ten.
      /// </summary>
      private ICostModel _milestoneCostModel = new LinearCostModel(25, 25);

      public DelegateAdditiveCurrencyModel MilestoneCurrencyModel { get; private set; }
      public ICostModel MilestoneCostModel
      {
         get => _milestoneCostModel;
      }
      public int MaxMilestone
      {
         get => _maxMilestone;
      }

      private string _primaryEquation;
      private string _secondaryEquation;
      private string _tertiaryEquation;
      private List<QuaternaryEntry> _quaternaryValues;

      /// <summary>
      /// Null means not built yet: the getter calls GetPrimaryEquation once and caches the result,
      /// and InvalidatePrimaryEquation sets it to null so the next read rebuilds it. The secondary
      /// and tertiary equations and the quaternary values follow the same pattern.
      /// </summary>
      public string PrimaryEquation
      {
         get
         {
            if (_primaryEquation == null)
               _primaryEquation = GetPrimaryEquation();

            return _primaryEquation;
         }
         set => _primaryEquation = value;
      }
      public string SecondaryEquation
      {
         get
         {
            if (_secondaryEquation == null)
               _secondaryEquation = GetSecondaryEquation();

            return _secondaryEquation;
         }
         set => _secondaryEquation = value;
      }
      public string TertiaryEquation
      {
         get
         {
            if (_tertiaryEquation == null)
               _tertiaryEquation = GetTertiaryEquation();

            return _tertiaryEquation;
         }
         set => _tertiaryEquation = value;
      }
      /// <summary>
      /// The default GetQuaternaryEntries returns null, so unless a subclass overrides it, it is
      /// called again on every read.
      /// </summary>
      public List<QuaternaryEntry> QuaternaryValues
      {
         get
         {
            if (_quaternaryValues == null)
               _quaternaryValues = GetQuaternaryEntries();

            return _quaternaryValues;
         }
         set => _quaternaryValues = value;
      }

      public Action ClearGraphRequested;

      protected abstract string GetPrimaryEquation();
      protected abstract string GetSecondaryEquation();
      protected virtual string GetTertiaryEquation()
      {
         return "";
      }
      protected virtual List<QuaternaryEntry> GetQuaternaryEntries()
      {
         return null;
      }

      /// <summary>
      /// The virtual members below are defaults: every currency is visible, tau is supported, there
      /// is no completion or stage navigation, and a 2D graph reads zero. Subclasses override only
      /// what they change.
      /// </summary>
      public virtual bool IsCurrencyVisible(int index)
      {
         return true;
      }

      public virtual bool IsTauSupported()
      {
         return true;
      }

      public virtual bool IsCompletionSupported()
      {
         return false;
      }

      public virtual bool AlwaysShowRefundButtons()
      {
         return false;
      }

      public virtual int GetCompletion()
      {
         return 0;
      }

      public virtual bool CanResetStage()
      {
         return false;
      }
      public virtual string GetResetStageMessage()
      {
         return "";
      }
      public virtual void ResetStage() { }

      public virtual bool CanGoToPreviousStage()
      {
         return false;
      }
      public virtual bool CanGoToNextStage()
      {
         return false;
      }

      public virtual void GoToPreviousStage() { }
      public virtual void GoToNextStage() { }

      public virtual bool Use2DGraph()
      {
         return true;
      }
      public virtual bool Use3DGraph()
      {
         return false;
      }
      public virtual float Get2DGraphValue()
      {
         return 0;
      }
      public virtual Vector3 Get3DGraphPoint()
      {
         return Vector3.Zero;
      }
      public virtual void Get3DGraphBoundingBox(out Vector3 min, out Vector3 max)
      {
         min = Vector3.Zero;
         max = Vector3.Zero;
      }

      public double PrimaryEquationScale { get; set; } = 1.0;
      public double PrimaryEquationHeight { get; set; } = 40.0;
      public double SecondaryEquationScale { get; set; } = 1.0;
      public double SecondaryEquationHeight { get; set; } = 30.0;

      public List<Buyable> UpgradeList { get; } = new List<Buyable>();

      public List<Buyable> PermanentUpgradeList { get; } = new List<Buyable>();

      public List<Buyable> MilestoneUpgradeList { get; } = new List<Buyable>();

      public List<Buyable> SingularUpgradeList { get; } = new List<Buyable>();

      public List<ICurrencyModel> CurrencyList { get; } = new List<ICurrencyModel>();
      public List<string> OriginalCurrencySymbols { get; } = new List<string>();

      public BuyAmount UpgradesBuyAmount { get; } = new BuyAmount();

      public BuyAmount PermanentUpgradesBuyAmount { get; } = new BuyAmount();

      public BigNumber Tau { get; set; } = BigNumber.Zero;

      public BigNumber LastPublication { get; set; } = BigNumber.Zero;

      /// <summary>
      /// These default to a factor of One and an empty prefix, so GetBonus and GetBonusFormula
      /// reduce to the subclass formula until a caller replaces them.
      /// </summary>
      public Func<BigNumber> GetExtraBonus = () => BigNumber.One;
      public Func<string> GetExtraBonusString = () => "";
      
      public string GetBonusFormula(string symbol)
      {
         return GetExtraBonusString() + GetBonusFormulaImpl(symbol);
      }
      public BigNumber GetBonus(BigNumber tau)
      {
         return GetExtraBonus() * GetBonusImpl(tau);
      }

      public virtual void Resume()
      {
         UpdateAvailability();
      }

      /// <summary>
      /// By default tau follows the first currency, and a theory with no currencies reports zero.
      /// </summary>
      protected virtual BigNumber GetTau() 
      {
         if (CurrencyList.Count > 0)
            return CurrencyList[0].Value;
         else
            return BigNumber.Zero;
      }
      public void DoTick(double elapsedTime, double multiplier)
      {
         DoTickImpl(elapsedTime, multiplier);
         // Tau is kept as a running maximum, so it never falls when currencies are spent or zeroed
         // by Publish.
         Tau = Tau.Max(GetTau());

         if (_milestoneCostModel != null)
         {
            // Log10 is taken only for positive tau; at zero no milestone is counted.
            if (Tau > BigNumber.Zero)
            {
               BigNumber tauLog10 = Tau.Log10();
               int loopsafety = 0;
               // Each pass adds one milestone while the cost at the current count is below log10
               // of tau, with at most ten added per tick, so a large jump in tau is caught up over
               // later ticks. For example, with costs 25, 50 and 75 and tau of 10^60, two
               // milestones are gained.
               while (_milestoneCostModel.GetCost(TotalMilestoneDone) < tauLog10 && loopsafety++ < 10)
               {
                  ++TotalMilestoneDone;
               }

               // Clamped to the sum of the milestone upgrades' max levels; with no milestone
               // upgrades that sum is zero and the count stays at zero.
               TotalMilestoneDone = Math.Min(TotalMilestoneDone, _maxMilestone);
            }
         }
      }

      public bool CanPublish()
      {
         // Publishing is allowed only while tau is above the tau recorded at the last publication.
         return Tau > LastPublication;
      }

      /// <summary>
      /// Keeps the highest tau published, then zeroes the regular upgrades and every currency.
      /// Permanent, milestone and singular upgrades and Tau itself are kept. Since Tau equals
      /// LastPublication right after this, CanPublish stays false until tau passes that peak again.
      /// </summary>
      public virtual void Publish()
      {
         LastPublication = LastPublication.Max(Tau);

         foreach (var upgrade in UpgradeList)
            upgrade.BoughtLevel = 0;

         foreach (var currency in CurrencyList)
            currency.Value = currency.Zero;
      }

      public abstract string GetBonusFormulaImpl(string symbol);
      public abstract BigNumber GetBonusImpl(BigNumber tau);
      public abstract void DoTickImpl(double elapsedTime, double multiplier);

      protected virtual void UpdateAvailability()
      {
      }

      public virtual string GetInternalState()
      {
         return "";
      }

      public virtual void SetInternalState(string state)
      {
      }

      protected virtual void ResetInternalState() { }

      public virtual List<BigNumber> GetTermsDebug()
      {
         return new List<BigNumber>();
      }

      /// <summary>
      /// Symbols are numbered from id + 1. For example, id 0 gives τ₁ and \tau_1, while id 9 gives
      /// τ₁₀ and \tau_{10}, because a multi-digit LaTeX subscript needs braces.
      /// </summary>
      public Theory(int id, string name)
      {
         int num = id + 1;

         Id = id;
         Name = name;
         Symbol = "τ" + GetSubscript(num);
         LatexSymbol = num >= 10 ? ("\\tau_{" + num + "}") : ("\\tau_" + num);

         // The milestone currency is derived: its value is milestones done minus levels bought
         // across milestone upgrades, so 5 done and 3 bought leaves 2. The second delegate ignores
         // its argument.
         MilestoneCurrencyModel = new DelegateAdditiveCurrencyModel("", "", 0,
            () => BigNumber.From(TotalMilestoneDone - MilestoneUpgradeList.Sum(item => item.BoughtLevel)), _ => { });
      }

      public ICurrencyModel AddCurrency()
      {
         return AddCurrency("ρ", "\\rho");
      }
      /// <summary>
      /// When a symbol repeats, every currency sharing it is renumbered from 1 in list order, so
      /// adding ρ twice turns the first into ρ₁ and the second into ρ₂, with LaTeX \rho_1 and
      /// \rho_2; a symbol used once keeps its plain form. OriginalCurrencySymbols runs parallel to
      /// CurrencyList so renumbering can still match the unsubscripted symbol.
      /// </summary>
      public ICurrencyModel AddCurrency(string symbol, string latexSymbol)
      {
         bool repeated = OriginalCurrencySymbols.Any(s => s == symbol);

         CurrencyList.Add(new CustomAdditiveCurrencyModel(symbol, latexSymbol, 2));
         OriginalCurrencySymbols.Add(symbol);

         if (repeated)
         {
            int count = 1;
            for (int i = 0; i < CurrencyList.Count; i++)
            {
               var ca = CurrencyList[i] as CustomAdditiveCurrencyModel;
               if (ca != null && OriginalCurrencySymbols[i] == symbol)
               {
                  ca.Units = symbol + GetSubscript(count);
                  ca.UnitsLaTeX = $"{latexSymbol}_{count}";
                  ++count;
               }
            }
         }

         return CurrencyList.Last();
      }

      public Buyable AddUpgrade(Buyable upgrade)
      {
         UpgradeList.Add(upgrade);

         return upgrade;
      }

      public Buyable AddPermanentUpgrade(Buyable upgrade)
      {
         PermanentUpgradeList.Add(upgrade);

         return upgrade;
      }

      /// <summary>
      /// A milestone upgrade costs one unit of the derived milestone currency per level, and the
      /// milestone maximum is recomputed to include the new upgrade's MaxLevel as it is at this
      /// moment.
      /// </summary>
      public Buyable AddMilestoneUpgrade(Buyable upgrade)
      {
         MilestoneUpgradeList.Add(upgrade);

         upgrade.CurrencyModel = MilestoneCurrencyModel;
         upgrade.CostModel = new ConstantCostModel(BigNumber.One);

         InvalidateMaxMilestones();

         return upgrade;
      }

      public Buyable AddSingularUpgrade(Buyable upgrade)
      {
         SingularUpgradeList.Add(upgrade);

         return upgrade;
      }

      /// <summary>
      /// Replacing the model restarts the count at zero, and later ticks recount from the current
      /// tau, at most ten per tick. With a null model DoTick counts no milestones and
      /// GetNextMilestone returns zero.
      /// </summary>
      public void SetMilestoneCostModel(ICostModel costModel)
      {
         _milestoneCostModel = costModel;
         TotalMilestoneDone = 0;
      }

      /// <summary>
      /// Creates a one-level permanent upgrade at constant cost; buying it raises a property change
      /// for PublicationAvailable, which the buy-all and auto-buyer versions below do not raise for
      /// their flags.
      /// </summary>
      public Buyable AddPublicationUpgrade(int id, ICurrencyModel currencyModel, BigNumber cost)
      {
         PublicationUpgrade = AddPermanentUpgrade(new TheoryUpgrade(id, currencyModel, new ConstantCostModel(cost))
         {
            MaxLevel = 1,
            Description = LocalizationHelper.GetUpgradePublicationDesc(),
            GetInfo = _ => LocalizationHelper.GetUpgradePublicationInfo(),
            Bought = _ => OnPropertyChanged("PublicationAvailable")
         });
         return PublicationUpgrade;
      }

      public Buyable AddBuyAllUpgrade(int id, ICurrencyModel currencyModel, BigNumber cost)
      {
         BuyAllUpgrade = AddPermanentUpgrade(new TheoryUpgrade(id, currencyModel, new ConstantCostModel(cost))
         {
            MaxLevel = 1,
            Description = LocalizationHelper.GetUpgradeBuyAllDesc(),
            GetInfo = _ => LocalizationHelper.GetUpgradeBuyAllInfo(),
         });
         return BuyAllUpgrade;
      }

      public Buyable AddAutoBuyerUpgrade(int id, ICurrencyModel currencyModel, BigNumber cost)
      {
         AutoBuyerUpgrade = AddPermanentUpgrade(new TheoryUpgrade(id, currencyModel, new ConstantCostModel(cost))
         {
            MaxLevel = 1,
            Description = LocalizationHelper.GetUpgradeAutoBuyerDesc(),
            GetInfo = _ => LocalizationHelper.GetUpgradeAutoBuyerInfo(),
         });
         return AutoBuyerUpgrade;
      }

      public bool HasMilestonesLeft()
      {
         return TotalMilestoneDone < _maxMilestone;
      }

      public BigNumber GetNextMilestone()
      {
         // Converts the exponent cost back to a tau value, so a cost of 25 gives 10^25; a null
         // cost model gives zero.
         return _milestoneCostModel?.GetCost(TotalMilestoneDone).Exp10() ?? BigNumber.Zero;
      }

      public int GetMilestoneUpgradesLeft()
      {
         // Reads the derived milestone currency as an integer: milestones completed that are not
         // yet spent.
         return MilestoneCurrencyModel.Value.ToInt();
      }

      /// <summary>
      /// Only FullReset changes anything here. It relocks the theory, zeroes every upgrade list and
      /// makes each upgrade auto-buyable again, and clears currencies, tau, publication and the
      /// milestone count. It then drops every cached equation, lets the subclass clear its own
      /// state, and updates availability last.
      /// </summary>
      public virtual void Reset(ResetType resetType)
      {
         void resetUpgrades(List<Buyable> upgrades)
         {
            foreach (var upgrade in upgrades)
            {
               upgrade.BoughtLevel = 0;
               upgrade.IsAutoBuyable = true;
            }
         }

         if (resetType == ResetType.FullReset)
         {
            IsUnlocked = false;

            resetUpgrades(UpgradeList);
            resetUpgrades(PermanentUpgradeList);
            resetUpgrades(MilestoneUpgradeList);
            resetUpgrades(SingularUpgradeList);

            InvalidateMaxMilestones();

            foreach (var currency in CurrencyList)
               currency.Value = BigNumber.Zero;

            AutoBuyerActive = false;
            Tau = BigNumber.Zero;
            LastPublication = BigNumber.Zero;
            TotalMilestoneDone = 0;
            InvalidatePrimaryEquation();
            InvalidateSecondaryEquation();
            InvalidateTertiaryEquation();
            InvalidateQuaternaryValues();
            ResetInternalState();
            UpdateAvailability();
         }
      }

      #region Helpers
      /// <summary>
      /// Linear search that returns the first upgrade with a matching id, or null when none
      /// matches.
      /// </summary>
      private Buyable GetUpgradeById(List<Buyable> upgrades, int id)
      {
         foreach (var buyable in upgrades)
         {
            if (buyable.Id == id)
               return buyable;
         }

         return null;
      }
      public Buyable GetUpgradeById(int id)
      {
         return GetUpgradeById(UpgradeList, id);
      }
      public Buyable GetPermanentUpgradeById(int id)
      {
         return GetUpgradeById(PermanentUpgradeList, id);
      }
      public Buyable GetMilestoneUpgradeById(int id)
      {
         return GetUpgradeById(MilestoneUpgradeList, id);
      }
      public Buyable GetSingularUpgradeById(int id)
      {
         return GetUpgradeById(SingularUpgradeList, id);
      }

      public void InvalidatePrimaryEquation()
      {
         PrimaryEquation = null;
      }
      public void InvalidateSecondaryEquation()
      {
         SecondaryEquation = null;
      }
      public void InvalidateTertiaryEquation()
      {
         TertiaryEquation = null;
      }
      public void InvalidateQuaternaryValues()
      {
         QuaternaryValues = null;
      }

      /// <summary>
      /// Must be called again if a milestone upgrade's MaxLevel changes after it was added;
      /// otherwise DoTick and HasMilestonesLeft use a stale maximum.
      /// </summary>
      public void InvalidateMaxMilestones()
      {
         _maxMilestone = MilestoneUpgradeList.Sum(item => item.MaxLevel);
      }
      private int _maxMilestone;

      /// <summary>
      /// Builds the subscript from the least significant digit upward, prepending each, so 12 gives
      /// ₁₂. Zero is handled separately because the loop would produce nothing, and a negative
      /// value yields an empty string.
      /// </summary>
      public static string GetSubscript(int value)
      {
         if (value == 0)
         {
            return _subscripts[0].ToString();
         }
         string res = "";
         while (value > 0)
         {
            res = _subscripts[value % 10].ToString() + res;
            value /= 10;
         }
         return res;
      }
      #endregion
   }
}
