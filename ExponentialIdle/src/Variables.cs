/*
 * Models a chain of upgradeable variables whose combined value is computed as one BigNumber.
 * Variables creates twenty Variable objects, links each one to the next and makes the first three
 * available. Compose recurses down the chain, so each variable contributes Factor × (next
 * variable's composed value)^Exponent plus its own term level × 2^k, and the recursion stops at
 * the first unavailable variable. GetPowerOf follows the same order, peeling off each variable's
 * own term and undoing Factor and Exponent to estimate the share one variable supplies. Each
 * Variable keeps a LaTeX Description that is rebuilt when its level, factor or exponent, or the
 * next variable's availability, changes.
 */
using System.Collections.Generic;

namespace ExponentialIdle
{
    public class Variable : Buyable
    {
        /// <summary>
        /// Cutoff for GetPowerOf: once the remaining total or the remaining power falls below 1e-5,
        /// the share is reported as 0 and the recursion stops.
        /// </summary>
        private static double _powerLimit = 1e-5;
        private static BigNumber _powerTotalLimit = BigNumber.From(_powerLimit);

        private Variable _nextVariable;

        private BigNumber _factor = BigNumber.One;
        public string Letter { get; private set; }
        public BigNumber Factor { get => _factor; set => SetField(ref _factor, value); }
        private BigNumber _exponent = BigNumber.One;

        public BigNumber Exponent { get => _exponent; set => SetField(ref _exponent, value); }

