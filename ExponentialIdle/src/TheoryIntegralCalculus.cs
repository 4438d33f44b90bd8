/*
 * Runs an idle-game theory in which currency equals a bonus-scaled double integral of
 * upgrade-driven coefficients over two growing variables, q and r, minus an integration constant
 * C. The constructor registers nine purchasable variables and four milestone upgrades whose
 * purchase or refund rebuilds the displayed equations and re-runs UpdateAvailability. Each
 * DoTickImpl call first derives C from the current integral and the stored currency, then advances
 * q and r, and then recomputes the integral so currency becomes the integral minus C.
 * GetInternalState and SetInternalState save and restore q, r, the last currency and C as one
 * space-separated string, and Publish clears them through ResetInternalState.
 */
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
    /// <summary>
    /// Theory whose currency is tied to CalculateIntegral through the constant _C rather than
    /// accumulated directly, so spending is absorbed into _C on the next tick.
    /// </summary>
    public class TheoryIntegralCalculus : Theory
    {
        #region State

        /// <summary>
        /// Advances by q1*q2*dt on every tick, with no dimension check.
        /// </summary>
        private BigNumber _q = BigNumber.Zero; // Main calculation

        /// <summary>
        /// Starts at One so r is a neutral factor in every term before the dimension milestone is
        /// bought.
        /// </summary>
        private BigNumber _r = BigNumber.One; // Dimension calculation

        /// <summary>
        /// Currency value left by the most recent tick; it is saved and restored with the internal
        /// state.
        /// </summary>
        private BigNumber _previousCurrency = BigNumber.Zero;

        /// <summary>
        /// Recomputed at the start of every tick as the integral minus the current currency, so any
        /// purchase or level change between ticks is absorbed here instead of changing currency.
        /// </summary>
        private BigNumber _C = BigNumber.Zero; // Constant of integration

        #endregion State

        #region Buyables

        private Buyable _q1;
        private Buyable _q2;
        private Buyable _r1;
        private Buyable _r2;
        private Buyable _c1;
        private Buyable _c2;
        private Buyable _c3;
        private Buyable _c4;
        private Buyable _c5;

        /// <summary>
        /// Milestone that turns on r growth and r1/r2; it gates _rbTerm, which in turn gates _c5.
        /// </summary>
        private Buyable _dimension;
        private Buyable _qbTerm;
        private Buyable _rbTerm;
        private Buyable _c1Exp;

        #endregion Buyables

        #region Construction

        /// <summary>
        /// The lambdas read fields such as _q1.Level only when invoked, after AddUpgrade has
        /// returned and assigned the field, so the self-reference inside each initializer is valid.
        /// </summary>
        public TheoryIntegralCalculus(int id)
            : base(id, Localization.Get("TheoryIntegralCalculusName"))
        {
            var currency = AddCurrency();

            #region Theory Upgrades

            // Upgrade ids 0 to 8 here are the theory-upgrade ids, separate from the milestone ids
            // 0 to 3 below.
            _q1 = AddUpgrade(new TheoryUpgrade(0, currency, new FirstFreeCostModel(new ExponentialCostModel(15, MathExt.Log2(3))))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ1Desc(_q1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ1Info(_q1.Level), GetQ1Info(_q1.Level + amount))
            });

            _q2 = AddUpgrade(new TheoryUpgrade(1, currency, new ExponentialCostModel(500, MathExt.Log2(100)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ2Desc(_q2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ2Info(_q2.Level), GetQ2Info(_q2.Level + amount))
            });

            _r1 = AddUpgrade(new TheoryUpgrade(2, currency, new ExponentialCostModel(1e25, MathExt.Log2(100000)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetR1Desc(_r1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetR1Info(_r1.Level), GetR1Info(_r1.Level + amount))
            });

            _r2 = AddUpgrade(new TheoryUpgrade(3, currency, new ExponentialCostModel(1e30, MathExt.Log2(1e10)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetR2Desc(_r2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetR2Info(_r2.Level), GetR2Info(_r2.Level + amount))
            });

            _c1 = AddUpgrade(new TheoryUpgrade(4, currency, new ExponentialCostModel(10, MathExt.Log2(2)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC1Desc(_c1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC1Info(_c1.Level), GetC1Info(_c1.Level + amount))
            });

            _c2 = AddUpgrade(new TheoryUpgrade(5, currency, new ExponentialCostModel(100, MathExt.Log2(5)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC2Desc(_c2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC2Info(_c2.Level), GetC2Info(_c2.Level + amount))
            });

            _c3 = AddUpgrade(new TheoryUpgrade(6, currency, new ExponentialCostModel(1e7, MathExt.Log2(1.255)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC3Desc(_c3.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC3Info(_c3.Level), GetC3Info(_c3.Level + amount))
            });

            _c4 = AddUpgrade(new TheoryUpgrade(7, currency, new ExponentialCostModel(1e25, MathExt.Log2(5e5)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC4Desc(_c4.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC4Info(_c4.Level), GetC4Info(_c4.Level + amount))
            });

            // Starts hidden and is later shown by UpdateAvailability once the r-bar term milestone
            // is owned.
            _c5 = AddUpgrade(new TheoryUpgrade(8, currency, new ExponentialCostModel(15, MathExt.Log2(3.9)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC5Desc(_c5.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC5Info(_c5.Level), GetC5Info(_c5.Level + amount)),
                IsAvailable = false
            });

            AddPublicationUpgrade(0, currency, BigNumber.From(1e12)); // Publication Multiplier
            AddBuyAllUpgrade(1, currency, BigNumber.From(1e15)); // Buy All
            AddAutoBuyerUpgrade(2, currency, BigNumber.From(1e30)); // Auto Buyer

            #endregion Theory Upgrades

            #region Theory Milestone Upgrades

            // Milestone costs come from this linear model rather than from per-upgrade currency,
            // so each milestone below is built with a null currency and cost model.
            SetMilestoneCostModel(new LinearCostModel(25, 25));

            _dimension = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null)
            {
                MaxLevel = 1,
                GetDynamicDescription = (amount) => LocalizationHelper.GetUpgradeAddDimensionDesc(),
                GetInfo = (amount) => LocalizationHelper.GetUpgradeAddDimensionDesc(),
                BoughtOrRefunded = _ =>
                {
                    // The dimension adds an outer integral to the primary equation and the r-dot
                    // rate to the secondary one, so both need rebuilding along with availability.
                    InvalidatePrimaryEquation();
                    InvalidateSecondaryEquation();
                    UpdateAvailability();
                },
                CanBeRefunded = _ => _rbTerm.Level == 0
            });

            _qbTerm = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null)
            {
                MaxLevel = 1,
                GetDynamicDescription = (amount) => LocalizationHelper.GetUpgradeAddTermDesc("\\bar{q_{\\,}}^2"),
                GetInfo = (amount) => LocalizationHelper.GetUpgradeAddTermInfo("\\bar{q_{\\,}}^2"),
                BoughtOrRefunded = _ =>
                {
                    // Only the primary equation shows the q-bar squared term, so the secondary
                    // equation is left as it is.
                    InvalidatePrimaryEquation();
                    UpdateAvailability();
                }
            });

            _rbTerm = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null)
            {
                MaxLevel = 1,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeAddTermDesc("\\bar{r}"),
                GetInfo = amount => LocalizationHelper.GetUpgradeAddTermInfo("\\bar{r}"),
                BoughtOrRefunded = _ =>
                {
                    InvalidatePrimaryEquation();
                    UpdateAvailability();
                },
                IsAvailable = false
            });

            // Each level raises c1's exponent by 0.05, up to 1.15 at level 3, as computed by
            // GetC1Exp.
            _c1Exp = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null)
            {
                MaxLevel = 3,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_1", "0.05"),
                GetInfo = amount => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_1", "0.05"),
                BoughtOrRefunded = _ => InvalidatePrimaryEquation()
            });

            #endregion Theory Milestone Upgrades

            // Applies the dependency rules once so the initial IsAvailable flags match the
            // starting milestone levels.
            UpdateAvailability();
        }

        #endregion Construction

        #region Availability

        /// <summary>
        /// Encodes milestone dependencies: the q-bar term unlocks c4, the dimension unlocks r1, r2
        /// and the r-bar term, and the r-bar term unlocks c5.
        /// </summary>
        protected override void UpdateAvailability()
        {
            _c4.IsAvailable = _qbTerm.Level > 0;
            _rbTerm.IsAvailable = _dimension.Level > 0;
            _c5.IsAvailable = _rbTerm.Level > 0;
            _r1.IsAvailable = _dimension.Level > 0;
            _r2.IsAvailable = _dimension.Level > 0;
        }

        #endregion Availability

        #region Tick

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            // Scaled time step; a multiplier of 2 over 0.5 s gives dt = 1.
            var dt = BigNumber.From(elapsedTime * multiplier);

            var bonus = GetBonus(LastPublication);

            var q1 = GetQ1(_q1.Level);
            var q2 = GetQ2(_q2.Level);
            var r1 = GetR1(_r1.Level);
            var r2 = GetR2(_r2.Level);

            // c1 is raised to its milestone exponent here, before it enters the integral.
            var c1 = GetC1(_c1.Level).Pow(GetC1Exp(_c1Exp.Level));
            var c2 = GetC2(_c2.Level);
            var c3 = GetC3(_c3.Level);
            var c4 = GetC4(_c4.Level);
            var c5 = GetC5(_c5.Level);

            // Update C constant if currency has been spent
            _C = CalculateIntegral(c1, c2, c3, c4, c5, bonus) - CurrencyList[0].Value; // Currency value is always the total so this line needs to be before the 'resetting'

            // Main calculation
            _q += q1 * q2 * dt; // Integrate velocity -> position

            if (_dimension.Level > 0)
            {
                // The /1000 matches the r-dot = r1r2/1000 shown in the secondary equation; with r1
                // = r2 = 1 and dt = 1, r grows by 0.001.
                _r += r1 * r2 * dt / BigNumber.Thousand;
            }
            else
            {
                // Without the dimension, r is pinned to One each tick, so refunding the dimension
                // also removes r's earlier growth from the integral.
                _r = BigNumber.One;
            }

            // Envelope
            var currencyNow = CalculateIntegral(c1, c2, c3, c4, c5, bonus);
            // Capping C at the new integral keeps currencyNow - C from going negative; currency
            // becomes zero when C exceeds it. Example: integral 100 with currency 40 gives C = 60;
            // if the integral then reaches 130, currency becomes 70.
            _C = _C.Min(currencyNow);

            // Set currency = rho - C
            CurrencyList[0].Value = currencyNow - _C;

            // Recorded after the envelope step, so it always equals the currency this tick
            // produced.
            _previousCurrency = CurrencyList[0].Value;

            // q, r and C change every tick, and the tertiary equation displays them.
            InvalidateTertiaryEquation();
        }

        /// <summary>
        /// Evaluates the closed form bonus*(c1c2qr + c3q²r/2 + c4q³r/3 + c5qr²/2), with the c4 and
        /// c5 terms present only when their milestones are owned. Example: q = 2, r = 1, c1 = c2 =
        /// c3 = 1, no milestones, bonus 1 gives 2 + 2 = 4.
        /// </summary>
        public BigNumber CalculateIntegral(BigNumber c1, BigNumber c2, BigNumber c3, BigNumber c4, BigNumber c5, BigNumber bonus)
        {
            var qSquared = _q * _q;
            var qCubed = qSquared * _q;
            var rSquared = _r * _r;

            var t1 = c1 * c2 * _q * _r;
            var t2 = c3 * qSquared * _r / BigNumber.Two;
            var t3 = _qbTerm.Level > 0 ? c4 * qCubed * _r / BigNumber.Three : BigNumber.Zero;
            var t4 = _rbTerm.Level > 0 ? c5 * _q * rSquared / BigNumber.Two : BigNumber.Zero;

            return bonus * (t1 + t2 + t3 + t4);
        }

        /// <summary>
        /// Returns the same four terms as CalculateIntegral but without the bonus factor, in the
        /// order t1 to t4.
        /// </summary>
        public override List<BigNumber> GetTermsDebug()
        {
            // All of dt has been factored out of terms for showing "optimal buying conditions"

            var c1 = GetC1(_c1.Level).Pow(GetC1Exp(_c1Exp.Level));
            var c2 = GetC2(_c2.Level);
            var c3 = GetC3(_c3.Level);
            var c4 = GetC4(_c4.Level);
            var c5 = GetC5(_c5.Level);
            var qSquared = _q * _q;
            var qCubed = qSquared * _q;
            var rSquared = _r * _r;

            var t1 = c1 * c2 * _q * _r;
            var t2 = c3 * qSquared * _r / BigNumber.Two;
            var t3 = _qbTerm.Level > 0 ? c4 * qCubed * _r / BigNumber.Three : BigNumber.Zero;
            var t4 = _rbTerm.Level > 0 ? c5 * _q * rSquared / BigNumber.Two : BigNumber.Zero;

            return new List<BigNumber> { t1, t2, t3, t4, };
        }

        public override string GetInternalState()
        {
            // Fields are joined by single spaces in the order q, r, previous currency, C;
            // SetInternalState reads them back by position in that order.
            return _q.ToString() + " " + _r.ToString() + " " + _previousCurrency.ToString() + " " + _C.ToString();
        }

        public override void SetInternalState(string state)
        {
            // Split() with no arguments splits on whitespace, so the saved form must contain no
            // extra separators inside a value.
            var values = state.Split();
            // Any field missing from a shorter string leaves that value as it was before the call.
            if (values.Length >= 1)
            {
                BigNumber.TryParse(values[0], out _q);
            }

            if (values.Length >= 2)
            {
                BigNumber.TryParse(values[1], out _r);
            }

            if (values.Length >= 3)
            {
                BigNumber.TryParse(values[2], out _previousCurrency);
            }

            if (values.Length >= 4)
            {
                BigNumber.TryParse(values[3], out _C);
            }
        }

        protected override void ResetInternalState()
        {
            // Restores the same starting values as the field initializers, including r = 1.
            _q = BigNumber.Zero;
            _r = BigNumber.One;
            _previousCurrency = BigNumber.Zero;
            _C = BigNumber.Zero;
        }

        public override float Get2DGraphValue()
        {
            var rho = CurrencyList[0].Value;
            // Takes a signed log so the graph stays finite and keeps the sign; rho = 99 plots as
            // log10(100) = 2, and rho = -99 plots as -2.
            return rho.Sign * (float)(BigNumber.One + rho.Abs()).Log10().ToDouble();
        }

        protected override BigNumber GetTau()
        {
            // Tau is the currency value itself, which the tick keeps at or above zero.
            return CurrencyList[0].Value;
        }

        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            // tau^0.196/50; tau = 1e10 gives 10^1.96 ≈ 91.2, divided by 50 ≈ 1.82. A zero tau
            // returns 1 instead, so the multiplier is never zero.
            return !tau.IsZero ? tau.Pow(BigNumber.From(0.196)) / BigNumber.From(50) : BigNumber.One;
        }

        #endregion Tick

        #region Equations

        protected override string GetPrimaryEquation()
        {
            var sb = new StringBuilder();

            sb.Append("\\rho =");

            // The outer r integral opens here and closes after d-bar-q, so both checks must use
            // the same dimension condition.
            if (_dimension.Level > 0)
            {
                sb.Append("\\int_0^r{");
            }

            sb.Append("\\int_0^q{");

            sb.Append("\\left(c_1");
            // Exponent text follows _c1Exp levels 1 to 3 (1.05, 1.1, 1.15); level 0 prints c_1
            // with no exponent, matching GetC1Exp.
            if (_c1Exp.Level == 1)
            {
                sb.Append("^{1.05}");
            }

            if (_c1Exp.Level == 2)
            {
                sb.Append("^{1.1}");
            }

            if (_c1Exp.Level == 3)
            {
                sb.Append("^{1.15}");
            }

            sb.Append("c_2+c_3\\bar{q}");

            if (_qbTerm.Level > 0)
            {
                sb.Append("+c_4\\bar{q_{\\,}}^2");
            }

            if (_rbTerm.Level > 0)
            {
                sb.Append("+c_5\\bar{r}");
            }
            sb.Append("\\right)}d\\bar{q}");

            if (_dimension.Level > 0)
            {
                sb.Append("}d\\bar{r}");
            }

            sb.Append("-C");

            // The scale drops to 0.9 when the outer integral is shown, since the equation is then
            // longer.
            PrimaryEquationHeight = 55;
            PrimaryEquationScale = _dimension.Level > 0 ? 0.9 : 1;

            return sb.ToString();
        }

        protected override string GetSecondaryEquation()
        {
            var sb = new StringBuilder();

            sb.Append("\\begin{matrix}");
            sb.Append(LatexSymbol);
            // The r-dot entry is added only with the dimension, mirroring the tick, where r
            // advances only then.
            sb.Append("=\\max\\rho,&\\dot{q}=q_1q_2");

            if (_dimension.Level > 0)
            {
                sb.Append(",&\\dot{r}=r_1r_2/1000");
            }

            sb.Append("\\end{matrix}");

            return sb.ToString();
        }

        protected override string GetTertiaryEquation()
        {
            var sb = new StringBuilder();

            sb.Append("\\begin{matrix}q=");
            // Appends the BigNumber through StringBuilder.Append(object), so the display uses the
            // value's ToString.
            sb.Append(_q);

            if (_dimension.Level > 0)
            {
                sb.Append(",&r=");
                sb.Append(_r);
            }

            sb.Append(",&C=");
            sb.Append(_C);
            sb.Append("\\end{matrix}");

            return sb.ToString();
        }

        public override string GetBonusFormulaImpl(string symbol)
        {
            // Text form of the formula computed in GetBonusImpl.
            return "\\frac{{" + symbol + "}^{0.196}}{50}";
        }

        #endregion

        public override void Publish()
        {
            // The base publish runs first, and then q, r, C and the saved currency return to their
            // starting values.
            base.Publish();
            ResetInternalState();
        }

        #region Cost Functions

        private BigNumber GetQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        /// <summary>
        /// Doubles with each level: level 3 gives 8 and level 0 gives 1.
        /// </summary>
        private BigNumber GetQ2(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        private BigNumber GetR1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        private BigNumber GetR2(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        private BigNumber GetC1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 1);
        private BigNumber GetC2(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        private BigNumber GetC3(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        private BigNumber GetC4(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        private BigNumber GetC5(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        /// <summary>
        /// Level 2 gives 1.0 + 0.1 = 1.1; the result is the exponent applied to c1 in the tick and
        /// in GetTermsDebug.
        /// </summary>
        private BigNumber GetC1Exp(int level) => BigNumber.From(1.0 + (level * 0.05));

        #endregion

        #region Descriptions

        private string GetQ1Desc(int level) => "q_1=" + GetQ1(level).ToString(0);
        private string GetQ1Info(int level) => "q_1=" + GetQ1(level).ToString(0);
        /// <summary>
        /// Static because it shows the level as a power of two and never evaluates the value, so it
        /// needs no instance state.
        /// </summary>
        internal static string GetQ2Desc(int level) => "q_2=2^{" + level.ToString() + "}";
        /// <summary>
        /// Shows the evaluated value, while GetQ2Desc shows the 2^level form.
        /// </summary>
        private string GetQ2Info(int level) => "q_2=" + GetQ2(level).ToString(0);

        private string GetR1Desc(int level) => "r_1=" + GetR1(level).ToString(0);
        private string GetR1Info(int level) => "r_1=" + GetR1(level).ToString(0);
        internal static string GetR2Desc(int level) => "r_2=2^{" + level.ToString() + "}";
        private string GetR2Info(int level) => "r_2=" + GetR2(level).ToString(0);

        private string GetC1Desc(int level) => "c_1=" + GetC1(level).ToString(0);
        private string GetC1Info(int level) => "c_1=" + GetC1(level).ToString(0);
        internal static string GetC2Desc(int level) => "c_2=2^{" + level.ToString() + "}";
        private string GetC2Info(int level) => "c_2=" + GetC2(level).ToString(0);

        private string GetC3Desc(int level) => "c_3=" + GetC3(level).ToString(0);
        private string GetC3Info(int level) => "c_3=" + GetC3(level).ToString(0);
        internal static string GetC4Desc(int level) => "c_4=2^{" + level.ToString() + "}";
        private string GetC4Info(int level) => "c_4=" + GetC4(level).ToString(0);

        /// <summary>
        /// c5 has only the 2^level form and no stepwise counterpart, so it comes after the paired
        /// c3/c4 entries.
        /// </summary>
        internal static string GetC5Desc(int level) => "c_5=2^{" + level.ToString() + "}";
        private string GetC5Info(int level) => "c_5=" + GetC5(level).ToString(0);

        #endregion
    }
}
