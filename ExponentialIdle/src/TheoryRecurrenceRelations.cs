/*
 * Runs an idle-game theory in which the currency follows a recurrence, rho_{n+1} = rho_n +
 * g*dt*(terms). The terms use the current value and the two previous ones. Updates happen in
 * discrete steps whose rate is the tickspeed q1*q2. DoTickImpl adds up elapsed time until one
 * step's interval has passed. It then shifts the three-value history, evaluates the terms and
 * writes the new currency. The history and the time accumulator form the saved internal state, and
 * publishing clears both. Milestone callbacks rebuild equations and availability, and they force
 * the rho_{n-1} term to be bought before, and refunded after, the rho_{n-2} term.
 */
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
    public class TheoryRecurrenceRelations : Theory
    {
        /// <summary>
        /// Time gathered since the last recurrence step, in unscaled seconds.
        /// </summary>
        private double _time;
        private Buyable _c1, _c2, _c3, _c4, _q1, _q2;
        /// <summary>
        /// rho_n, rho_{n-1} and rho_{n-2}: the currency values at the last three steps, shifted
        /// forward on each step.
        /// </summary>
        private BigNumber _rhoN = BigNumber.Zero, _rhoNm1 = BigNumber.Zero, _rhoNm2 = BigNumber.Zero;
        private Buyable _c1Exp, _logTerm, _c3Term, _c4Term;
        /// <summary>
        /// Added to the currency on every step on top of the computed increase.
        /// </summary>
        private BigNumber _epsilon = BigNumber.From(1e-8);
        /// <summary>
        /// Built once. The "{0}" placed into the localized tickspeed template is filled with the
        /// current tickspeed by GetTertiaryEquation.
        /// </summary>
        private string _stringTickspeed = "\\text{{" + 
            Localization.Format(Localization.Get("TheoryPanelTickspeed"), "}}q_1q_2\\text{{", "}}{0}\\text{{") + "}}";
        public TheoryRecurrenceRelations(int id) : base(id, Localization.Get("TheoryRecurrenceRelationsName"))
        {
            var currency1 = AddCurrency();

            // q1 and q2 together set the tickspeed, so buying or refunding either one refreshes
            // the tertiary equation that displays it.
            _q1 = AddUpgrade(new TheoryUpgrade(0, currency1, new FirstFreeCostModel(new ExponentialCostModel(5, MathExt.Log2(2))))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ1Desc(_q1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ1Info(_q1.Level), GetQ1Info(_q1.Level + amount)),
                BoughtOrRefunded = _ => InvalidateTertiaryEquation()
            });
            _q2 = AddUpgrade(new TheoryUpgrade(1, currency1, new ExponentialCostModel(1e2, MathExt.Log2(10)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetQ2Desc(_q2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetQ2Info(_q2.Level), GetQ2Info(_q2.Level + amount)),
                BoughtOrRefunded = _ => InvalidateTertiaryEquation()
            });
            _c1 = AddUpgrade(new TheoryUpgrade(2, currency1, new ExponentialCostModel(15, MathExt.Log2(2)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC1Desc(_c1.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC1Info(_c1.Level), GetC1Info(_c1.Level + amount))
            });
            _c2 = AddUpgrade(new TheoryUpgrade(3, currency1, new ExponentialCostModel(3e3, MathExt.Log2(10)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC2Desc(_c2.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC2Info(_c2.Level), GetC2Info(_c2.Level + amount))
            });
            // c3 and c4 start unavailable and are unlocked by the c3Term and c4Term milestones in
            // UpdateAvailability.
            _c3 = AddUpgrade(new TheoryUpgrade(4, currency1, new ExponentialCostModel(1e4, 4.5 * MathExt.Log2(10)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC3Desc(_c3.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC3Info(_c3.Level), GetC3Info(_c3.Level + amount)),
                IsAvailable = false
            });

            _c4 = AddUpgrade(new TheoryUpgrade(5, currency1, new ExponentialCostModel(1e10, 8 * MathExt.Log2(10)))
            {
                GetDynamicDescription = amount => TheoryUtils.GetMath(GetC4Desc(_c4.Level)),
                GetInfo = amount => TheoryUtils.GetMathTo(GetC4Info(_c4.Level), GetC4Info(_c4.Level + amount)),
                IsAvailable = false
            });

            AddPublicationUpgrade(0, currency1, BigNumber.From(1e10));
            AddBuyAllUpgrade(1, currency1, BigNumber.From(1e13));
            AddAutoBuyerUpgrade(2, currency1, BigNumber.From(1e30));

            SetMilestoneCostModel(new LinearCostModel(25, 25));
            // Up to three levels, each adding 0.05 to c1's exponent, reaching 1.15 at level 3.
            _c1Exp = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null)
            {
                MaxLevel = 3,
                GetDynamicDescription = amount => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_1", "0.05"),
                GetInfo = amount => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_1", "0.05"),
                BoughtOrRefunded = _ => InvalidatePrimaryEquation()
            });
            // Multiplies the c1 term by 1 + ln(rho_n)/100 in DoTickImpl.
            _logTerm = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null)
            {
                MaxLevel = 1,
                Description = LocalizationHelper.GetUpgradeMultCustomDesc("c_1", "1+\\frac{\\ln(\\rho_{n})}{100}"),
                GetInfo = amount => LocalizationHelper.GetUpgradeMultCustomInfo("c_1", "1+\\frac{\\ln(\\rho_{n})}{100}"),
                BoughtOrRefunded = _ => InvalidatePrimaryEquation()
            });
            _c3Term = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null)
            {
                MaxLevel = 1,
                GetDynamicDescription = amount => Localization.Format(LocalizationHelper.GetUpgradeAddTermDesc("\\rho_{n-1}^{0.2}")),
                GetInfo = amount => Localization.Format(LocalizationHelper.GetUpgradeAddTermDesc("\\rho_{n-1}^{0.2}")),
                BoughtOrRefunded = _ =>
                {
                    InvalidatePrimaryEquation();
                    UpdateAvailability();
                },
                CanBeRefunded = _ => _c4Term.Level == 0
            });
            _c4Term = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null)
            {
                MaxLevel = 1,
                GetDynamicDescription = amount => Localization.Format(LocalizationHelper.GetUpgradeAddTermDesc("\\rho_{n-2}^{0.3}")),
                GetInfo = amount => Localization.Format(LocalizationHelper.GetUpgradeAddTermDesc("\\rho_{n-2}^{0.3}")),
                BoughtOrRefunded = _ =>
                {
                    InvalidatePrimaryEquation();
                    UpdateAvailability();
                },
                IsAvailable = false
            });

            UpdateAvailability();
        }

        protected override void UpdateAvailability()
        {
            // Each of the c3 and c4 upgrades opens with its matching term milestone. The rho_{n-2}
            // milestone becomes available only once the rho_{n-1} milestone is owned.
            _c3.IsAvailable = _c3Term.Level > 0;
            _c4.IsAvailable = _c4Term.Level > 0;

            _c4Term.IsAvailable = _c3Term.Level > 0;
        }

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            BigNumber tickspeed = GetTickspeed();

            // With zero tickspeed no time is gathered and no step occurs.
            if (tickspeed.IsZero)
            {
                return;
            }

            // The step interval is 1/tickspeed, but tickspeed is capped at 10 here, so intervals
            // never drop below 0.1 s. Any speed above 10 is applied through a larger dt instead.
            double reqTime = 1.0 / tickspeed.Min(BigNumber.Ten).ToDouble();

            // floating point comparison fix
            _time += elapsedTime;
            // The 1e-8 slack allows a step when repeated float additions leave _time a hair under
            // the interval.
            if (_time >= reqTime - 1e-8)
            {
                // dt counts all the steps' worth of time gathered. Example: tickspeed 40 gives a
                // 0.1 s interval, and with _time = 0.1 and multiplier 1, dt = 4. At tickspeed 2
                // the interval is 0.5 s and dt = 1.
                BigNumber dt = tickspeed * BigNumber.From(_time * multiplier);

                // The shift goes oldest first, so each value moves back one slot before it is
                // overwritten. rho_n is then taken from the live currency.
                _rhoNm2 = _rhoNm1;
                _rhoNm1 = _rhoN;
                _rhoN = CurrencyList[0].Value;

                BigNumber g = GetBonus(LastPublication);
                BigNumber c1 = GetC1(_c1.Level).Pow(GetC1Exponent(_c1Exp.Level));
                BigNumber c2 = GetC2(_c2.Level);
                BigNumber c3 = GetC3(_c3.Level);
                BigNumber c4 = GetC4(_c4.Level);

                // Max(1) keeps the logarithm at zero or above when rho_n is below 1 or zero. For
                // example, rho_n = 1e10 gives a factor of about 1.23.
                BigNumber x1 = c1 * c2 * (_logTerm.Level > 0 ? BigNumber.One + _rhoN.Max(BigNumber.One).LogE() / BigNumber.Hundred : BigNumber.One);
                BigNumber x2 = _c3Term.Level > 0 ? c3 * _rhoNm1.Pow(BigNumber.From(0.2)) : BigNumber.Zero;
                BigNumber x3 = _c4Term.Level > 0 ? c4 * _rhoNm2.Pow(BigNumber.From(0.3)) : BigNumber.Zero;

                // Because _rhoN was just read from the currency, this adds the increase to the
                // current value. _time is then cleared, so any time beyond the interval was
                // already spent inside dt.
                CurrencyList[0].Value = _rhoN + g * dt * (x1 + x2 + x3) + _epsilon;
                _time = 0.0;
            }
        }

        /// <summary>
        /// Evaluates the same three terms as DoTickImpl from the stored history without advancing
        /// anything. Keep both in sync.
        /// </summary>
        public override List<BigNumber> GetTermsDebug()
        {
            BigNumber c1 = GetC1(_c1.Level).Pow(GetC1Exponent(_c1Exp.Level));
            BigNumber c2 = GetC2(_c2.Level);
            BigNumber c3 = GetC3(_c3.Level);
            BigNumber c4 = GetC4(_c4.Level);

            BigNumber x1 = c1 * c2 * (_logTerm.Level > 0 ? BigNumber.One + _rhoN.Max(BigNumber.One).LogE() / BigNumber.Hundred : BigNumber.One);
            BigNumber x2 = _c3Term.Level > 0 ? c3 * _rhoNm1.Pow(BigNumber.From(0.2)) : BigNumber.Zero;
            BigNumber x3 = _c4Term.Level > 0 ? c4 * _rhoNm2.Pow(BigNumber.From(0.3)) : BigNumber.Zero;

            return new List<BigNumber>() { x1, x2, x3 };
        }

        /// <summary>
        /// Four space-separated values in a fixed order: rho_n, rho_{n-1}, rho_{n-2}, time.
        /// SetInternalState reads them back in that order.
        /// </summary>
        public override string GetInternalState() => _rhoN + " " + _rhoNm1 + " " + _rhoNm2 + " " + _time;

        public override void SetInternalState(string state)
        {
            var args = state.Split();

            // Each value is read only if its token exists, so a shorter state string leaves the
            // remaining fields unchanged.
            if (args.Length > 0)
            {
                BigNumber.TryParse(args[0], out _rhoN);
            }

            if (args.Length > 1)
            {
                BigNumber.TryParse(args[1], out _rhoNm1);
            }

            if (args.Length > 2)
            {
                BigNumber.TryParse(args[2], out _rhoNm2);
            }

            if (args.Length > 3)
            {
                double.TryParse(args[3], out _time);
            }
        }

        protected override void ResetInternalState()
        {
            _time = 0.0;
            // Clears the history and the time accumulator, so after a publish the recurrence
            // starts over from zero.
            _rhoN = _rhoNm1 = _rhoNm2 = BigNumber.Zero;

            InvalidateTertiaryEquation();
        }

        public override float Get2DGraphValue()
        {
            BigNumber x = CurrencyList[0].Value;
            // Signed logarithmic graph value, sign(x)*log10(1+|x|). For example, 99 maps to 2.
            return (float)(x.Sign * (BigNumber.One + x.Abs()).Log10().ToDouble());
        }

        protected override BigNumber GetTau() => CurrencyList[0].Value;

        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            // Zero tau gives 1. Otherwise the bonus is tau^0.164/3; for example tau = 1e10 gives
            // about 43.65/3 ≈ 14.55. This matches GetBonusFormulaImpl.
            return tau.IsZero ? BigNumber.One : tau.Pow(BigNumber.From(0.164)) / BigNumber.From(3);
        }

        protected override string GetPrimaryEquation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\\rho_{n+1} = \\rho_{n}+");
            TheoryUtils.AppendNPowM(sb, "c_1", GetC1Exponent(_c1Exp.Level).ToDouble(), "0.00", false);
            sb.Append("c_2");
            if (_logTerm.Level > 0)
            {
                sb.Append("\\left(1+\\frac{\\ln(\\rho_n)}{100}\\right)");
            }
            if (_c3Term.Level > 0)
            {
                sb.Append("+c_3\\rho_{n-1}^{0.2}");
            }
            if (_c4Term.Level > 0)
            {
                sb.Append("+c_4\\rho_{n-2}^{0.3}");
            }

            // When the log factor and both extra terms are all shown, the equation is at its
            // longest, so its display scale drops to 0.85. Otherwise the scale stays at 1.
            if (_logTerm.Level > 0 && _c3Term.Level > 0 && _c4Term.Level > 0)
            {
                PrimaryEquationScale = 0.85;
            }
            else
            {
                PrimaryEquationScale = 1.0;
            }

            return sb.ToString();
        }

        protected override string GetSecondaryEquation() => LatexSymbol + "=\\max\\rho";

        /// <summary>
        /// The tickspeed is recomputed from the current q1 and q2 levels each time the equation is
        /// rebuilt.
        /// </summary>
        protected override string GetTertiaryEquation() => Localization.Format(_stringTickspeed, GetTickspeed().ToString(0));

        public override string GetBonusFormulaImpl(string symbol)
        {
            return "\\frac{{" + symbol + "}^{0.164}}{3}";
        }

        public override void Publish()
        {
            // The base publication runs first, then the history and timer are cleared.
            base.Publish();
            ResetInternalState();
        }

        private BigNumber GetQ1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 0);
        private BigNumber GetQ2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC1(int level) => TheoryUtils.GetStepwisePowerSum(level, 2, 10, 1);
        /// <summary>
        /// Level 0 gives 1, level 3 gives 1.15.
        /// </summary>
        private BigNumber GetC1Exponent(int level) => BigNumber.From(1 + 0.05 * level);
        private BigNumber GetC2(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC3(int level) => BigNumber.Ten.Pow(BigNumber.From(level));
        private BigNumber GetC4(int level) => BigNumber.Ten.Pow(BigNumber.From(level));
        /// <summary>
        /// Steps per second before the cap of 10 applied in DoTickImpl. It is also shown by the
        /// tertiary equation.
        /// </summary>
        private BigNumber GetTickspeed() => GetQ1(_q1.Level) * GetQ2(_q2.Level);
        private string GetQ1Desc(int level) => "q_1=" + GetQ1(level).ToString(0);
        private string GetQ1Info(int level) => "q_1=" + GetQ1(level).ToString(0);
        internal static string GetQ2Desc(int level) => "q_2=2^{" + level + "}";
        private string GetQ2Info(int level) => "q_2=" + GetQ2(level).ToString(0);
        private string GetC1Desc(int level) => "c_1=" + GetC1(level).ToString(0);
        private string GetC1Info(int level) => "c_1=" + GetC1(level).ToString(0);
        internal static string GetC2Desc(int level) => "c_2=2^{" + level + "}";
        private string GetC2Info(int level) => "c_2=" + GetC2(level).ToString(0);
        internal static string GetC3Desc(int level) => "c_3=10^{" + level + "}";
        private string GetC3Info(int level) => "c_3=" + GetC3(level).ToString(0);
        internal static string GetC4Desc(int level) => "c_4=10^{" + level + "}";
        private string GetC4Info(int level) => "c_4=" + GetC4(level).ToString(0);
    }
}