        public Variable NextVariable
        { 
            get => _nextVariable;
            // Only the first non-null assignment takes effect; later values and null are ignored,
            // so the link and its handler are set up once.
            set
            {
                if (value != null && _nextVariable == null)
                {
                    _nextVariable = value;
                    // The formula shows the next letter only while that variable is available, so
                    // a change in its availability rebuilds this description.
                    _nextVariable.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(IsAvailable))
                        {
                            UpdateDescription();
                        }
                    };
                    UpdateDescription();
                }
            }
        }

        public Variable(int id, ICurrencyModel currencyModel, ICostModel costModel, string letter)
            : base(id, currencyModel, costModel)
        {
            Letter = letter;
            PropertyChanged += OnSelfPropertyChanged;
            UpdateDescription();
        }
        
        /// <summary>
        /// With a variable argument, that variable's Level is replaced by level to preview a
        /// purchase; level is passed down unchanged, so whichever link matches uses it. Example
        /// with no available next variable, level 30, not free: k = 1 + 30/25 = 2, giving 30 × 2² =
        /// 120; with a free bought level the linear part is 3, giving 12.
        /// </summary>
        public BigNumber Compose(Variable variable = null, int level = default(int))
        {
            int l = (this == variable) ? level : Level;

            BigNumber result = BigNumber.Zero;

            if (NextVariable != null && NextVariable.IsAvailable)
            {
                result = NextVariable.Compose(variable, level: level);

                if (Exponent != BigNumber.One) result = result.Pow(Exponent);

                result = Factor * result; 
            }

            double l2 = l;
            if (CostModel.IsFree(BoughtLevel))
            {
                l2 /= 10;
            }

            BigNumber constantFactorExponent = BigNumber.From(GetConstantFactorExponent(l));

            return result + (BigNumber.From(l2) * (BigNumber.Two.Pow(constantFactorExponent)));
        }

        /// <summary>
        /// Returns the fraction of power attributed to variable. Each link computes its own term
        /// exactly as Compose does and takes fraction = term / total. It returns power × fraction
        /// if it is the target; otherwise it removes the term, divides by Factor and takes the
        /// Exponent-th root to recover the next variable's composed value, then recurses with power
        /// × (1 − fraction). Example: a total of 120 with an own term of 20 gives 1/6 here and
        /// passes 100 with power 5/6; a next variable whose whole value is its term of 100 returns
        /// 5/6.
        /// </summary>
        public double GetPowerOf(Variable variable, int level, BigNumber total, double power)
        {
            int l = (this == variable) ? level : Level;

            BigNumber constantFactor = BigNumber.From(l / (CostModel.IsFree(BoughtLevel) ? 10d : 1d)) * (BigNumber.Two.Pow(BigNumber.From(GetConstantFactorExponent(l))));
            if (total < _powerTotalLimit || power < _powerLimit) return 0;

            var fraction = (constantFactor / total).ToDouble();

            var thisPower = power * fraction;

            if (variable == this)
            {
                return thisPower;
            }
            else
            {
                total -= constantFactor;
            }

            if (total < _powerTotalLimit) return 0;

            total /= Factor;

            if (Exponent != BigNumber.One)
                total = total.Pow(BigNumber.One / Exponent);

            if (NextVariable != null && NextVariable.IsAvailable)
            {
                return NextVariable.GetPowerOf(variable, level, total, power * (1 - fraction));
            }

            // Reached when the target lies beyond the last available link, so the target gets no
            // share.
            return 0;
        }

        /// <summary>
        /// Every reset type clears Factor and BoughtLevel after the base reset; Graduation and
        /// FullReset also restore Exponent to one, and only FullReset hides the variable and clears
        /// FreeLevel.
        /// </summary>
        public override void Reset(ResetType resetType)
        {
            base.Reset(resetType);

            if (resetType == ResetType.Graduation)
            {
                Exponent = BigNumber.One;
            }
            
            if (resetType == ResetType.FullReset)
            {
                Exponent = BigNumber.One;
                IsAvailable = false;
                FreeLevel = default(int);
            }

            Factor = BigNumber.One;
            BoughtLevel = default(int);
        }

        private void OnSelfPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {           
            // Level, Factor and Exponent all appear in the description text, so a change to any of
            // them rebuilds it.
            if (e.PropertyName == nameof(Level)
             || e.PropertyName == nameof(Factor)
             || e.PropertyName == nameof(Exponent))
            {
                UpdateDescription();
            }
        }

        private void UpdateDescription()
        {
            Description = GetDescription(Factor, Exponent, Level);
        }

        /// <summary>
        /// Builds the inline formula from the given values rather than the current ones, so it can
        /// show values other than the current ones. Example with no available next variable, level
        /// 30, not free: \(x =2^{2} \times 30\); with a free bought level the level prints as 3.0.
        /// </summary>
        public string GetDescription(BigNumber factor, BigNumber exponent, int level)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(@"\(");

            sb.Append(Letter).Append(" =");

            if (NextVariable != null && NextVariable.IsAvailable)
            {
                if (factor != BigNumber.One)
                {
                    factor.ToString(0, sb);
                }

                 sb.Append(NextVariable.Letter);
                 

                if (exponent.Exponent != 1)
                {
                  
                    sb.Append("^{");
                    sb.Append(exponent.Exponent.ToString("0.##"));

                    sb.Append("}");
                }

                sb.Append(@"+");
            }

            var l = GetConstantFactorExponent(level);

            if (l > 0)
            {
                sb.Append(@"2");
                if (l > 1)
                {
                    sb.Append("^{");
                    sb.Append(l);
                    sb.Append('}');
                }
                sb.Append(@" \times ");
            }

            if (CostModel.IsFree(BoughtLevel))
            {
                sb.Append((level / 10d).ToString("0.0"));
            }
            else
            {
                sb.Append(level.ToString());
            }

            sb.Append(@"\)");

            return sb.ToString();
        }

        /// <summary>
        /// Step function for k in the level × 2^k term, rising by exactly one at each band
        /// boundary: 9→0, 10→1, 25→2, 1499→60, 1500→61, 5999→150, 6000→151, 9999→190, 10000→191,
        /// 23999→260, 24000→261. With a free bought level the level is capped at 50, so k never
        /// exceeds 3.
        /// </summary>
        public int GetConstantFactorExponent(int level)
        {
            int l = CostModel.IsFree(BoughtLevel) ? System.Math.Min(50, level) : level;

            if (l < 10) return 0;
            if (l < 25) return 1;
            if (l < 1500) return 1 + (l / 25);
            if (l < 6000) return 31 + (l / 50);
            if (l < 10000) return 91 + (l / 100);
            if (l < 24000) return 141 + (l / 200);
            return 201 + (l / 400);
        }

        /// <summary>
        /// Fractional counterpart of GetConstantFactorExponent that matches it at the start of each
        /// band from 10 upward; below 10 it rises from 0 by a tenth per level, and from 10 to 24 it
        /// climbs linearly from 1 toward 2, so 24 gives about 1.93.
        /// </summary>
        public double GetConstantFactorExponentContinuous(int level)
        {
            int l = CostModel.IsFree(BoughtLevel) ? System.Math.Min(50, level) : level;

            if (l < 10) return level / 10d;
            if (l < 25) return 1d + ((l - 10) / 15d);
            if (l < 1500) return 1d + (l / 25d);
            if (l < 6000) return 31d + (l / 50d);
            if (l < 10000) return 91d + (l / 100d);
            if (l < 24000) return 141d + (l / 200d);
            return 201d + (l / 400d);
        }

        /// <summary>
        /// Returns the divisor that sets the step width in the current band of
        /// GetConstantFactorExponent (25, 50, 100, 200 or 400), with 10 for the 10–24 band and 0
        /// below 10.
        /// </summary>
        public int GetConstantFactorStage(int level)
        {
            int l = CostModel.IsFree(BoughtLevel) ? System.Math.Min(50, level) : level;
             
            if (l < 10) return 0;
            if (l < 25) return 10;
            if (l < 1500) return 25;
            if (l < 6000) return 50;
            if (l < 10000) return 100;
            if (l < 24000) return 200;
            return 400;
        }
    }

    public class Variables
    {
        /// <summary>
        /// Build-time description of one variable; an InitialPrice of zero selects the free cost
        /// model.
        /// </summary>
        private struct VariableInfo
        { 
            public int Id { get; set; }
            public string Letter { get; set; }
            public BigNumber InitialPrice { get; set; }
            public double Progress { get; set; }
        }
        /// <summary>
        /// Ordered chain in which index i links to i + 1, and index 0 is the root where every
        /// Compose and GetPowerOf call made by this class starts.
        /// </summary>
        public List<Variable> VariableList { get; } = new List<Variable>();

        private string _stringVariablePower = Localization.Get("VariablePower");

        public Variables(Function function)
        {
            // Progress grows as 0.5 × 1.25^p with p rising down the table, so y gets 0.5 and z
            // gets 0.625; x has zero price and progress and so is free.
            double a = 1.25;
            double b = 0.5;

            var variableInfos = new List<VariableInfo>
            {
                
                new VariableInfo { Id = 0, Letter = "x", InitialPrice = BigNumber.Zero, Progress = 0},
                new VariableInfo { Id = 1, Letter = "y", InitialPrice = BigNumber.From(1.04), Progress = b * System.Math.Pow(a, 0) },
                new VariableInfo { Id = 2, Letter = "z", InitialPrice = BigNumber.From(1.08), Progress = b * System.Math.Pow(a, 1) },
                new VariableInfo { Id = 3, Letter = "s", InitialPrice = BigNumber.From(10), Progress = b * System.Math.Pow(a, 2) },
                new VariableInfo { Id = 4, Letter = "u", InitialPrice = BigNumber.From(System.Math.Pow(2, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 2.6) },
                new VariableInfo { Id = 5, Letter = "v", InitialPrice = BigNumber.From(System.Math.Pow(3, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 3.2) },
                new VariableInfo { Id = 6, Letter = "w", InitialPrice = BigNumber.From(System.Math.Pow(4, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 3.8) },
                new VariableInfo { Id = 7, Letter = @"\alpha", InitialPrice = BigNumber.From(System.Math.Pow(5, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 4.4) },
                new VariableInfo { Id = 8, Letter = @"\beta", InitialPrice = BigNumber.From(System.Math.Pow(6, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 4.8) },
                new VariableInfo { Id = 9, Letter = @"\gamma", InitialPrice = BigNumber.From(System.Math.Pow(7, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 5.3) },
                new VariableInfo { Id = 10, Letter = @"\delta", InitialPrice = BigNumber.From(System.Math.Pow(8, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 5.9) },
                new VariableInfo { Id = 11, Letter = @"\epsilon", InitialPrice = BigNumber.From(System.Math.Pow(9, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 6.4) },
                new VariableInfo { Id = 12, Letter = @"\zeta", InitialPrice = BigNumber.From(System.Math.Pow(11, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 7.0) },
                new VariableInfo { Id = 13, Letter = @"\eta", InitialPrice = BigNumber.From(System.Math.Pow(13, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 7.6) },
                new VariableInfo { Id = 14, Letter = @"\theta", InitialPrice = BigNumber.From(System.Math.Pow(14, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 8.2) },
                new VariableInfo { Id = 15, Letter = @"\iota",  InitialPrice = BigNumber.From(System.Math.Pow(16, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 8.6) },
                new VariableInfo { Id = 16, Letter = @"\kappa", InitialPrice = BigNumber.From(System.Math.Pow(18, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 9.3) },
                new VariableInfo { Id = 17, Letter = @"\lambda", InitialPrice = BigNumber.From(System.Math.Pow(20, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 9.8) },
                new VariableInfo { Id = 18, Letter = @"\nu", InitialPrice = BigNumber.From(System.Math.Pow(22, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 10.5) },
                new VariableInfo { Id = 19, Letter = @"\xi", InitialPrice = BigNumber.From(System.Math.Pow(24, 2.1)).Exp10().Exp10(), Progress = b * System.Math.Pow(a, 11) }
            };

            for (int i = 0; i < variableInfos.Count; i++)
            {
                var info = variableInfos[i];

                var currencyModel = new FunctionCurrencyModel(function);

                ICostModel costModel = info.InitialPrice.IsZero
                    ? (ICostModel)new FreeCostModel()
                    : new DoubleExponentialCostModel(info.InitialPrice, info.Progress);

                var v = new Variable(info.Id, currencyModel, costModel, info.Letter);
                // v is declared inside the loop, so each closure captures its own variable.
                v.GetInfo = (int buyAmount) => GetVariableInfo(v, buyAmount);
                // Hidden before linking, so the previous variable's description leaves it out;
                // SetDefaultVariableAvailability then shows x, y and z.
                v.IsAvailable = false;

                if (i > 0) VariableList[i - 1].NextVariable = v;
                VariableList.Add(v);
            }

            SetDefaultVariableAvailability();
        }

        /// <summary>
        /// Value of the whole chain from x; it includes only the unbroken run of available
        /// variables starting at x.
        /// </summary>
        public BigNumber ComposeAll()
        {
            return VariableList[0].Compose();
        }

        /// <summary>
        /// Share of the current total attributed to variable at its present level, starting from
        /// full power 1.
        /// </summary>
        public double GetPowerOf(Variable variable)
        {
            var total = VariableList[0].Compose();

            return VariableList[0].GetPowerOf(variable, variable.Level, total, 1);
        } 

        /// <summary>
        /// Compares the share at the current level with the share after buying buyAmount more
        /// levels, each measured against the total composed with that level, and formats both as
        /// percentages. Example: shares of 0.25 and 0.30 give 25.00 with a (+5.00) note.
        /// </summary>
        public string GetVariableInfo(Variable variable, int buyAmount)
        {
            int level = variable.Level;
            BigNumber total = VariableList[0].Compose();
            BigNumber newTotal = VariableList[0].Compose(variable, level + buyAmount);

            double currentPercent = VariableList[0].GetPowerOf(variable, variable.Level, total, 1.0);
            double newPercent = VariableList[0].GetPowerOf(variable, variable.Level + buyAmount, newTotal, 1.0);

            double currentPercent100 = currentPercent * 100;
            double newPercent100 = newPercent * 100;

            return Localization.Format(_stringVariablePower, @"\(" + currentPercent100.ToString("0.00") + @"\%\ \scriptstyle(+" + (newPercent100 - currentPercent100).ToString("0.00") + @"\%)" + @"\)");
        }
        
        public void Reset(ResetType resetType)
        {
            foreach (var v in VariableList)
            {
                v.Reset(resetType);
            }

            // Variable.Reset hides every variable on a full reset, so the first three are made
            // available again afterwards.
            if (resetType == ResetType.FullReset)
            {
                SetDefaultVariableAvailability();
            }
        }

        /// <summary>
        /// Needs at least three variables in the list; it only makes x, y and z available and never
        /// hides the others.
        /// </summary>
        public void SetDefaultVariableAvailability()
        {
            for (int i = 0; i < 3; i++)
            {
                VariableList[i].IsAvailable = true;
            }
        }
    }
}
