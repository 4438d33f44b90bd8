/*
 * Runs a seven-stage theory in which each stage has its own growth formula, its own upgrades and
 * its own saved copy of the single currency and of the variable q. The level of a singular lemma
 * upgrade picks the active stage. Buying or refunding it makes only that stage's upgrades
 * available and loads that stage's stored currency into CurrencyList[0]. Each tick, DoTickImpl
 * advances q for the active stage once the stage has started, integrates that stage's currency
 * rate over the step and copies the result back into the per-stage array. GetInternalState and
 * SetInternalState carry those arrays and the highest proved count as space-separated text, and
 * three builders render the theorem, the stage formulas and live values as LaTeX.
 */
using System;

namespace ExponentialIdle
{
    public class TheoryConvergenceTest : Theory
    {
        /// <summary>
        /// Number of stages. It is also the lemma's MaxLevel, so a lemma level equal to this value
        /// means every stage is proved and no stage formula is active.
        /// </summary>
        private const int _lemmaCount = 7;
        /// <summary>
        /// True once the lemma has reached its maximum level, which is the point where the primary
        /// equation drops the lemma line and the secondary equation shows the closing text.
        /// </summary>
        public bool IsCompleted => _lemma.Level >= _lemmaCount;
        /// <summary>
        /// Uses the highest count ever proved rather than the current lemma level, so stepping back
        /// to an earlier stage does not lower completion. Example: 3 proved gives 100.0 * 3 / 7 =
        /// 42.86, which the int cast truncates to 42.
        /// </summary>
        public override int GetCompletion() => Math.Min(100, (int)(100.0 * _provedLemmas / _lemmaCount));

        private Buyable _c11, _c12, _c13;
        private Buyable _c21, _c22, _c23, _c24;
        private Buyable _q31, _q32;
        private Buyable _c31, _c32, _c33;
        private Buyable _c41, _c42, _c43;
        private Buyable _q51, _q52;
        private Buyable _c51, _c52, _c53, _c54, _c55, _c56, _c57, _c58;
        private Buyable _q61, _q62;
        private Buyable _c61, _c62, _c63, _c64;
        private Buyable _q71, _q72;
        private Buyable _c71, _c72;
        private Buyable _lemma;
        /// <summary>
        /// Highest lemma level ever reached. OnLemmaChanged only raises it, and it limits how far
        /// GoToNextStage may move forward again.
        /// </summary>
        private int _provedLemmas;

        /// <summary>
        /// Current q for each stage, indexed by lemma level. It is a clone of _initialQ, so
        /// ResetStage and Reset can restore starting values from the unmodified template.
        /// </summary>
        private BigNumber[] _q;
        /// <summary>
        /// Starting q per stage. Stage 2 starts at one because its rate divides by q raised to a
        /// non-negative power, and q of at least one keeps that divisor at least one. The eighth
        /// slot lets code index by lemma level after all seven stages are proved.
        /// </summary>
        private BigNumber[] _initialQ = { BigNumber.Zero, BigNumber.One, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero };
        /// <summary>
        /// Currency saved per stage. The tick writes the live value here, and OnLemmaChanged reads
        /// the new stage's entry back into CurrencyList[0], so each stage keeps its own balance
        /// while the same currency object is shared.
        /// </summary>
        private BigNumber[] _currencyValues = { BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero, BigNumber.Zero };
        /// <summary>
        /// Last computed currency rate for stages 2, 4 and 5, kept so the tertiary equation can
        /// display it between ticks.
        /// </summary>
        private BigNumber _qDifferential = BigNumber.Zero;

        /// <summary>
        /// Read once, when the object is built. The equation builders use it to put the localized
        /// text on the right side of the formula.
        /// </summary>
        private bool _isRTL = Localization.ActiveLanguage.IsRTL;

        public TheoryConvergenceTest(int id) : base(id, Localization.Get("TheoryConvergenceTestName"))
        {
            // Clones the template so later writes to _q never change _initialQ.
            _q = (BigNumber[])_initialQ.Clone();

            // One currency serves all stages. Its value is swapped per stage rather than creating
            // a currency per stage.
            ICurrencyModel currency = AddCurrency();

            // Upgrade ids are grouped by stage: stage 1 uses 0 to 2, and the id base grows by 100
            // per stage up to 600 to 603 for stage 7.
            int index = 0;

            // Each upgrade's description shows its formula at the current level, and its info
            // shows the value going from the current level to the current level plus the amount
            // being bought.
            _c11 = AddUpgrade(new TheoryUpgrade(index, currency, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(1.5)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC11Description(_c11.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC11Info(_c11.Level), GetC11Info(_c11.Level + amount)) });
            _c12 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(30, MathExt.Log2(3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC12Description(_c12.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC12Info(_c12.Level), GetC12Info(_c12.Level + amount)) });
            _c13 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new ExponentialCostModel(100, MathExt.Log2(3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC13Description(_c13.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC13Info(_c13.Level), GetC13Info(_c13.Level + amount)) });

            index += 100;

            // The stage-2 upgrades invalidate the secondary equation on purchase or refund because
            // that equation prints the q exponent, which GetQ2Exp derives from these four levels.
            // Other stages print no level-dependent text there.
            _c21 = AddUpgrade(new TheoryUpgrade(index, currency, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(1.5)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC21Description(_c21.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC21Info(_c21.Level), GetC21Info(_c21.Level + amount)), BoughtOrRefunded = (_) => { InvalidateSecondaryEquation(); } });
            _c22 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(30, MathExt.Log2(3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC22Description(_c22.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC22Info(_c22.Level), GetC22Info(_c22.Level + amount)), BoughtOrRefunded = (_) => { InvalidateSecondaryEquation(); } });
            _c23 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new ExponentialCostModel(200, MathExt.Log2(1.3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC23Description(_c23.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC23Info(_c23.Level), GetC23Info(_c23.Level + amount)), BoughtOrRefunded = (_) => { InvalidateSecondaryEquation(); } });
            _c24 = AddUpgrade(new TheoryUpgrade(index + 3, currency, new ExponentialCostModel(250, MathExt.Log2(2))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC24Description(_c24.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC24Info(_c24.Level), GetC24Info(_c24.Level + amount)), BoughtOrRefunded = (_) => { InvalidateSecondaryEquation(); } });

            index += 100;

            _q31 = AddUpgrade(new TheoryUpgrade(index, currency, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(4)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ31Description(_q31.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ31Info(_q31.Level), GetQ31Info(_q31.Level + amount)) });
            _q32 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(50, MathExt.Log2(50))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ32Description(_q32.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ32Info(_q32.Level), GetQ32Info(_q32.Level + amount)) });
            _c31 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new ExponentialCostModel(10000, MathExt.Log2(3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC31Description(_c31.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC31Info(_c31.Level), GetC31Info(_c31.Level + amount)) });
            // c2 of stage 3 stops at level 25. Its value 2^level therefore tops out at 2^25.
            _c32 = AddUpgrade(new TheoryUpgrade(index + 3, currency, new ExponentialCostModel(100000, MathExt.Log2(2))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC32Description(_c32.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC32Info(_c32.Level), GetC32Info(_c32.Level + amount)), MaxLevel = 25 });
            _c33 = AddUpgrade(new TheoryUpgrade(index + 4, currency, new ExponentialCostModel(100, MathExt.Log2(100))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC33Description(_c33.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC33Info(_c33.Level), GetC33Info(_c33.Level + amount)) });

