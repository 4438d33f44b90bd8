/*
 * Runs a theory where two chains of variables grow and together drive the theory's single
 * currency. On each tick, q1 through q4 and r1 through r4 each grow at a level-based rate times
 * the next variable up the chain. The currency then grows by the publication bonus times q1 and r1
 * raised to exponents set by milestones. Milestones unlock the third and fourth tiers and refresh
 * availability and the displayed equation. The eight variables are saved as one space-separated
 * string and reset to their starting values on publish.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
    public class TheoryDifferentialCalculus : Theory
    {
        /// <summary>
        /// The eight rate upgrades, with ids 0 to 7 in this order: dq1 to dq4, then dr1 to dr4.
        /// </summary>
        public Buyable _dq1, _dq2, _dq3, _dq4, _dr1, _dr2, _dr3, _dr4;
        public Buyable _qTerms, _rTerms;
        public Buyable _q1Exp, _r1Exp;
        /// <summary>
        /// q1 starts at zero while every other variable starts at one, so the currency gains
        /// nothing until a tick has made q1 positive. The ones keep the products in DoTickImpl from
        /// being zeroed.
        /// </summary>
        public BigNumber _q1 = BigNumber.Zero, _q2 = BigNumber.One, _q3 = BigNumber.One, _q4 = BigNumber.One;
        public BigNumber _r1 = BigNumber.One, _r2 = BigNumber.One, _r3 = BigNumber.One, _r4 = BigNumber.One;
        /// <summary>
        /// Created empty and filled once by GetQuaternaryEntries; after that, only the Value fields
        /// are rewritten.
        /// </summary>
        private List<QuaternaryEntry> _quaternaryEntries = new List<QuaternaryEntry>();

        public TheoryDifferentialCalculus(int id) : base(id, Localization.Get("TheoryDifferentialCalculusName"))
        {
            // The only currency, read back as CurrencyList[0]; it serves as both rho and tau.
            var c1 = AddCurrency();

            //main upgrades
            _dq1 = AddUpgrade(new TheoryUpgrade(0, c1, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(2)))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDQ1Desc(_dq1.Level)), GetInfo = amount=>TheoryUtils.GetMathTo(GetDQ1Info(_dq1.Level),GetDQ1Info(_dq1.Level+amount))});
            // Tier 3 and tier 4 upgrades pass a larger second cost argument (Log2(3), Log2(4) = 2)
            // than tiers 1 and 2 (Log2(2) = 1).
            _dq2 = AddUpgrade(new TheoryUpgrade(1, c1, new ExponentialCostModel(5000, MathExt.Log2(2))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDQ2Desc(_dq2.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDQ2Info(_dq2.Level), GetDQ2Info(_dq2.Level + amount)) });
            _dq3 = AddUpgrade(new TheoryUpgrade(2, c1, new ExponentialCostModel(3e25, MathExt.Log2(3))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDQ3Desc(_dq3.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDQ3Info(_dq3.Level), GetDQ3Info(_dq3.Level + amount)) });
            _dq4 = AddUpgrade(new TheoryUpgrade(3, c1, new ExponentialCostModel(8e50, MathExt.Log2(4))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDQ4Desc(_dq4.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDQ4Info(_dq4.Level), GetDQ4Info(_dq4.Level + amount)) });
            _dr1 = AddUpgrade(new TheoryUpgrade(4, c1, new ExponentialCostModel(2e6, MathExt.Log2(2))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDR1Desc(_dr1.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDR1Info(_dr1.Level), GetDR1Info(_dr1.Level + amount)) });
            _dr2 = AddUpgrade(new TheoryUpgrade(5, c1, new ExponentialCostModel(3e9, MathExt.Log2(2))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDR2Desc(_dr2.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDR2Info(_dr2.Level), GetDR2Info(_dr2.Level + amount)) });
            _dr3 = AddUpgrade(new TheoryUpgrade(6, c1, new ExponentialCostModel(4e25, MathExt.Log2(3))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDR3Desc(_dr3.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDR3Info(_dr3.Level), GetDR3Info(_dr3.Level + amount)) });
            _dr4 = AddUpgrade(new TheoryUpgrade(7, c1, new ExponentialCostModel(5e50, MathExt.Log2(4))) { GetDynamicDescription = amount => TheoryUtils.GetMath(GetDR4Desc(_dr4.Level)), GetInfo = amount => TheoryUtils.GetMathTo(GetDR4Info(_dr4.Level), GetDR4Info(_dr4.Level+amount)) });

            //other theory upgrades
            AddPublicationUpgrade(0, c1, BigNumber.From(1_000000000000000.0));
            // The publication, buy-all and auto-buyer upgrades use ids 0, 1 and 2 with fixed
            // currency costs.
            AddBuyAllUpgrade(1, c1, BigNumber.From(1e18));
            AddAutoBuyerUpgrade(2, c1, BigNumber.From(1e35));
            SetMilestoneCostModel(new LinearCostModel(25, 25));

            // milestones
            _qTerms = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null) { MaxLevel = 2, GetDynamicDescription = amount => LocalizationHelper.GetUpgradeUnlockDesc(_qTerms.Level==0?"q_3":"q_4"), GetInfo = amount => LocalizationHelper.GetUpgradeUnlockInfo(_qTerms.Level == 0 ? "q_3" : "q_4"), BoughtOrRefunded = _ => { UpdateAvailability(); } });
            _rTerms = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null) { MaxLevel = 2, GetDynamicDescription = amount => LocalizationHelper.GetUpgradeUnlockDesc(_rTerms.Level == 0 ? "r_3" : "r_4"), GetInfo = amount => LocalizationHelper.GetUpgradeUnlockInfo(_rTerms.Level == 0 ? "r_3" : "r_4"), BoughtOrRefunded = _ => { UpdateAvailability(); } });
            // Each of the up to three levels adds 0.05 to q1's exponent. Invalidating the primary
            // equation makes GetPrimaryEquation rebuild it with the new superscript.
            _q1Exp = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null) { MaxLevel = 3, GetDynamicDescription = amount => LocalizationHelper.GetUpgradeIncCustomExpDesc("q_1", "0.05"), GetInfo = amount => LocalizationHelper.GetUpgradeIncCustomExpInfo("q_1", "0.05"), BoughtOrRefunded = _ => { InvalidatePrimaryEquation(); } });
            _r1Exp = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null) { MaxLevel = 3, GetDynamicDescription = amount => LocalizationHelper.GetUpgradeIncCustomExpDesc("r_1", "0.05"), GetInfo = amount => LocalizationHelper.GetUpgradeIncCustomExpInfo("r_1", "0.05"), BoughtOrRefunded = _ => { InvalidatePrimaryEquation(); } });

            // Makes the upgrade availability match the milestone levels right after construction.
            UpdateAvailability();
        }

        protected override void UpdateAvailability()
        {
            // Milestone level 1 exposes the third-tier upgrade and level 2 also exposes the
            // fourth; refunding hides them again.
            _dq3.IsAvailable = _qTerms.Level > 0;
            _dq4.IsAvailable = _qTerms.Level > 1;
            _dr3.IsAvailable = _rTerms.Level > 0;
            _dr4.IsAvailable = _rTerms.Level > 1;
        }

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            // Real elapsed time scaled by the speed multiplier; every rate below is multiplied by
            // this step.
            var dt = BigNumber.From(elapsedTime * multiplier);
            var bonus = GetBonus(LastPublication);
            // The updates run from the bottom of each chain to the top, so each variable grows
            // using the value of the variable above it from before this tick. For example, with q2
            // = 1, a dq1 rate of 2 and dt = 0.1, q1 grows by 0.2.
            _q1 += dt * GetDQ1(_dq1.Level) * _q2;
            // While q3 is locked, the factor is one, so q2 grows at its bare rate.
            _q2 += dt * GetDQ2(_dq2.Level) * (_qTerms.Level > 0 ? _q3 : BigNumber.One);
            if (_qTerms.Level > 0) _q3 += dt * GetDQ3(_dq3.Level) * (_qTerms.Level > 1 ? _q4 : BigNumber.One);
            // q4 is the top of the chain and grows at its rate alone.
            if (_qTerms.Level > 1) _q4 += dt * GetDQ4(_dq4.Level);
            _r1 += dt * GetDR1(_dr1.Level) * _r2;
            _r2 += dt * GetDR2(_dr2.Level) * (_rTerms.Level > 0 ? _r3 : BigNumber.One);
            if (_rTerms.Level > 0) _r3 += dt * GetDR3(_dr3.Level) * (_rTerms.Level > 1 ? _r4 : BigNumber.One);
            if (_rTerms.Level > 1) _r4 += dt * GetDR4(_dr4.Level);
            // Worked example: q1 = 10, r1 = 1, both exponent milestones at 0 (exponent 1), bonus b
            // and dt = 0.1 add 1·b to the currency.
            CurrencyList[0].Value += bonus * dt * (_q1.Pow(GetQ1Exp(_q1Exp.Level)) * _r1.Pow(GetR1Exp(_r1Exp.Level)));

            // The variables just changed, so the cached display values must be refreshed.
            InvalidateQuaternaryValues();
        }

        public override string GetInternalState()
        {
            // Fixed order q1..q4, r1..r4; SetInternalState reads the same positions.
            return _q1.ToString() + " " + _q2 + " " + _q3 + " " + _q4 + " " + _r1 + " " + _r2 + " " + _r3 + " " + _r4;
        }

        public override void SetInternalState(string state)
        {
            // Split() with no arguments splits on whitespace. Any variable past the end of the
            // string is left unchanged.
            var strings = state.Split();
            if (strings.Length > 0) BigNumber.TryParse(strings[0], out _q1);
            if (strings.Length > 1) BigNumber.TryParse(strings[1], out _q2);
            if (strings.Length > 2) BigNumber.TryParse(strings[2], out _q3);
            if (strings.Length > 3) BigNumber.TryParse(strings[3], out _q4);
            if (strings.Length > 4) BigNumber.TryParse(strings[4], out _r1);
            if (strings.Length > 5) BigNumber.TryParse(strings[5], out _r2);
            if (strings.Length > 6) BigNumber.TryParse(strings[6], out _r3);
            if (strings.Length > 7) BigNumber.TryParse(strings[7], out _r4);
        }

        protected override void ResetInternalState()
        {
            // Same starting values as the field initializers, so q1 starts again at zero.
            _q1 = BigNumber.Zero; _q2 = BigNumber.One; _q3 = BigNumber.One; _q4 = BigNumber.One;
            _r1 = BigNumber.One; _r2 = BigNumber.One; _r3 = BigNumber.One; _r4 = BigNumber.One;
        }

        public override float Get2DGraphValue()
        {
            var tau = CurrencyList[0].Value;
            // Signed log scale: sign·log10(1 + |tau|). Zero maps to 0 and tau = 999 maps to 3.
            return tau.Sign * (float)(BigNumber.One + tau.Abs()).Log10().ToDouble();
        }

        protected override BigNumber GetTau()
        {
            return CurrencyList[0].Value;
        }

        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            // tau^0.198 / 100, except that zero tau yields 1. For tau = 1e10 the result is 10^1.98
            // / 100 ≈ 0.955.
            return tau.IsZero ? BigNumber.One : tau.Pow(BigNumber.From(0.198)) / BigNumber.From(100);
        }

        protected override string GetPrimaryEquation()
        {
            var sb = new StringBuilder();
            sb.Append("\\dot{\\rho}=q_1");
            // Level 0 appends nothing. Levels 1 to 3 print the same exponents that GetQ1Exp
            // computes.
            switch (_q1Exp.Level)
            {
                case 1: sb.Append("^{1.05}"); break;
                case 2: sb.Append("^{1.1}"); break;
                case 3: sb.Append("^{1.15}"); break;
            }
            sb.Append("r_1");
            switch (_r1Exp.Level)
            {
                case 1: sb.Append("^{1.05}"); break;
                case 2: sb.Append("^{1.1}"); break;
                case 3: sb.Append("^{1.15}"); break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tau is shown as the highest rho reached.
        /// </summary>
        protected override string GetSecondaryEquation() => LatexSymbol + "=\\max\\rho";

        protected override List<QuaternaryEntry> GetQuaternaryEntries()
        {
            // Entries are built once, in a fixed order that the index assignments below rely on.
            if (_quaternaryEntries.Count == 0)
            {
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "q_1" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "q_2" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "q_3" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "q_4" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "r_1" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "r_2" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "r_3" });
                _quaternaryEntries.Add(new QuaternaryEntry { Name = "r_4" });
            }
            _quaternaryEntries[0].Value = _q1.ToString();
            _quaternaryEntries[1].Value = _q2.ToString();
            // A locked term gets a null value instead of its number.
            _quaternaryEntries[2].Value = _qTerms.Level > 0 ? _q3.ToString() : null;
            _quaternaryEntries[3].Value = _qTerms.Level > 1 ? _q4.ToString() : null;
            _quaternaryEntries[4].Value = _r1.ToString();
            _quaternaryEntries[5].Value = _r2.ToString();
            _quaternaryEntries[6].Value = _rTerms.Level > 0 ? _r3.ToString() : null;
            _quaternaryEntries[7].Value = _rTerms.Level > 1 ? _r4.ToString() : null;
            return _quaternaryEntries;
        }

        /// <summary>
        /// The displayed form of the formula that GetBonusImpl evaluates.
        /// </summary>
        public override string GetBonusFormulaImpl(string symbol) => ("\\frac{{" + symbol + "}^{0.198}}{100}");

        public override void Publish()
        {
            // Publishing also returns all eight variables to their starting values.
            base.Publish();
            ResetInternalState();
        }

        /// <summary>
        /// All eight rates call the same function with the same arguments and differ only in the
        /// level passed in.
        /// </summary>
        public BigNumber GetDQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDQ2(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDQ3(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDQ4(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDR1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDR2(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDR3(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        public BigNumber GetDR4(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10);
        /// <summary>
        /// 1 + 0.05·level, so the milestone maximum of 3 gives 1.15.
        /// </summary>
        public BigNumber GetQ1Exp(int level) => BigNumber.From(1 + level * 0.05);
        public BigNumber GetR1Exp(int level) => BigNumber.From(1 + level * 0.05);

        /// <summary>
        /// Desc shows the rate times the symbol q_2. Info below multiplies by the current numeric
        /// q2.
        /// </summary>
        private string GetDQ1Desc(int level) => $"\\dot{{q}}_1={GetDQ1(level).ToString(0)}\\times q_2";
        private string GetDQ1Info(int level) => $"\\dot{{q}}_1={GetDQ1(level) * _q2}";
        private string GetDQ2Desc(int level) => $"\\dot{{q}}_2={GetDQ2(level).ToString(0)}" + (_qTerms.Level > 0 ? "\\times q_3" : "");
        /// <summary>
        /// Info multiplies by q3 once dq3 has any level, and by one otherwise.
        /// </summary>
        private string GetDQ2Info(int level) => $"\\dot{{q}}_2={GetDQ2(level) * (_dq3.Level > 0 ? _q3 : BigNumber.One)}";
        private string GetDQ3Desc(int level) => $"\\dot{{q}}_3={GetDQ3(level).ToString(0)}" + (_qTerms.Level > 1 ? "\\times q_4" : "");
        private string GetDQ3Info(int level) => $"\\dot{{q}}_3={GetDQ3(level) * (_dq4.Level > 0 ? _q4 : BigNumber.One)}";
        private string GetDQ4Desc(int level) => $"\\dot{{q}}_4={GetDQ4(level).ToString(0)}";
        /// <summary>
        /// q4 has no factor above it, so its Desc and Info produce the same text.
        /// </summary>
        private string GetDQ4Info(int level) => $"\\dot{{q}}_4={GetDQ4(level).ToString(0)}";
        private string GetDR1Desc(int level) => $"\\dot{{r}}_1={GetDR1(level).ToString(0)}\\times r_2";
        private string GetDR1Info(int level) => $"\\dot{{r}}_1={GetDR1(level) * _r2}";
        private string GetDR2Desc(int level) => $"\\dot{{r}}_2={GetDR2(level).ToString(0)}" + (_rTerms.Level > 0 ? "\\times r_3" : "");
        private string GetDR2Info(int level) => $"\\dot{{r}}_2={GetDR2(level) * (_dr3.Level > 0 ? _r3 : BigNumber.One)}";
        /// <summary>
        /// The r_4 factor is named only after the second r-terms milestone.
        /// </summary>
        private string GetDR3Desc(int level) => $"\\dot{{r}}_3={GetDR3(level).ToString(0)}" + (_rTerms.Level > 1 ? "\\times r_4" : "");
        private string GetDR3Info(int level) => $"\\dot{{r}}_3={GetDR3(level) * (_dr4.Level > 0 ? _r4 : BigNumber.One)}";
        private string GetDR4Desc(int level) => $"\\dot{{r}}_4={GetDR4(level).ToString(0)}";
        private string GetDR4Info(int level) => $"\\dot{{r}}_4={GetDR4(level).ToString(0)}";
    }
}
