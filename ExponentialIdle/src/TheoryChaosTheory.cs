/*
 * Grows the currency rho from the speed of a point moving through a chaotic three-dimensional
 * system. Each tick the point is advanced by a midpoint integrator and its derivatives are
 * squared, weighted by c3, c4 and c5 and summed under a square root. That root, times c1, c2, the
 * publication bonus and elapsed time, is added to rho. A milestone of up to two levels picks the
 * Lorenz, Chen or Rossler system, and choosing one rebuilds the system and resets the point. The
 * point's coordinates are saved through Get/SetInternalState and shown as the tertiary equation
 * and as the 3D graph point.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ExponentialIdle
{
    public class TheoryChaosTheory : Theory
    {
        private IDynamicSystem _dynamicSystem;
        /// <summary>
        /// Current point of the system; every mutation path either integrates it, restores it or
        /// resets it to the active system's default state.
        /// </summary>
        private Vector3 _dynamicSystemState;
        private IDynamicSystemIntegrator _dynamicSystemIntegrator;
        /// <summary>
        /// Set together in RecreateDynamicSystem from the system's statistics and read only by
        /// Get3DGraphPoint to fit the point into the graph.
        /// </summary>
        private Vector3 _dynamicSystemCenter;
        private double _dynamicSystemScale;

        private Buyable _c1;
        private Buyable _c2;
        private Buyable _c3;
        private Buyable _c4;
        private Buyable _c5;
        private Buyable _equation;
        private Buyable _c3Exp;
        private Buyable _c4Exp;
        private Buyable _c5Exp;

        public TheoryChaosTheory(int id) : base(id, Localization.Get("TheoryChaosTheoryName"))
        {
            // At level 0 the text names the Chen attractor, which level 1 selects; at any other
            // level it names the Rossler attractor, which level 2 selects.
            string getEquationDescription(int amount)
            {
                if (_equation.Level != 0)
                {
                    return LocalizationHelper.GetUpgradeRosslerAttractor();
                }
                else
                {
                    return LocalizationHelper.GetUpgradeChenAttractor();
                }
            }

            var currency = AddCurrency();

            // The first level is free. GetInfo shows the value at the current level and at the
            // level after buying amount more.
            _c1 = AddUpgrade(new TheoryUpgrade(0, currency, new FirstFreeCostModel(new ExponentialCostModel(10, (1.5172).Log2()))) 
                { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC1Formula(_c1.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC1InfoFormula(_c1.Level), GetC1InfoFormula(_c1.Level + amount)) });
            _c2 = AddUpgrade(new TheoryUpgrade(1, currency, new ExponentialCostModel(20, (64).Log2())) 
                { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC2Formula(_c2.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC2InfoFormula(_c2.Level), GetC2InfoFormula(_c2.Level + amount)) });
            // Multiplies the growth term of the c3, c4 and c5 costs. Those terms use log2 of 3, 5
            // and 7, the same bases their values are raised by.
            var l = 1.15;
            _c3 = AddUpgrade(new TheoryUpgrade(2, currency, new ExponentialCostModel(100, l * (3).Log2())) 
                { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC3Formula(_c3.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC3InfoFormula(_c3.Level), GetC3InfoFormula(_c3.Level + amount)) });
            _c4 = AddUpgrade(new TheoryUpgrade(3, currency, new ExponentialCostModel(100, l * (5).Log2())) 
                { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC4Formula(_c4.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC4InfoFormula(_c4.Level), GetC4InfoFormula(_c4.Level + amount)) });
            _c5 = AddUpgrade(new TheoryUpgrade(4, currency, new ExponentialCostModel(100, l * (7).Log2())) 
                { GetDynamicDescription = (amount) => TheoryUtils.GetMath(GetC5Formula(_c5.Level)), GetInfo = (amount) => TheoryUtils.GetMathTo(GetC5InfoFormula(_c5.Level), GetC5InfoFormula(_c5.Level + amount)) });

            AddPublicationUpgrade(0, currency, BigNumber.From(1e+08));
            AddBuyAllUpgrade(1, currency, BigNumber.From(1e+10));
            AddAutoBuyerUpgrade(2, currency, BigNumber.From(1e+25));

            SetMilestoneCostModel(new LinearCostModel(20, 20));
            // Buying or refunding swaps the system and resets the point to that system's default
            // state, so the secondary equation must be redrawn.
            _equation = AddMilestoneUpgrade(new TheoryUpgrade(0, null, null) { MaxLevel = 2, GetDynamicDescription = getEquationDescription, GetInfo = getEquationDescription, 
                BoughtOrRefunded = (_) => { InvalidateSecondaryEquation(); RecreateDynamicSystem(); } });
            // Each level adds 0.05 to c3's exponent, up to 1.15 at MaxLevel 3. The primary
            // equation prints that exponent, so it is invalidated.
            _c3Exp = AddMilestoneUpgrade(new TheoryUpgrade(1, null, null) { MaxLevel = 3, GetDynamicDescription = (amount) => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_3", "0.05"),
                GetInfo = (amount) => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_3", "0.05"),
                BoughtOrRefunded = (_) => InvalidatePrimaryEquation() });
            _c4Exp = AddMilestoneUpgrade(new TheoryUpgrade(2, null, null) { MaxLevel = 3, GetDynamicDescription = (amount) => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_4", "0.05"),
                GetInfo = (amount) => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_4", "0.05"),
                BoughtOrRefunded = (_) => InvalidatePrimaryEquation() });
            _c5Exp = AddMilestoneUpgrade(new TheoryUpgrade(3, null, null) { MaxLevel = 3, GetDynamicDescription = (amount) => LocalizationHelper.GetUpgradeIncCustomExpDesc("c_5", "0.05"),
                GetInfo = (amount) => LocalizationHelper.GetUpgradeIncCustomExpInfo("c_5", "0.05"),
                BoughtOrRefunded = (_) => InvalidatePrimaryEquation() });

            // RecreateDynamicSystem reads _equation.Level, so it has to run after the milestones
            // are added.
            UpdateAvailability();
            RecreateDynamicSystem();
        }

        protected override void UpdateAvailability()
        {

        }

        public override void Resume()
        {
            base.Resume();
            // RecreateDynamicSystem overwrites the state with the default, so the loaded point is
            // saved first and put back after the rebuild.
            var state = _dynamicSystemState;
            RecreateDynamicSystem();
            _dynamicSystemState = state;
        }

        public override void DoTickImpl(double elapsedTime, double multiplier)
        {
            // Nothing grows and the point does not move until one of c1 to c5 has at least one
            // level.
            if (_c1.Level == 0 && _c2.Level == 0 && _c3.Level == 0 && _c4.Level == 0 && _c5.Level == 0)
            {
                return;
            }

            var time = BigNumber.From(elapsedTime * multiplier);
            var bonus = GetBonus(LastPublication);
            var c1 = GetC1(_c1.Level);
            var c2 = GetC2(_c2.Level);
            var c3 = GetC3(_c3.Level).Pow(GetC3Exp(_c3Exp.Level));
            var c4 = GetC4(_c4.Level).Pow(GetC4Exp(_c4Exp.Level));
            var c5 = GetC5(_c5.Level).Pow(GetC5Exp(_c5Exp.Level));

            // The box is the system's min/max stretched five times around its center. For example,
            // center x 0 and max x 20 give safetyMax.x 100; any coordinate outside the box
            // restarts from the default state.
            _dynamicSystem.GetStatistics(out var sysCenter, out var sysMin, out var sysMax);
            var safetyMin = (sysMin - sysCenter) * 5 + sysCenter;
            var safetyMax = (sysMax - sysCenter) * 5 + sysCenter;

            if (_dynamicSystemState.x < safetyMin.x || _dynamicSystemState.x > safetyMax.x ||
                _dynamicSystemState.y < safetyMin.y || _dynamicSystemState.y > safetyMax.y ||
                _dynamicSystemState.z < safetyMin.z || _dynamicSystemState.z > safetyMax.z)
            {
                _dynamicSystemState = _dynamicSystem.GetDefaultState();
            }

            // Integrate gets no elapsed time, so the step taken does not depend on tick length;
            // only the rho gain scales with time.
            _dynamicSystemIntegrator.Integrate(ref _dynamicSystemState, _dynamicSystem);
            _dynamicSystem.ComputeDerivatives(_dynamicSystemState.x, _dynamicSystemState.y, _dynamicSystemState.z, out var xDer, out var yDer, out var zDer);

            // For example, derivatives (3, 4, 0) with c3 to c5 all 1 give a root of 5. With time,
            // bonus, c1 and c2 all 1, rho grows by 5/100 = 0.05.
            var xDerTerm = c3 * BigNumber.From(xDer * xDer);
            var yDerTerm = c4 * BigNumber.From(yDer * yDer);
            var zDerTerm = c5 * BigNumber.From(zDer * zDer);
            var sqrtTerm = (xDerTerm + yDerTerm + zDerTerm).Sqrt();
            CurrencyList[0].Value += time * bonus * c1 * c2 * sqrtTerm / BigNumber.From(100);

            // The tertiary equation prints the coordinates, which change every tick.
            InvalidateTertiaryEquation();
        }

        public override List<BigNumber> GetTermsDebug()
        {
            // Returns the three weighted coefficients and the current speed, the length of the
            // derivative vector.
            _dynamicSystem.ComputeDerivatives(_dynamicSystemState.x, _dynamicSystemState.y, _dynamicSystemState.z, out var xDer, out var yDer, out var zDer);
            return new List<BigNumber>()
            {
                GetC3(_c3.Level).Pow(GetC3Exp(_c3Exp.Level)),
                GetC4(_c4.Level).Pow(GetC4Exp(_c4Exp.Level)),
                GetC5(_c5.Level).Pow(GetC5Exp(_c5Exp.Level)),
                BigNumber.From(new Vector3(xDer, yDer, zDer).Length)
            };
        }

        public override string GetInternalState()
        {
            // Space-separated so SetInternalState can split it back into x, y and z.
            return $"{_dynamicSystemState.x} {_dynamicSystemState.y} {_dynamicSystemState.z}";
        }

        public override void SetInternalState(string state)
        {
            // Split() with no arguments splits on whitespace. A part that fails to parse sets its
            // component to 0, and missing parts leave the earlier values untouched.
            var split = state.Split();
            if (split.Length >= 1) { double.TryParse(split[0], out _dynamicSystemState.x); }
            if (split.Length >= 2) { double.TryParse(split[1], out _dynamicSystemState.y); }
            if (split.Length >= 3) { double.TryParse(split[2], out _dynamicSystemState.z); }
        }

        protected override void ResetInternalState()
        {
            _dynamicSystemState = _dynamicSystem.GetDefaultState();
        }

        public override void Reset(ResetType resetType)
        {
            base.Reset(resetType);
            // Only a full reset rebuilds the system. Other resets keep the current system and only
            // go through the base reset.
            if (resetType == ResetType.FullReset)
            {
                RecreateDynamicSystem();
            }
        }

        private void RecreateDynamicSystem()
        {
            // Level 2 gives Rossler, level 1 Chen, and 0 the Lorenz system.
            if (_equation.Level == 2)
            {
                _dynamicSystem = new RosslerAttractor();
            }
            else if (_equation.Level == 1)
            {
                _dynamicSystem = new ChenAttractor();
            }
            else
            {
                _dynamicSystem = new LorenzSystem();
            }

            _dynamicSystemState = _dynamicSystem.GetDefaultState();
            _dynamicSystemIntegrator = new ExplicitMidpointIntegrator();

            _dynamicSystem.GetStatistics(out _dynamicSystemCenter, out var min, out var max);
            // Two divided by the largest extent. For example, an extent of 40 gives 0.05, so the
            // widest axis spans 2 graph units.
            _dynamicSystemScale = 2.0 / (max - min).MaxComponent;

            // The old trajectory belongs to the previous system, so listeners are asked to clear
            // it.
            ClearGraphRequested?.Invoke();
        }

        public override float Get2DGraphValue()
        {
            var value = CurrencyList[0].Value;
            // Signed log scale: sign times log10(1 + |value|). For example, 99 maps to 2 and -99
            // to -2; adding 1 keeps 0 at 0.
            return (float)value.Sign * (float)(BigNumber.One + value.Abs()).Log10().ToDouble();
        }

        protected override BigNumber GetTau()
        {
            return CurrencyList[0].Value;
        }

        public override BigNumber GetBonusImpl(BigNumber tau)
        {
            // The bonus is tau to the 0.15, with 1 used when tau is zero.
            return tau.IsZero ? BigNumber.One : tau.Pow(BigNumber.From(0.15));
        }

        protected override string GetPrimaryEquation()
        {
            PrimaryEquationHeight = 33;
            PrimaryEquationScale = 0.8;

            var builder = new StringBuilder();

            builder.Append("\\dot{\\rho}=\\frac{c_1c_2}{100}\\sqrt{c_3");
            // The printed exponent follows GetC3Exp, 1 + 0.05 × level; level 0 prints none.
            if (_c3Exp.Level == 1) builder.Append("^{1.05}");
            if (_c3Exp.Level == 2) builder.Append("^{1.1}");
            if (_c3Exp.Level == 3) builder.Append("^{1.15}");
            builder.Append("\\dot{x_{\\,}}^2+c_4");
            if (_c4Exp.Level == 1) builder.Append("^{1.05}");
            if (_c4Exp.Level == 2) builder.Append("^{1.1}");
            if (_c4Exp.Level == 3) builder.Append("^{1.15}");
            builder.Append("\\dot{y_{\\,}}^2+c_5");
            if (_c5Exp.Level == 1) builder.Append("^{1.05}");
            if (_c5Exp.Level == 2) builder.Append("^{1.1}");
            if (_c5Exp.Level == 3) builder.Append("^{1.15}");
            builder.Append("\\dot{z_{\\,}}^2}");

            return builder.ToString();
        }

        protected override string GetSecondaryEquation()
        {
            SecondaryEquationHeight = 75;

            // The shown coefficients are display text and are chosen by the same milestone level
            // as RecreateDynamicSystem.
            if (_equation.Level == 0)
            {
                return @"\dot{x}=10(y-x)\\\dot{y}=x(28-z)-y\\\dot{z}=xy-8z/3\\" + LatexSymbol + @"=\max\rho";
            }
            else if (_equation.Level == 1)
            {
                return @"\dot{x}=400(y-x)\\\dot{y}=-120x-10xz+280y\\\dot{z}=10xy-30z\\" + LatexSymbol + @"=\max\rho";
            }
            else
            {
                return @"\dot{x}=-500(y+z)\\\dot{y}=500x+50y\\\dot{z}=50+500z(x-14)\\" + LatexSymbol + @"=\max\rho";
            }
        }

        protected override string GetTertiaryEquation()
        {
            var formatX = GetCoordString(_dynamicSystemState.x);
            var formatY = GetCoordString(_dynamicSystemState.y);
            var formatZ = GetCoordString(_dynamicSystemState.z);
            return $@"\begin{{matrix}}x={formatX},&y={formatY},&z={formatZ}\end{{matrix}}";
        }

        /// <summary>
        /// Keeps coordinates at a roughly fixed width. For example, 3.14159 gives "3.142", 12.345
        /// gives "12.35", -3.14159 gives "-3.14" and -12.345 gives "-12.3".
        /// </summary>
        public string GetCoordString(double x)
        {
            if (x >= 0.0)
            {
                return x < 10.0 ? x.ToString("0.000") : x.ToString("00.00");
            }
            else
            {
                return x <= -10.0 ? x.ToString("00.0") : x.ToString("0.00");
            }
        }

        public override string GetBonusFormulaImpl(string symbol)
        {
            return $@"{{{symbol}}}^{{0.15}}";
        }

        public override bool Use2DGraph()
        {
            return false;
        }

        public override bool Use3DGraph()
        {
            return true;
        }

        public override Vector3 Get3DGraphPoint()
        {
            // Shifts the point by the stored center and scales it, then passes it through the
            // system's Swizzle before it is plotted.
            return _dynamicSystem.Swizzle((_dynamicSystemState - _dynamicSystemCenter) * _dynamicSystemScale);
        }

        public override void Publish()
        {
            base.Publish();
            // After publishing, the point restarts from the current system's default state.
            ResetInternalState();
        }

        #region Upgrades

        private BigNumber GetC1(int level)
        {
            return TheoryUtils.GetStepwisePowerSum(level, 2.0, 10, offset: 0);
        }

        private BigNumber GetC2(int level)
        {
            // c2 is 2 to the level; for example, level 3 gives 8.
            return BigNumber.Two.Pow(BigNumber.From(level));
        }

        private BigNumber GetC3(int level)
        {
            return BigNumber.Three.Pow(BigNumber.From(level));
        }

        private BigNumber GetC4(int level)
        {
            return BigNumber.Five.Pow(BigNumber.From(level));
        }

        private BigNumber GetC5(int level)
        {
            return BigNumber.Seven.Pow(BigNumber.From(level));
        }

        private BigNumber GetC3Exp(int level)
        {
            // Level 0 gives 1.0 and level 3 gives 1.15, matching the milestone's MaxLevel.
            return BigNumber.From(1.0 + level * 0.05);
        }

        private BigNumber GetC4Exp(int level)
        {
            return BigNumber.From(1.0 + level * 0.05);
        }

        private BigNumber GetC5Exp(int level)
        {
            return BigNumber.From(1.0 + level * 0.05);
        }

        private string GetC1Formula(int level)
        {
            // ToString(0) prints the value with no decimal places.
            return $@"c_1={GetC1(level).ToString(0)}";
        }

        private string GetC1InfoFormula(int level)
        {
            return $@"c_1={GetC1(level).ToString(0)}";
        }

        /// <summary>
        /// The static formulas show the symbolic power. The Info variants print the evaluated
        /// value, for example "c_2=8" at level 3.
        /// </summary>
        internal static string GetC2Formula(int level)
        {
            return $@"c_2=2^{{{level}}}";
        }

        private string GetC2InfoFormula(int level)
        {
            return $@"c_2={GetC2(level).ToString(0)}";
        }

        internal static string GetC3Formula(int level)
        {
            return $@"c_3=3^{{{level}}}";
        }

        private string GetC3InfoFormula(int level)
        {
            return $@"c_3={GetC3(level).ToString(0)}";
        }

        internal static string GetC4Formula(int level)
        {
            return $@"c_4=5^{{{level}}}";
        }

        private string GetC4InfoFormula(int level)
        {
            return $@"c_4={GetC4(level).ToString(0)}";
        }

        internal static string GetC5Formula(int level)
        {
            return $@"c_5=7^{{{level}}}";
        }

        private string GetC5InfoFormula(int level)
        {
            return $@"c_5={GetC5(level).ToString(0)}";
        }

        #endregion

    }
}