            index += 100;

            _c41 = AddUpgrade(new TheoryUpgrade(index, currency, new FirstFreeCostModel(new ExponentialCostModel(1, MathExt.Log2(2.87)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC41Description(_c41.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC41Info(_c41.Level), GetC41Info(_c41.Level + amount)) });
            _c42 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(5000, MathExt.Log2(10))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC42Description(_c42.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC42Info(_c42.Level), GetC42Info(_c42.Level + amount)) });
            _c43 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new ExponentialCostModel(1, MathExt.Log2(10))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC43Description(_c43.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC43Info(_c43.Level), GetC43Info(_c43.Level + amount)) });

            index += 100;

            _q51 = AddUpgrade(new TheoryUpgrade(index, currency, new ExponentialCostModel(10, MathExt.Log2(3))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ51Description(_q51.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ51Info(_q51.Level), GetQ51Info(_q51.Level + amount)) });
            _q52 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(30, MathExt.Log2(10))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ52Description(_q52.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ52Info(_q52.Level), GetQ52Info(_q52.Level + amount)) });
            // The stage-5 c1 uses a free cost model. Its contribution is level^4 * (2 - level), so
            // it only helps at level 1, where it gives 1.
            _c51 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new FreeCostModel()) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC51Description(_c51.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC51Info(_c51.Level), GetC51Info(_c51.Level + amount)) });
            _c52 = AddUpgrade(new TheoryUpgrade(index + 3, currency, new ExponentialCostModel(1000000, MathExt.Log2(1.1))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC52Description(_c52.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC52Info(_c52.Level), GetC52Info(_c52.Level + amount)) });
            _c53 = AddUpgrade(new TheoryUpgrade(index + 4, currency, new ExponentialCostModel(100000000000, MathExt.Log2(1.1))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC53Description(_c53.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC53Info(_c53.Level), GetC53Info(_c53.Level + amount)) });
            _c54 = AddUpgrade(new TheoryUpgrade(index + 5, currency, new ExponentialCostModel(10000000000000, MathExt.Log2(1.1))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC54Description(_c54.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC54Info(_c54.Level), GetC54Info(_c54.Level + amount)) });
            _c55 = AddUpgrade(new TheoryUpgrade(index + 6, currency, new ExponentialCostModel(1000000000000000, MathExt.Log2(1.08))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC55Description(_c55.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC55Info(_c55.Level), GetC55Info(_c55.Level + amount)) });
            _c56 = AddUpgrade(new TheoryUpgrade(index + 7, currency, new ExponentialCostModel(100000000000000000, MathExt.Log2(1.06))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC56Description(_c56.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC56Info(_c56.Level), GetC56Info(_c56.Level + amount)) });
            _c57 = AddUpgrade(new TheoryUpgrade(index + 8, currency, new ExponentialCostModel(10000000000000000000, MathExt.Log2(1.02))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC57Description(_c57.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC57Info(_c57.Level), GetC57Info(_c57.Level + amount)) });
            _c58 = AddUpgrade(new TheoryUpgrade(index + 9, currency, new ExponentialCostModel(1e21, MathExt.Log2(1.01))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC58Description(_c58.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC58Info(_c58.Level), GetC58Info(_c58.Level + amount)) });

            index += 100;

            _q61 = AddUpgrade(new TheoryUpgrade(index, currency, new ExponentialCostModel(10, MathExt.Log2(5))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ61Description(_q61.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ61Info(_q61.Level), GetQ61Info(_q61.Level + amount)) });
            _q62 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(100, MathExt.Log2(10))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ62Description(_q62.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ62Info(_q62.Level), GetQ62Info(_q62.Level + amount)) });
            _c61 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new FirstFreeCostModel(new ExponentialCostModel(30, MathExt.Log2(10)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC61Description(_c61.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC61Info(_c61.Level), GetC61Info(_c61.Level + amount)) });
            _c62 = AddUpgrade(new TheoryUpgrade(index + 3, currency, new FirstFreeCostModel(new ExponentialCostModel(30, MathExt.Log2(10)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC62Description(_c62.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC62Info(_c62.Level), GetC62Info(_c62.Level + amount)) });
            // This c3 starts at level 2 and cannot be refunded at or below level 2. If its bought
            // level still ends below 2 after a refund, the callback buys it back up to 2. With c4
            // at level 1, stage 6's denominator is then 2^(1/e) - 1, about 0.29, rather than
            // starting from equal zero-level values.
            _c63 = AddUpgrade(new TheoryUpgrade(index + 4, currency, new ExponentialCostModel(1000000, MathExt.Log2(1.15))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC63Description(_c63.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC63Info(_c63.Level), GetC63Info(_c63.Level + amount)), Refunded = (_) => { if (_c63.BoughtLevel < 2) _c63.Buy(2 - _c63.BoughtLevel); }, CanBeRefunded = (_) => _c63.Level > 2, BoughtLevel = 2 });
            _c64 = AddUpgrade(new TheoryUpgrade(index + 5, currency, new ExponentialCostModel(1000000, MathExt.Log2(1.15))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC64Description(_c64.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC64Info(_c64.Level), GetC64Info(_c64.Level + amount)) });

            index += 100;

            _q71 = AddUpgrade(new TheoryUpgrade(index, currency, new FirstFreeCostModel(new ExponentialCostModel(10, MathExt.Log2(1.5)))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ71Description(_q71.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ71Info(_q71.Level), GetQ71Info(_q71.Level + amount)) });
            _q72 = AddUpgrade(new TheoryUpgrade(index + 1, currency, new ExponentialCostModel(30, MathExt.Log2(10))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetQ72Description(_q72.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetQ72Info(_q72.Level), GetQ72Info(_q72.Level + amount)) });
            _c71 = AddUpgrade(new TheoryUpgrade(index + 2, currency, new ExponentialCostModel(10000, MathExt.Log2(1.2))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC71Description(_c71.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC71Info(_c71.Level), GetC71Info(_c71.Level + amount)) });
            _c72 = AddUpgrade(new TheoryUpgrade(index + 3, currency, new ExponentialCostModel(10000, MathExt.Log2(1.5))) { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC72Description(_c72.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC72Info(_c72.Level), GetC72Info(_c72.Level + amount)) });

            // The lemma price is chosen by the level being bought. Buying from level 0 targets
            // case 1 and costs 1e10; any level at or past the seventh falls through to 1e100.
            CustomCostModel lemmaCost = new CustomCostModel((level) =>
            {
                double value = 1e100;
                switch (level + 1)
                {
                    case 1: value = 1e10; break;
                    case 2: value = 1e8; break;
                    case 3: value = 1e20; break;
                    case 4: value = 1.0001e10; break;
                    case 5: value = 1e25; break;
                    case 6: value = 1e15; break;
                    case 7: value = 1e15; break;
                }

                return BigNumber.From(value);
            });
            // Proving or unproving a lemma changes every displayed formula and which upgrades
            // exist, so the callback redraws the primary and secondary equations, re-runs
            // availability and swaps in the new stage's stored currency.
            _lemma = AddSingularUpgrade(new TheoryUpgrade(0, currency, lemmaCost) { MaxLevel = _lemmaCount, GetDynamicDescription = (_) => LocalizationHelper.GetUpgradeProveLemma(Math.Min(_lemmaCount, _lemma.Level + 1)), GetInfo = (_) => LocalizationHelper.GetUpgradeProveLemma(Math.Min(_lemmaCount, _lemma.Level + 1)), BoughtOrRefunded = (_) => { InvalidatePrimaryEquation(); InvalidateSecondaryEquation(); UpdateAvailability(); OnLemmaChanged(); } });

            SetMilestoneCostModel(new LinearCostModel(25, 25));

            // The constructor ends by running availability and OnLemmaChanged so the upgrades and
            // the currency match the lemma level before the first tick.
            UpdateAvailability();
            OnLemmaChanged();
        }

        /// <summary>
        /// Public entry that lets outside code re-apply the per-stage availability rules.
        /// </summary>
        public void ForceUpdateAvailability() => UpdateAvailability();

        /// <summary>
        /// Makes each upgrade available only while the lemma level equals its stage index. At any
        /// level from 0 to 6 exactly one stage's group is open, and at level 7 no group is.
        /// </summary>
        protected override void UpdateAvailability()
        {
            _c11.IsAvailable = _lemma.Level == 0;
            _c12.IsAvailable = _lemma.Level == 0;
            _c13.IsAvailable = _lemma.Level == 0;

            _c21.IsAvailable = _lemma.Level == 1;
            _c22.IsAvailable = _lemma.Level == 1;
            _c23.IsAvailable = _lemma.Level == 1;
            _c24.IsAvailable = _lemma.Level == 1;

            _q31.IsAvailable = _lemma.Level == 2;
            _q32.IsAvailable = _lemma.Level == 2;
            _c31.IsAvailable = _lemma.Level == 2;
            _c32.IsAvailable = _lemma.Level == 2;
            _c33.IsAvailable = _lemma.Level == 2;

            _c41.IsAvailable = _lemma.Level == 3;
            _c42.IsAvailable = _lemma.Level == 3;
            _c43.IsAvailable = _lemma.Level == 3;

            _q51.IsAvailable = _lemma.Level == 4;
            _q52.IsAvailable = _lemma.Level == 4;
            _c51.IsAvailable = _lemma.Level == 4;
            _c52.IsAvailable = _lemma.Level == 4;
            _c53.IsAvailable = _lemma.Level == 4;
            _c54.IsAvailable = _lemma.Level == 4;
            _c55.IsAvailable = _lemma.Level == 4;
            _c56.IsAvailable = _lemma.Level == 4;
            _c57.IsAvailable = _lemma.Level == 4;
            _c58.IsAvailable = _lemma.Level == 4;

            _q61.IsAvailable = _lemma.Level == 5;
            _q62.IsAvailable = _lemma.Level == 5;
            _c61.IsAvailable = _lemma.Level == 5;
            _c62.IsAvailable = _lemma.Level == 5;
            _c63.IsAvailable = _lemma.Level == 5;
            _c64.IsAvailable = _lemma.Level == 5;

            _q71.IsAvailable = _lemma.Level == 6;
            _q72.IsAvailable = _lemma.Level == 6;
            _c71.IsAvailable = _lemma.Level == 6;
            _c72.IsAvailable = _lemma.Level == 6;
        }

        /// <summary>
        /// Must run after any change to the lemma level. It keeps the proved count monotonic, loads
        /// the new stage's saved currency and asks for the graph to be cleared, because the plotted
        /// value now belongs to a different stage.
        /// </summary>
        private void OnLemmaChanged()
        {
            _provedLemmas = Math.Max(_provedLemmas, _lemma.Level);
            CurrencyList[0].Value = _currencyValues[_lemma.Level];
            ClearGraphRequested?.Invoke();
        }

        /// <summary>
        /// Advances the active stage by one step of elapsedTime. Stages 1, 3, 6 and 7 add an
        /// integral over the step using both the old and the new q. Stages 2, 4 and 5 multiply a
        /// rate taken at the new q by dt.
        /// </summary>
        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            BigNumber dt = BigNumber.From(elapsedTime);

            // Stages are 1-based in the switches below, while the arrays are indexed by the
            // 0-based lemma level.
            int step = _lemma.Level + 1;

            // A stage counts as started once its q has moved past its starting value. The switch
            // below adds the upgrade conditions that start a fresh stage, so q stays frozen, and
            // no currency is earned, until one of them has a level.
            bool qChanged = _q[_lemma.Level] > _initialQ[_lemma.Level];

            switch (step)
            {
                case 1: qChanged |= _c11.Level > 0; break;
                case 2: qChanged |= _c21.Level > 0 || _c23.Level > 0; break;
                case 3: qChanged |= _q31.Level > 0; break;
                case 4: qChanged |= _c41.Level > 0; break;
                case 5: qChanged |= (_c51.Level > 0 || _c52.Level > 0 || _c53.Level > 0 || _c54.Level > 0 || _c55.Level > 0 || _c56.Level > 0 || _c57.Level > 0 || _c58.Level > 0); break;
                case 6: qChanged |= (_c61.Level > 0 || _q62.Level > 0); break;
                case 7: qChanged |= _q71.Level > 0; break;
            }

            // Without this gate, q would drift and currency would accrue on a stage the player has
            // not begun.
            if (qChanged)
            {
                BigNumber qDot = BigNumber.One;

                switch (step)
                {
                    // Only stages 3, 5, 6 and 7 have purchasable q rates. The other stages keep qDot
                    // = 1, so q advances by the elapsed time.
                    case 3: qDot = GetQ31(_q31.Level) * GetQ32(_q32.Level); break;
                    case 5: qDot = GetQ51(_q51.Level) * GetQ52(_q52.Level); break;
                    case 6: qDot = GetQ61(_q61.Level) * GetQ62(_q62.Level); break;
                    case 7: qDot = GetQ71(_q71.Level) * GetQ72(_q72.Level); break;
                }

                // q grows linearly within one step. This is what makes (oldQ + newQ) / 2 the exact
                // mean of q over the step in stages 3, 6 and 7.
                BigNumber qDt = qDot * dt;
                BigNumber oldQ = _q[_lemma.Level];
                BigNumber newQ = oldQ + qDt;

                _q[_lemma.Level] = newQ;

                // Stage 1 integrates c1(c2(sin q + 1/2) + c3) exactly over the step. With qDot of
                // 1, the integral of sin q from oldQ to newQ is cos(oldQ) - cos(newQ), and the
                // constant part contributes dt * (c2 / 2 + c3).
                if (step == 1)
                {
                    BigNumber c11 = GetC11(_c11.Level);
                    BigNumber c12 = GetC12(_c12.Level);
                    BigNumber c13 = GetC13(_c13.Level);

                    CurrencyList[0].Value += c11 * (dt * (BigNumber.Half * c12 + c13) + c12 * (oldQ.Cos() - newQ.Cos()));
                }
                else if (step == 2)
                {
                    BigNumber c21 = GetC21(_c21.Level);
                    BigNumber c22 = GetC22(_c22.Level);
                    BigNumber c23 = GetC23(_c23.Level);
                    BigNumber c24 = GetC24(_c24.Level);

                    // The exponent is read fresh each tick. Example: c1 to c4 at 10, 5, 3 and 2
                    // give 20 / 100 = 0.2, so the rate is divided by q^0.2.
                    _qDifferential = (c21 * c22 + c23 * c24) / newQ.Pow(GetQ2Exp());
                    CurrencyList[0].Value += dt * _qDifferential;
                }
                else if (step == 3)
                {
                    BigNumber c31 = GetC31(_c31.Level);
                    BigNumber c32 = GetC32(_c32.Level);
                    BigNumber c33 = GetC33(_c33.Level);

                    // Raising 2 to c1 and then negating for odd levels gives (-2)^c1. Example:
                    // level 3 gives 8, which becomes -8, so this term can drain currency.
                    BigNumber f = BigNumber.Two.Pow(c31);

                    if (_c31.Level % 2 == 1)
                        f.NegateInPlace();

                    // The c3 term uses the mean of the old and new q, which is the exact integral
                    // of c3 * q over a step in which q moves linearly.
                    CurrencyList[0].Value += dt * (f * c32 + c33 * (oldQ + newQ) / BigNumber.Two);
                }
                else if (step == 4)
                {
                    BigNumber c41 = GetC41(_c41.Level);
                    BigNumber c42 = GetC42(_c42.Level);
                    BigNumber c43 = GetC43(_c43.Level);

                    // The rate turns negative once q^2 / 5 passes c3 * q, that is once q exceeds 5
                    // * c3. Example: c3 at level 0 equals 1, and q = 10 gives 10 - 100 / 5 = -10
                    // before the c1 * c2 factor.
                    _qDifferential = c41 * c42 * (c43 * newQ - newQ.Square() / BigNumber.Five);
                    CurrencyList[0].Value += dt * _qDifferential;
                }
                else if (step == 5)
                {
                    // Each stage-5 term is level^4 * (2i^2 - level), with 2i^2 running 2, 8, 18
                    // and up to 128. A term is zero at level 0 and at level 2i^2, and negative
                    // above it. Example: c2 at level 4 gives 256 * 4 = 1024, while level 9 gives
                    // 6561 * -1 = -6561.
                    BigNumber c51 = BigNumber.From(_c51.Level).Pow(BigNumber.Four) * BigNumber.From(2 - _c51.Level);
                    BigNumber c52 = BigNumber.From(_c52.Level).Pow(BigNumber.Four) * BigNumber.From(8 - _c52.Level);
                    BigNumber c53 = BigNumber.From(_c53.Level).Pow(BigNumber.Four) * BigNumber.From(18 - _c53.Level);
                    BigNumber c54 = BigNumber.From(_c54.Level).Pow(BigNumber.Four) * BigNumber.From(32 - _c54.Level);
                    BigNumber c55 = BigNumber.From(_c55.Level).Pow(BigNumber.Four) * BigNumber.From(50 - _c55.Level);
                    BigNumber c56 = BigNumber.From(_c56.Level).Pow(BigNumber.Four) * BigNumber.From(72 - _c56.Level);
                    BigNumber c57 = BigNumber.From(_c57.Level).Pow(BigNumber.Four) * BigNumber.From(98 - _c57.Level);
                    BigNumber c58 = BigNumber.From(_c58.Level).Pow(BigNumber.Four) * BigNumber.From(128 - _c58.Level);

                    // Every term scales linearly with the new q, so the whole rate is q times the
                    // sum of the eight coefficients.
                    BigNumber x1 = c51 * newQ;
                    BigNumber x2 = c52 * newQ;
                    BigNumber x3 = c53 * newQ;
                    BigNumber x4 = c54 * newQ;
                    BigNumber x5 = c55 * newQ;
                    BigNumber x6 = c56 * newQ;
                    BigNumber x7 = c57 * newQ;
                    BigNumber x8 = c58 * newQ;

                    _qDifferential = x1 + x2 + x3 + x4 + x5 + x6 + x7 + x8;
                    CurrencyList[0].Value += dt * _qDifferential;
                }
                else if (step == 6)
                {
                    BigNumber c61 = GetC61(_c61.Level);
                    BigNumber c62 = GetC62(_c62.Level);
                    BigNumber c63 = GetC63(_c63.Level);
                    BigNumber c64 = GetC64(_c64.Level);
                    // The sign of f follows both differences. For equal levels above 1, c3 =
                    // L^(1/e) exceeds c4 = L^(1/pi), since 1/e is larger than 1/pi.
                    BigNumber f = (c61 - c62) / (c63 - c64);

                    // Multiplies by the step's mean q, which integrates f * q exactly while q
                    // grows linearly.
                    CurrencyList[0].Value += dt * f * (oldQ + newQ) / BigNumber.Two;
                }
                else if (step == 7)
                {
                    BigNumber c71 = GetC71(_c71.Level);
                    BigNumber c72 = GetC72(_c72.Level);
                    // The rate grows as c1 / c2 approaches e. Example: c1 at level 2 and c2 at
                    // level 0 give 3 / 1, so |2.718 - 3| = 0.282 and fInv is about 3.55. Levels 18
                    // and 6 give 19 / 7 = 2.7143, so fInv is about 250.
                    BigNumber fInv = BigNumber.One / (BigNumber.E - c71 / c72).Abs();

                    CurrencyList[0].Value += dt * fInv * (oldQ + newQ) / BigNumber.Two;
                }
            }

            // Runs on every tick, started or not, so the per-stage array always holds the live
            // balance that OnLemmaChanged will restore later.
            _currencyValues[_lemma.Level] = CurrencyList[0].Value;
            // q or the rate may have changed, so the live-values line is redrawn every tick.
            InvalidateTertiaryEquation();
        }
        
        /// <summary>
        /// Format: a leading 0 field, then the proved count, then q and currency for each of the
        /// seven stages, each followed by a space. SetInternalState skips the first field when
        /// reading this long form.
        /// </summary>
        public override string GetInternalState()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("0 ");
            sb.Append(_provedLemmas);
            sb.Append(" ");
            // Only the first seven slots are written. The eighth slot, used once every lemma is
            // proved, is not written.
            for (int i = 0; i < _lemmaCount; i++)
            {
                sb.Append(_q[i]);
                sb.Append(" ");
                sb.Append(_currencyValues[i]);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Two input shapes are accepted. Exactly two tokens are read as a currency value followed
        /// by a proved count, and that value is applied to the current stage only. Anything else is
        /// read positionally, with q[i] at token 2i + 2 and its currency at 2i + 3.
        /// </summary>
        public override void SetInternalState(string state)
        {
            // Split with no arguments splits on whitespace and keeps empty entries. The trailing
            // space from GetInternalState therefore adds one empty final token, so a full state
            // has 17 tokens.
            string[] split = state.Split();
            if (split.Length == 2)
            {
                if (BigNumber.TryParse(split[0], out BigNumber result))
                {
                    CurrencyList[0].Value = result;
                    _currencyValues[_lemma.Level] = result;
                }
                // int.TryParse stores 0 when parsing fails. The Max on the next line then keeps
                // the count no lower than the current lemma level.
                int.TryParse(split[1], out _provedLemmas);
                _provedLemmas = Math.Max(_provedLemmas, _lemma.Level);
                return;
            }
            // In the long form the count comes only from the second token and, unlike the
            // two-token form, is not raised to the lemma level.
            if (split.Length > 1)
                int.TryParse(split[1], out _provedLemmas);
            // When the input has too few tokens, the loop skips the missing entries and leaves
            // those stages' existing values in place.
            for (int i = 0; i < _lemmaCount; ++i)
            {
                if (split.Length > 2 * i + 2) BigNumber.TryParse(split[2 * i + 2], out _q[i]);
                if (split.Length > 2 * i + 3) BigNumber.TryParse(split[2 * i + 3], out _currencyValues[i]);
            }
        }

        /// <summary>
        /// A full reset also clears every stage's saved q and currency and restores c3 of stage 6
        /// to its starting level of 2. Other reset types rely only on the base reset.
        /// </summary>
        public override void Reset(ResetType resetType)
        {
            base.Reset(resetType);

            if (resetType == ResetType.FullReset)
            {
                _provedLemmas = 0;
                for (int i = 0; i < _lemmaCount; i++)
                {
                    _q[i] = _initialQ[i];
                    _currencyValues[i] = BigNumber.Zero;
                }
                _c63.BoughtLevel = 2;
            }
        }

        /// <summary>
        /// The currency is hidden once all lemmas are proved, because no stage is active then.
        /// </summary>
        public override bool IsCurrencyVisible(int index) => _lemma.Level < _lemmaCount;
        public override bool IsTauSupported() => false;
        public override bool IsCompletionSupported() => true;
        public override bool AlwaysShowRefundButtons() => true;

        /// <summary>
        /// Plots a signed logarithm, sign(v) * log10(1 + |v|), so negative balances, which stages 3
        /// to 6 can produce, still chart smoothly. Example: -99 plots as -2 and 0 plots as 0.
        /// </summary>
        public override float Get2DGraphValue()
        {
            BigNumber v = CurrencyList[0].Value;
            return v.Sign * (float)(BigNumber.One + v.Abs()).Log10().ToDouble();
        }

        protected override BigNumber GetTau() => CurrencyList[0].Value;

        /// <summary>
        /// A zero tau gives a bonus of 1. Otherwise the bonus is the sixth root divided by 9.
        /// Example: tau = 1e6 gives 10 / 9, about 1.11.
        /// </summary>
        public override BigNumber GetBonusImpl(BigNumber tau) => tau.IsZero ? BigNumber.One : (tau.Pow(BigNumber.From(1.0 / 6.0)) / BigNumber.From(9));

        /// <summary>
        /// Builds a two-row eqnarray. The first row holds the theorem text and the limit statement,
        /// and the second holds the current lemma's label and condition while a stage is active.
        /// </summary>
        protected override string GetPrimaryEquation()
        {
            PrimaryEquationHeight = 60;
            var sb = new System.Text.StringBuilder();
            sb.Append("\\begin{eqnarray}");
            // For right-to-left languages, the localized text goes after the formula instead of
            // before it. The lemma row below applies the same rule.
            if (_isRTL)
            {
                sb.Append($"&\\lim_{{t \\to \\infty}} f(t) = \\infty&");
                sb.Append($"\\text{{{LocalizationHelper.GetConvergenceTestTheorem()}}}");
            }
            else
            {
                sb.Append($"\\text{{{LocalizationHelper.GetConvergenceTestTheorem()}}}&\\lim_{{t \\to \\infty}} f(t) = \\infty&");
            }
            sb.Append("\\\\");
            // At lemma level 7 none of the conditions below match, so only the theorem row is
            // shown.
            if (_lemma.Level < _lemmaCount)
            {
                sb.Append("\\scriptstyle");
                if (!_isRTL)
                    sb.Append($"\\text{{{LocalizationHelper.GetConvergenceTestLemma(_lemma.Level + 1)}}}&");
                else
                    sb.Append("&");
                if (_lemma.Level == 0)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} b\: >\: 0");
                if (_lemma.Level == 1)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} dt\: >\: 0");
                if (_lemma.Level == 2)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} x\: >\: 0");
                if (_lemma.Level == 3)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} \varphi\: >\: 0");
                if (_lemma.Level == 4)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} \tau\: >\: 0");
                if (_lemma.Level == 5)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} e^{bx_i\varphi\tau dt}\: >\: 1");
                if (_lemma.Level == 6)
                    sb.Append(@"\scriptstyle{\lim\limits_{t \to \infty}} \frac{e^t f(e^t)}{f(t)}\: >\: 1");
                if (_isRTL)
                {
                    sb.Append("&");
                    sb.Append($"\\text{{{LocalizationHelper.GetConvergenceTestLemma(_lemma.Level + 1)}}}");
                }
            }
            sb.Append("\\end{eqnarray}");
            return sb.ToString();
        }

        /// <summary>
        /// Shows the active stage's rate of currency and rate of q. At lemma level 7 the step is 8,
        /// no branch matches, and only the closing text is appended.
        /// </summary>
        protected override string GetSecondaryEquation()
        {
            SecondaryEquationHeight = 55;
            var sb = new System.Text.StringBuilder();
            int step = _lemma.Level + 1;
            if (step == 1)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=c_1\left(c_2(\sin\left(q\right)+\frac{1}{2})+c_3\right)");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=1");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 2)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=(c_1c_2 + c_3c_4)/q^{");
                // This is the only stage formula that includes a live value. It is why the stage-2
                // upgrades invalidate this equation.
                GetQ2Exp().ToString(2, sb);
                sb.Append(@"}\\");
                sb.Append(@"\dot{q}=1");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 3)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=(-2)^{c_1}c_2 + c_3q");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=q_1q_2");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 4)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=c_1c_2(c_3q - q^2/5)");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=1");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 5)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=\sum_{i=1}^8 c_i^4(2i^2-c_i) q");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=q_1q_2");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 6)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=q(c_1 - c_2)/(c_3 - c_4)");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=q_1q_2");
                sb.Append(@"\end{matrix}");
            }
            else if (step == 7)
            {
                sb.Append(@"\begin{matrix}");
                sb.Append(@"\dot{\rho}=q/|e - c_1/c_2|");
                sb.Append(@"\\");
                sb.Append(@"\dot{q}=q_1q_2");
                sb.Append(@"\end{matrix}");
            }
            if (_lemma.Level == _lemmaCount)
            {
                sb.Append($"\\text{{{LocalizationHelper.GetConvergenceTestQED()}}}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows the active stage's q, plus per-stage extras: the q power and rate for stage 2, the
        /// stored rate for stages 4 and 5, and the c3 - c4 and c1 / c2 terms for stages 6 and 7.
        /// </summary>
        protected override string GetTertiaryEquation()
        {
            // The returned string is empty after completion, since no stage's q is in use.
            if (_lemma.Level == _lemmaCount)
                return "";
            var sb = new System.Text.StringBuilder();
            sb.Append("q=");
            sb.Append(_q[_lemma.Level]);
            int step = _lemma.Level + 1;
            if (step == 2)
            {
                // Recomputes q^exponent from the current q rather than from the last tick, so it
                // matches the q printed just before.
                sb.Append(",\\; q^{");
                BigNumber q2Exp = GetQ2Exp();
                q2Exp.ToString(2, sb);
                sb.Append("}=");
                _q[_lemma.Level].Pow(q2Exp).ToString(2, sb);
                sb.Append(",\\; \\dot{\\rho}=");
                _qDifferential.ToString(2, sb);
            }
            if (step == 4 || step == 5)
            {
                sb.Append(",\\; \\dot{\\rho}=");
                _qDifferential.ToString(2, sb);
            }
            if (step == 6)
            {
                BigNumber c63 = GetC63(_c63.Level);
                BigNumber c64 = GetC64(_c64.Level);
                BigNumber diff = c63 - c64;
                sb.Append(",\\; c_3-c_4=");
                // Prints the signed Exponent of the difference rather than the difference itself,
                // so a negative denominator shows with a minus sign.
                sb.Append((diff.Sign * diff.Exponent).ToString("0.########"));
            }
            else if (step == 7)
            {
                BigNumber c71 = GetC71(_c71.Level);
                BigNumber c72 = GetC72(_c72.Level);
                sb.Append(",\\; c_1/c_2=");
                // Prints only the Exponent of c1 / c2, trimmed to eight decimals.
                sb.Append((c71 / c72).Exponent.ToString("0.########"));
            }

            return sb.ToString();
        }

        public override string GetBonusFormulaImpl(string symbol) => "\\frac{{" + symbol + "}^{\\frac{1}{6}}}{9}";


        private BigNumber GetC11(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetC12(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Zero at level 0, so stage 1's c3 adds nothing until it is bought. Example: level 3 gives
        /// 8 - 1 = 7.
        /// </summary>
        private BigNumber GetC13(int level) => BigNumber.Two.Pow(BigNumber.From(level)) - BigNumber.One;

        private BigNumber GetC21(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetC22(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC23(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetC24(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// The exponent is the sum of the four stage-2 levels divided by 100.0, computed in
        /// floating point, so it grows by 0.01 for each purchase.
        /// </summary>
        private BigNumber GetQ2Exp() => BigNumber.From((_c21.Level + _c22.Level + _c23.Level + _c24.Level) / 100.0);

        private BigNumber GetQ31(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetQ32(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Returns the raw level. DoTickImpl uses it both as the power of 2 and, through the
        /// level's parity, to choose the sign.
        /// </summary>
        private BigNumber GetC31(int level) => BigNumber.From(level);
        private BigNumber GetC32(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC33(int level) => BigNumber.Two.Pow(BigNumber.From(level));

        private BigNumber GetC41(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetC42(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Level 0 gives 1 and level 2 gives 9, which moves stage 4's sign change to q greater than
        /// 5 * (level + 1)^2.
        /// </summary>
        private BigNumber GetC43(int level) => BigNumber.From(level + 1).Square();

        private BigNumber GetQ51(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 1);
        private BigNumber GetQ52(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Used only for display. The stage-5 tick builds its coefficients directly from the
        /// levels.
        /// </summary>
        private BigNumber GetC5i(int level) => BigNumber.From(level);

        private BigNumber GetQ61(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 1);
        private BigNumber GetQ62(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        private BigNumber GetC61(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetC62(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        /// <summary>
        /// The stage-6 denominator comes from these two roots. Example: level 2 gives 2^(1/e),
        /// about 1.290, while c4 at level 1 gives exactly 1.
        /// </summary>
        private BigNumber GetC63(int level) => BigNumber.From(level).Pow(BigNumber.One / BigNumber.E);
        private BigNumber GetC64(int level) => BigNumber.From(level).Pow(BigNumber.One / BigNumber.PI);

        private BigNumber GetQ71(int level) => TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, 0);
        private BigNumber GetQ72(int level) => BigNumber.Two.Pow(BigNumber.From(level));
        /// <summary>
        /// Both are offset by one so that level 0 gives a ratio of 1 rather than dividing by zero.
        /// </summary>
        private BigNumber GetC71(int level) => BigNumber.From(level + 1);
        private BigNumber GetC72(int level) => BigNumber.From(level + 1);

        /// <summary>
        /// Descriptions show the formula, and infos show the numeric value. Some descriptions are
        /// static because they print the level rather than the computed value.
        /// </summary>
        private string GetC11Description(int level) => $"c_1={GetC11(level).ToString(0)}";
        private string GetC11Info(int level) => $"c_1={GetC11(level).ToString(0)}";
        internal static string GetC12Description(int level) => $"c_2=2^{{{level}}}";
        private string GetC12Info(int level) => $"c_2={GetC12(level).ToString(0)}";
        internal static string GetC13Description(int level) => $"c_3=2^{{{level}}}-1";
        private string GetC13Info(int level) => $"c_3={GetC13(level).ToString(0)}";

        private string GetC21Description(int level) => $"c_1={GetC21(level).ToString(0)}";
        private string GetC21Info(int level) => $"c_1={GetC21(level).ToString(0)}";
        internal static string GetC22Description(int level) => $"c_2=2^{{{level}}}";
        private string GetC22Info(int level) => $"c_2={GetC22(level).ToString(0)}";
        private string GetC23Description(int level) => $"c_3={GetC23(level).ToString(0)}";
        private string GetC23Info(int level) => $"c_3={GetC23(level).ToString(0)}";
        internal static string GetC24Description(int level) => $"c_4=2^{{{level}}}";
        private string GetC24Info(int level) => $"c_4={GetC24(level).ToString(0)}";

        private string GetQ31Description(int level) => $"q_1={GetQ31(level).ToString(0)}";
        private string GetQ31Info(int level) => $"q_1={GetQ31(level).ToString(0)}";
        internal static string GetQ32Description(int level) => $"q_2=2^{{{level}}}";
        private string GetQ32Info(int level) => $"q_2={GetQ32(level).ToString(0)}";
        private string GetC31Description(int level) => $"c_1={GetC31(level).ToString(0)}";
        private string GetC31Info(int level) => $"c_1={GetC31(level).ToString(0)}";
        internal static string GetC32Description(int level) => $"c_2=2^{{{level}}}";
        private string GetC32Info(int level) => $"c_2={GetC32(level).ToString(0)}";
        internal static string GetC33Description(int level) => $"c_3=2^{{{level}}}";
        private string GetC33Info(int level) => $"c_3={GetC33(level).ToString(0)}";

        private string GetC41Description(int level) => $"c_1={GetC41(level).ToString(0)}";
        private string GetC41Info(int level) => $"c_1={GetC41(level).ToString(0)}";
        internal static string GetC42Description(int level) => $"c_2=2^{{{level}}}";
        private string GetC42Info(int level) => $"c_2={GetC42(level).ToString(0)}";
        internal static string GetC43Description(int level) => $"c_3={level + 1}^2";
        private string GetC43Info(int level) => $"c_3={GetC43(level).ToString(0)}";

        private string GetQ51Description(int level) => $"q_1={GetQ51(level).ToString(0)}";
        private string GetQ51Info(int level) => $"q_1={GetQ51(level).ToString(0)}";
        internal static string GetQ52Description(int level) => $"q_2=2^{{{level}}}";
        private string GetQ52Info(int level) => $"q_2={GetQ52(level).ToString(0)}";
        private string GetC51Description(int level) => $"c_1={GetC5i(level).ToString(0)}";
        private string GetC51Info(int level) => $"c_1={GetC5i(level).ToString(0)}";
        private string GetC52Description(int level) => $"c_2={GetC5i(level).ToString(0)}";
        private string GetC52Info(int level) => $"c_2={GetC5i(level).ToString(0)}";
        private string GetC53Description(int level) => $"c_3={GetC5i(level).ToString(0)}";
        private string GetC53Info(int level) => $"c_3={GetC5i(level).ToString(0)}";
        private string GetC54Description(int level) => $"c_4={GetC5i(level).ToString(0)}";
        private string GetC54Info(int level) => $"c_4={GetC5i(level).ToString(0)}";
        private string GetC55Description(int level) => $"c_5={GetC5i(level).ToString(0)}";
        private string GetC55Info(int level) => $"c_5={GetC5i(level).ToString(0)}";
        private string GetC56Description(int level) => $"c_6={GetC5i(level).ToString(0)}";
        private string GetC56Info(int level) => $"c_6={GetC5i(level).ToString(0)}";
        private string GetC57Description(int level) => $"c_7={GetC5i(level).ToString(0)}";
        private string GetC57Info(int level) => $"c_7={GetC5i(level).ToString(0)}";
        private string GetC58Description(int level) => $"c_8={GetC5i(level).ToString(0)}";
        private string GetC58Info(int level) => $"c_8={GetC5i(level).ToString(0)}";

        private string GetQ61Description(int level) => $"q_1={GetQ61(level).ToString(0)}";
        private string GetQ61Info(int level) => $"q_1={GetQ61(level).ToString(0)}";
        internal static string GetQ62Description(int level) => $"q_2=2^{{{level}}}";
        private string GetQ62Info(int level) => $"q_2={GetQ62(level).ToString(0)}";
        private string GetC61Description(int level) => $"c_1={GetC61(level).ToString(0)}";
        private string GetC61Info(int level) => $"c_1={GetC61(level).ToString(0)}";
        private string GetC62Description(int level) => $"c_2={GetC62(level).ToString(0)}";
        private string GetC62Info(int level) => $"c_2={GetC62(level).ToString(0)}";
        internal static string GetC63Description(int level) => $"c_3={level}^{{1/e}}";
        /// <summary>
        /// The c3 and c4 info values are printed with 4 decimals because these fractional roots
        /// change slowly between levels.
        /// </summary>
        private string GetC63Info(int level) => $"c_3={GetC63(level).ToString(4)}";
        internal static string GetC64Description(int level) => $"c_4={level}^{{1/\\pi}}";
        private string GetC64Info(int level) => $"c_4={GetC64(level).ToString(4)}";

        private string GetQ71Description(int level) => $"q_1={GetQ71(level).ToString(0)}";
        private string GetQ71Info(int level) => $"q_1={GetQ71(level).ToString(0)}";
        internal static string GetQ72Description(int level) => $"q_2=2^{{{level}}}";
        private string GetQ72Info(int level) => $"q_2={GetQ72(level).ToString(0)}";
        private string GetC71Description(int level) => $"c_1={GetC71(level).ToString(0)}";
        private string GetC71Info(int level) => $"c_1={GetC71(level).ToString(0)}";
        private string GetC72Description(int level) => $"c_2={GetC72(level).ToString(0)}";
        private string GetC72Info(int level) => $"c_2={GetC72(level).ToString(0)}";

        public override string GetResetStageMessage() => Localization.Get("TheoryResetConvergenceTest");
        /// <summary>
        /// Resetting needs an active stage, so it is refused once all lemmas are proved.
        /// </summary>
        public override bool CanResetStage() => _lemma.Level < _lemmaCount;

        /// <summary>
        /// Clears only the active stage: its upgrades return to their starting levels, c3 of stage
        /// 6 returning to 2, and its currency, q and stored rate are zeroed. The other stages'
        /// saved progress is untouched.
        /// </summary>
        public override void ResetStage()
        {
            switch (_lemma.Level + 1)
            {
                case 1:
                    _c11.BoughtLevel = 0;
                    _c12.BoughtLevel = 0;
                    _c13.BoughtLevel = 0;
                    break;
                case 2:
                    _c21.BoughtLevel = 0;
                    _c22.BoughtLevel = 0;
                    _c23.BoughtLevel = 0;
                    _c24.BoughtLevel = 0;
                    break;
                case 3:
                    _q31.BoughtLevel = 0;
                    _q32.BoughtLevel = 0;
                    _c31.BoughtLevel = 0;
                    _c32.BoughtLevel = 0;
                    _c33.BoughtLevel = 0;
                    break;
                case 4:
                    _c41.BoughtLevel = 0;
                    _c42.BoughtLevel = 0;
                    _c43.BoughtLevel = 0;
                    break;
                case 5:
                    _q51.BoughtLevel = 0;
                    _q52.BoughtLevel = 0;
                    _c51.BoughtLevel = 0;
                    _c52.BoughtLevel = 0;
                    _c53.BoughtLevel = 0;
                    _c54.BoughtLevel = 0;
                    _c55.BoughtLevel = 0;
                    _c56.BoughtLevel = 0;
                    _c57.BoughtLevel = 0;
                    _c58.BoughtLevel = 0;
                    break;
                case 6:
                    _q61.BoughtLevel = 0;
                    _q62.BoughtLevel = 0;
                    _c61.BoughtLevel = 0;
                    _c62.BoughtLevel = 0;
                    _c63.BoughtLevel = 2;
                    _c64.BoughtLevel = 0;
                    break;
                case 7:
                    _q71.BoughtLevel = 0;
                    _q72.BoughtLevel = 0;
                    _c71.BoughtLevel = 0;
                    _c72.BoughtLevel = 0;
                    break;
            }
            CurrencyList[0].Value = BigNumber.Zero;
            _currencyValues[_lemma.Level] = BigNumber.Zero;
            // Restoring the starting q makes the started check in DoTickImpl fail until a starting
            // upgrade is bought again.
            _q[_lemma.Level] = _initialQ[_lemma.Level];
            _qDifferential = BigNumber.Zero;
            ClearGraphRequested?.Invoke();
        }

        /// <summary>
        /// Moving back is allowed only after every lemma has been proved. Refunding one lemma level
        /// then fires the lemma callback, which swaps in the earlier stage's saved currency.
        /// </summary>
        public override bool CanGoToPreviousStage() => _lemma.Level > 0 && _provedLemmas == _lemmaCount;
        public override void GoToPreviousStage() => _lemma.Refund(1);

        /// <summary>
        /// Moving forward is limited to stages already proved, because _provedLemmas records the
        /// furthest level ever reached.
        /// </summary>
        public override bool CanGoToNextStage() => _lemma.Level < _provedLemmas;
        public override void GoToNextStage() => _lemma.Buy(1);

        /// <summary>
        /// Restores the stage-6 c3 to its minimum bought level of 2 if it is below it, matching the
        /// floor set in the constructor, ResetStage and Reset.
        /// </summary>
        public void FixC63()
        {
            if (_c63.BoughtLevel < 2) _c63.BoughtLevel = 2;
        }
    }
}
