/*
 * Runs an idle-game theory in which the currency rho grows at a rate given by a polynomial in an
 * internal variable q, and q itself grows at a rate driven by the q1 and q2 upgrades. The
 * constructor registers the purchasable upgrades and the milestone upgrades. Their callbacks
 * rebuild the cached equation text and re-run UpdateAvailability whenever a level changes. Each
 * DoTickImpl call first advances q and then adds the polynomial's output to the currency. q is the
 * only state kept between ticks: it is saved as the internal state and set back to zero on
 * publish.
 */
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
    public class TheoryPolynomials : Theory
    {
        /// <summary>
        /// Upgrade handles whose Level values are read on every tick and inside the description
        /// lambdas, so the displayed formulas follow the current levels.
        /// </summary>
        private Buyable _c1, _c2, _c3, _c4, _c5, _c6, _q1, _q2;
        private Buyable _terms, _multQDot, _c1Exp;
        /// <summary>
        /// The internal variable q: advanced in DoTickImpl, shown by the tertiary equation, and the
        /// sole value saved by GetInternalState.
        /// </summary>
        private BigNumber _q = BigNumber.Zero;

        public TheoryPolynomials(int id) : base(id, Localization.Get("TheoryPolynomialsName"))
        {
            var currency1 = AddCurrency();

            // The eight regular upgrades use ids 0–7 on the single currency. For each one, the
            // dynamic description shows its formula at the current level, and the info shows its
            // value before and after buying `amount` more levels.
            _c1 = AddUpgrade(new TheoryUpgrade(0, currency1, new FirstFreeCostModel(new ExponentialCostModel(5.0, MathExt.Log2(1.305))))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC1Desc(_c1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC1Info(_c1.Level), GetC1Info(_c1.Level + amount))
            });
            _c2 = AddUpgrade(new TheoryUpgrade(1, currency1, new ExponentialCostModel(20.0, MathExt.Log2(3.75)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC2Desc(_c2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC2Info(_c2.Level), GetC2Info(_c2.Level + amount))
            });
            _c3 = AddUpgrade(new TheoryUpgrade(2, currency1, new ExponentialCostModel(2000, MathExt.Log2(2.468)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC3Desc(_c3.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC3Info(_c3.Level), GetC3Info(_c3.Level + amount))
            });
            // c4, c5 and c6 start unavailable. UpdateAvailability unlocks them one by one as the
            // terms milestone levels up.
            _c4 = AddUpgrade(new TheoryUpgrade(3, currency1, new ExponentialCostModel(1e4, MathExt.Log2(4.85)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC4Desc(_c4.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC4Info(_c4.Level), GetC4Info(_c4.Level + amount)),
                IsAvailable = false
            });
            _c5 = AddUpgrade(new TheoryUpgrade(4, currency1, new ExponentialCostModel(1e8, MathExt.Log2(12.5)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC5Desc(_c5.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC5Info(_c5.Level), GetC5Info(_c5.Level + amount)),
                IsAvailable = false
            });
            _c6 = AddUpgrade(new TheoryUpgrade(5, currency1, new ExponentialCostModel(1e10, MathExt.Log2(58)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC6Desc(_c6.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC6Info(_c6.Level), GetC6Info(_c6.Level + amount)),
                IsAvailable = false
            });
            _q1 = AddUpgrade(new TheoryUpgrade(6, currency1, new ExponentialCostModel(1000, MathExt.Log2(100)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ1Desc(_q1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ1Info(_q1.Level), GetQ1Info(_q1.Level + amount))
            });
            _q2 = AddUpgrade(new TheoryUpgrade(7, currency1, new ExponentialCostModel(1e4, MathExt.Log2(1000)))
            { 
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ2Desc(_q2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ2Info(_q2.Level), GetQ2Info(_q2.Level + amount))
            });

            AddPublicationUpgrade(0, currency1, BigNumber.From(1e9));
            AddBuyAllUpgrade(1, currency1, BigNumber.From(1e13));
            AddAutoBuyerUpgrade(2, currency1, BigNumber.From(1e30));

            SetMilestoneCostModel(new LinearCostModel(25, 25));
            // Each level of this milestone adds the next power term. At level 0 the description
            // names q^2, at level 1 q^3, and at level 2 or higher q^4. Buying or refunding changes
            // the rho equation text and which c upgrades may be bought, so both are refreshed.
            _terms = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null)
            { 
                MaxLevel = 3,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeAddTermDesc(_terms.Level == 0 ? "q^2" : _terms.Level == 1 ? "q^3" : "q^4"),
                GetInfo = amount => LocalizationHelper.GetUpgradeAddTermInfo(_terms.Level == 0 ? "q^2" : _terms.Level == 1 ? "q^3" : "q^4"),
                BoughtOrRefunded = _ =>
                {
                    InvalidatePrimaryEquation();
                    UpdateAvailability();
                }
            });
            // One level raises c1's exponent from 1 to 1.15, matching GetC1Exp and the hard-coded
            // "^{1.15}" in GetPrimaryEquation.
            _c1Exp = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null)
            { 
                MaxLevel = 1,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_1", "0.15"),
                GetInfo = amount => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_1", "0.15"),
                BoughtOrRefunded = _ => InvalidatePrimaryEquation()
            });
            // Each level doubles q-dot through the 2^(1+level) factor in DoTickImpl. Only the
            // secondary equation, which displays q-dot, needs rebuilding.
            _multQDot = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null)
            { 
                MaxLevel = 3,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeMultCustomDesc("\\dot{q}", "2"),
                GetInfo = amount => LocalizationHelper.GetUpgradeMultCustomInfo("\\dot{q}", "2"),
                BoughtOrRefunded = _ => InvalidateSecondaryEquation()
            });

            // Brings the availability of c4–c6 into line with the terms milestone level before
            // first use.
            UpdateAvailability();
        }

        protected override void UpdateAvailability()
        {
            // Terms level 1 unlocks c4, level 2 unlocks c5 and level 3 unlocks c6, matching the
            // terms that DoTickImpl and GetPrimaryEquation include.
            _c4.IsAvailable = _terms.Level > 0;
            _c5.IsAvailable = _terms.Level > 1;
            _c6.IsAvailable = _terms.Level > 2;
        }

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            // Scaled time step for this tick. A multiplier of 2 over 0.5 s gives dt = 1.
            BigNumber dt = BigNumber.From(elapsedTime * multiplier);

            BigNumber q1 = GetQ1(_q1.Level), q2 = GetQ2(_q2.Level);

            BigNumber c1 = GetC1(_c1.Level);
            BigNumber c1Exp = GetC1Exp(_c1Exp.Level);
            BigNumber c2 = GetC2(_c2.Level);
            BigNumber c3 = GetC3(_c3.Level);
            BigNumber c4 = GetC4(_c4.Level);
            BigNumber c5 = GetC5(_c5.Level);
            BigNumber c6 = GetC6(_c6.Level);

            // Base rate q1*q2 of q, before the milestone doubling and the 1/(1+q) factor that
            // appears in the secondary equation.
            BigNumber qDot = q1 * q2;

            // Holds (q+1)^2 - 1, so the line below works on (q+1)^2 rather than on q directly.
            BigNumber A = (_q + BigNumber.One).Square() - BigNumber.One;

            // Integrates q-dot = 2^m q1 q2/(1+q) exactly over dt. The reason is that d/dt (q+1)^2
            // = 2^(1+m) q1 q2 is constant during the tick. So the new q is sqrt((q+1)^2 + 2^(1+m)
            // q1 q2 dt) - 1. Example: q = 0, m = 0, q1 q2 = 1, dt = 1.5 gives sqrt(1 + 3) - 1 = 1.
            _q = (BigNumber.One + A + BigNumber.Two.Pow(BigNumber.From(1 + _multQDot.Level)) * qDot * dt).Sqrt() - BigNumber.One;

            // Optimise computation away from uses of Pow when possible
            BigNumber q2_ = _q * _q;
            BigNumber q3 = q2_ * _q;
            BigNumber q4 = q3 * _q;

            // The rho terms use the q just updated, not the value from before this tick. Terms
            // whose milestone level is not reached contribute zero.
            BigNumber x1 = c1.Pow(c1Exp) * c2;
            BigNumber x2 = c3 * _q;
            BigNumber x3 = _terms.Level > 0 ? c4 * q2_ : BigNumber.Zero;
            BigNumber x4 = _terms.Level > 1 ? c5 * q3 : BigNumber.Zero;
            BigNumber x5 = _terms.Level > 2 ? c6 * q4 : BigNumber.Zero;

            BigNumber g = GetBonus(LastPublication);
            // rho grows by bonus g times dt times the sum of the active polynomial terms.
            CurrencyList[0].Value += g * dt * (x1 + x2 + x3 + x4 + x5);

            // q changes every tick, so the displayed "q=" line is rebuilt every tick.
            InvalidateTertiaryEquation();
        }

        /// <summary>
        /// Recomputes the same five terms as DoTickImpl from the current q without advancing
        /// anything. Any change to the formulas there must be mirrored here.
        /// </summary>
        public override List<BigNumber> GetTermsDebug()
        {
            BigNumber q1 = GetQ1(_q1.Level), q2 = GetQ2(_q2.Level);

            BigNumber c1 = GetC1(_c1.Level);
            BigNumber c1Exp = GetC1Exp(_c1Exp.Level);
            BigNumber c2 = GetC2(_c2.Level);
            BigNumber c3 = GetC3(_c3.Level);
            BigNumber c4 = GetC4(_c4.Level);
            BigNumber c5 = GetC5(_c5.Level);
            BigNumber c6 = GetC6(_c6.Level);

            BigNumber q2_ = _q * _q;
            BigNumber q3 = q2_ * _q;
            BigNumber q4 = q3 * _q;

            BigNumber x1 = c1.Pow(c1Exp) * c2;
            BigNumber x2 = c3 * _q;
            BigNumber x3 = _terms.Level > 0 ? c4 * q2_ : BigNumber.Zero;
            BigNumber x4 = _terms.Level > 1 ? c5 * q3 : BigNumber.Zero;
            BigNumber x5 = _terms.Level > 2 ? c6 * q4 : BigNumber.Zero;

            return new List<BigNumber>() { x1, x2, x3, x4, x5 };
        }

        /// <summary>
        /// The state string is just q. SetInternalState below reads it back from the first
        /// whitespace-separated token.
        /// </summary>
        public override string GetInternalState() => _q.ToString();

        public override void SetInternalState(string state)
        {
            var args = state.Split();

            if (args.Length > 0)
            {
                // Tokens after the first are ignored. An empty string yields no token, so _q keeps
                // its current value.
                BigNumber.TryParse(args[0], out _q);
            }
        }

        /// <summary>
        /// Called from Publish, so every publication restarts q at zero.
        /// </summary>
        protected override void ResetInternalState() => _q = BigNumber.Zero;

        public override float Get2DGraphValue()
        {
            BigNumber x = CurrencyList[0].Value;
            // Signed logarithmic scale for the graph: sign(x)*log10(1+|x|). x = 999 gives 3, x =
            // -999 gives -3, and 0 gives 0.
            return (float)(x.Sign * (BigNumber.One + x.Abs()).Log10().ToDouble());
        }

        protected override BigNumber GetTau() => CurrencyList[0].Value;

        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            // Zero tau gives a neutral bonus of 1. Otherwise the bonus is tau^0.165/4; for example
            // tau = 1e10 gives 10^1.65/4 ≈ 11.17. GetBonusFormulaImpl shows the same formula.
            return tau.IsZero ? BigNumber.One : tau.Pow(BigNumber.From(0.165)) / BigNumber.From(4);
        }

        /// <summary>
        /// Builds the LaTeX for the rho rate. The terms it appends follow the same milestone
        /// conditions as DoTickImpl, so the display matches what is computed.
        /// </summary>
        protected override string GetPrimaryEquation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\\dot{\\rho}=c_1");
            if (_c1Exp.Level == 1)
            {
                sb.Append("^{1.15}");
            }
            sb.Append("c_2+c_3q");
            if (_terms.Level > 0)
            {
                sb.Append("+c_4q^2");
            }
            if (_terms.Level > 1)
            {
                sb.Append("+c_5q^3");
            }
            if (_terms.Level > 2)
            {
                sb.Append("+c_6q^4");
            }

            return sb.ToString();
        }

        protected override string GetSecondaryEquation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\\begin{matrix}");
            sb.Append(LatexSymbol);
            sb.Append("=\\max\\rho,&\\dot{q}=");
            // The q-dot prefix depends on the q-dot multiplier milestone level, which is why that
            // milestone invalidates this equation.
            TheoryUtils.AppendNPowM(sb, 2, _multQDot.Level, true);
            sb.Append("q_1q_2/(1+q)");
            sb.Append("\\end{matrix}");

            return sb.ToString();
        }

        protected override string GetTertiaryEquation()
        {
            return "q=" + _q;
        }

        public override string GetBonusFormulaImpl(string symbol)
        {
            return "\\frac{{" + symbol + "}^{0.165}}{4}";
        }

        public override void Publish()
        {
            // The base publication runs first, then q is reset so the next run starts from zero.
            base.Publish();
            ResetInternalState();
        }

        private BigNumber GetC1(int level)
        {
            return TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        }

        private BigNumber GetC2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC3(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC4(int level) => BigNumber.Three.Pow(BigNumber.From(level));
        private BigNumber GetC5(int level) => BigNumber.Five.Pow(BigNumber.From(level));
        private BigNumber GetC6(int level) => BigNumber.Ten.Pow(BigNumber.From(level));
        private BigNumber GetQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        private BigNumber GetQ2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Level 0 gives exponent 1 and level 1 gives 1.15; the milestone's MaxLevel of 1 caps it
        /// there.
        /// </summary>
        private BigNumber GetC1Exp(int level) => BigNumber.From(1 + level * 0.15);
        /// <summary>
        /// Desc and Info print the same evaluated c1 and q1 values. The c2–c6 and q2 Desc methods
        /// instead show the symbolic power with the level as exponent, while their Info methods
        /// print the evaluated number.
        /// </summary>
        private string GetC1Desc(int level) => "c_1=" + GetC1(level).ToString(0);
        private string GetC1Info(int level) => "c_1=" + GetC1(level).ToString(0);
        internal static string GetC2Desc(int level) => "c_2=2^{" + level + "}";
        private string GetC2Info(int level) => "c_2=" + GetC2(level).ToString(0);
        internal static string GetC3Desc(int level) => "c_3=2^{" + level + "}";
        private string GetC3Info(int level) => "c_3=" + GetC3(level).ToString(0);
        internal static string GetC4Desc(int level) => "c_4=3^{" + level + "}";
        private string GetC4Info(int level) => "c_4=" + GetC4(level).ToString(0);
        internal static string GetC5Desc(int level) => "c_5=5^{" + level + "}";
        private string GetC5Info(int level) => "c_5=" + GetC5(level).ToString(0);
        internal static string GetC6Desc(int level) => "c_6=10^{" + level + "}";
        private string GetC6Info(int level) => "c_6=" + GetC6(level).ToString(0);
        private string GetQ1Desc(int level) => "q_1=" + GetQ1(level).ToString(0);
        private string GetQ1Info(int level) => "q_1=" + GetQ1(level).ToString(0);
        internal static string GetQ2Desc(int level) => "q_2=2^{" + level + "}";
        private string GetQ2Info(int level) => "q_2=" + GetQ2(level).ToString(0);
    }
}
