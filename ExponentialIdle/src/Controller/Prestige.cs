/*
 * Computes and performs the game's resets: it predicts the B, μ and ψ a reset would give, resets
 * every subsystem held here, then writes the predicted values back and refreshes rewards and star
 * bonuses. Availability and progress compare the projected deltaB against the current B. The
 * Infinity threshold is a ladder of three values that starts at the first on a full reset and
 * moves up one step after each supremacy reached at infinity. PrePerform and PostPerform hooks run
 * around each reset.
 */
using System;
using System.Linq;

namespace ExponentialIdle.Controller
{
	public class Prestige
	{
		private Achievements _achievements;
		private Automation _automation;
		private ExpressionContext _expressionContext;
		private Function _function;
		private Minigames _minigames;
		private Options _options;
		private PrestigeCurrency _prestigeCurrency;
		private Rewards _rewards;
		private Session _session;
		private Stars _stars;
		private StarBonuses _starBonuses;
		private Statistics _statistics;
		private Story _story;
		private Time _time;
		private Upgrades _upgrades;
		private Variables _variables;

        public BigNumber Infinity { get; set; }
        public BigNumber FirstInfinity { get; } = BigNumber.From(200).Exp10(1).Exp10(1);
        public BigNumber SecondInfinity { get; } = BigNumber.From(2000).Exp10(1).Exp10(1);
        public BigNumber ThirdInfinity { get; } = BigNumber.From(20000).Exp10(1).Exp10(1);

        public Action<ResetType> PrePerform { get; set; }
        public Action<ResetType> PostPerform { get; set; }

		public Prestige(Achievements achievements, Automation automation, ExpressionContext expressionContext, Function function, Minigames minigames, Options options, PrestigeCurrency prestigeCurrency, Rewards rewards, Session session, Stars stars, StarBonuses starBonuses, Statistics statistics, Story story, Time time, Upgrades upgrades, Variables variables)
		{
			_achievements = achievements;
			_automation = automation;
			_expressionContext = expressionContext;
			_function = function;
			_minigames = minigames;
			_options = options;
			_prestigeCurrency = prestigeCurrency;
			_rewards = rewards;
			_session = session;
            _stars = stars;
			_starBonuses = starBonuses;
			_statistics = statistics;
            _story = story;
            _time = time;
			_upgrades = upgrades;
			_variables = variables;

			// Sets Infinity to FirstInfinity, since only a full reset initialises it.
			Reset(ResetType.FullReset);
		}

		public void Perform(ResetType resetType)
		{
            if (PrePerform != null)
			{
				PrePerform(resetType);
			}

			// Taken before the resets run, because statistics are reset below and the check needs
			// the value from before them.
			bool isInfinite = IsInfinite(_statistics.SupremacyCumulativeFunctionValue);

			// The next values are computed from the current state, so they must be captured before
			// any Reset call clears B, the cumulative value or the currencies.
			var nextB = GetNextB();
			var nextMu = GetNextMu();
			var nextPsi = GetNextPsi();

			_statistics.PrePrestige(resetType);
			_achievements.Reset(resetType);
			_automation.Reset(resetType);
			_expressionContext.Reset(resetType);
			_function.Reset(resetType);
			_minigames.Reset(resetType);
			_options.Reset(resetType);
			_prestigeCurrency.Reset(resetType);
			_session.Reset(resetType);
			_starBonuses.Reset(resetType);
            _stars.Reset(resetType);
			_statistics.Reset(resetType);
            _story.Reset(resetType);
            _time.Reset(resetType);
			_upgrades.Reset(resetType);
			_variables.Reset(resetType);
			Reset(resetType);

			// Only the currency matching the reset type is restored; any other value stays as its
			// Reset left it.
			if (resetType == ResetType.Prestige)
			{
				_function.B = nextB;
				_prestigeCurrency.Prestige = nextMu;
			}
			else if (resetType == ResetType.Supremacy)
			{
				_prestigeCurrency.Supremacy = nextPsi;
			}

			// Rewards are not reset above; they and star bonuses are recomputed from the restored
			// currencies.
			_rewards.Update();
            _starBonuses.Update();
            _statistics.PostPrestige(resetType);

            // The Infinity threshold rises only on a supremacy whose cumulative value had reached
            // the old threshold.
            if (isInfinite && resetType == ResetType.Supremacy)
            {
                IncreaseInfinity();
            }

			if (PostPerform != null)
			{
				PostPerform(resetType);
			}
		}

        /// <summary>
        /// Moves one rung from first to second to third; at ThirdInfinity, or any other value, it
        /// stays unchanged.
        /// </summary>
        private void IncreaseInfinity()
        {
			if (Infinity == FirstInfinity)
			{
                Infinity = SecondInfinity;
			}
            else if (Infinity == SecondInfinity)
			{
                Infinity = ThirdInfinity;
            }
        }

		public bool IsAvailable()
		{
			// Available once deltaB reaches the current B, or regardless of deltaB when the
			// cumulative function value has reached Infinity.
			return (GetDeltaB() >= GetTargetDeltaB()) || IsInfinite(_function.CumulativeValue);
		}

		public BigNumber GetTargetDeltaB()
		{
			return _function.B;
		}

		public bool IsInfinite(BigNumber value)
		{
			return value >= Infinity;
		}

		public BigNumber GetNextB()
		{
			return _function.B + GetDeltaB();
		}

		public BigNumber GetNextMu()
		{
			return GetNextMu(_function.CumulativeValue);
		}

		public BigNumber GetNextMu(BigNumber functionValue)
		{
			return _prestigeCurrency.Prestige + GetDeltaMu(functionValue);
		}

		public BigNumber GetDeltaMu()
		{
            return GetDeltaMu(_function.CumulativeValue);
		}

        public BigNumber GetDeltaMu(BigNumber functionValue)
		{
            // log10 of the value, floored at zero, so values below 1 give no μ.
            return functionValue.Log10().Max(BigNumber.Zero);
		}

		public BigNumber GetNextPsi()
		{
			return GetNextPsi(_statistics.SupremacyCumulativeFunctionValue);
		}

		public BigNumber GetNextPsi(BigNumber functionValue)
		{
			return _prestigeCurrency.Supremacy + GetDeltaPsi(functionValue);
		}

		public BigNumber GetDeltaPsi()
		{
			return GetDeltaPsi(_statistics.SupremacyCumulativeFunctionValue);
		}

        /// <summary>
        /// Worked example: λ = 10^(10^25) gives log10 log10 λ = 25 and temp = 1, so 2^0 − 0.5 =
        /// 0.5. Just above λ = 10 the result is about 2^−1 − 0.5 = 0, which matches the cut-off.
        /// </summary>
        public BigNumber GetDeltaPsi(BigNumber functionValue)
        {
            // Do not give rewards until λ > 10
            if (functionValue <= BigNumber.Ten)
            {
                return BigNumber.Zero;
            }

            // Psi = 2^(log_10 log_10 λ / 25 - 1) - 0.5
            BigNumber temp = functionValue.Log10().Log10() / BigNumber.From(25);
            return BigNumber.Two.Pow(temp - BigNumber.One) - BigNumber.From(0.5);
        }

		public BigNumber GetDeltaBRatio()
		{
			// The same quantity as GetPrestigePercentage, but without the scaling to 100.
			return GetDeltaB() / _function.B;
		}

		public BigNumber GetDeltaB()
		{
			// The divisor of deltaB; while B is below it, it is scaled down towards 10^3.
			double initialGoal = 100000.0;

			// Whether deltaB is capped at a multiple of B.
			bool goalOfMultiplyingBy10OrNotAtAll = false;

			// The multiple of B that caps deltaB while no supremacy has been done yet.
			double multiplier = 1.0;

			// If B is less than initialGoal and therefore eligible for modification:
			if (_function.B < BigNumber.From(initialGoal))
			{
				// How far log_10(B) is along the way from -3 to log_10(initialGoal).
				double numberOfZeroesWithThreeMoreThanPrestige9FormulaResult =    System.Math.Log10(initialGoal); // i.e. log_10(100000) = 5.
				// Fraction of the way log10 B lies from −3 up to 5. For example, B = 1 gives (0 +
				// 3) / 8 = 0.375, and B = 10^−3 gives 0.
				double percentageOfTheWayTheCurrentBIs = (        _function.B.Log10()            .ToDouble() +      3.0) /                   (numberOfZeroesWithThreeMoreThanPrestige9FormulaResult + 3.0);

				// Scale initialGoal between 10^3 and its original value by that fraction.
				numberOfZeroesWithThreeMoreThanPrestige9FormulaResult = System.Math.Pow(10.0, 3.0 + (percentageOfTheWayTheCurrentBIs * (numberOfZeroesWithThreeMoreThanPrestige9FormulaResult - 3.0)));
				// For B = 1 this gives 10^(3 + 0.375 · 2) = 10^3.75, about 5623. For B = 10^−3 it
				// gives 10^3. Once B ≥ 10^5, the divisor stays at 100000.
				initialGoal = numberOfZeroesWithThreeMoreThanPrestige9FormulaResult;
				

				// If no supremacy has been done yet:
				if (_statistics.SupremacyCount == 0)
				{
					// Cap deltaB at 10 * 10^((log_10 B + 3) / 9) times B.
					goalOfMultiplyingBy10OrNotAtAll = true;
					// For B = 1 this gives 10 · 10^(1/3), about 21.5, so deltaB is at most about
					// 21.5 · B.
					multiplier = 10.0 * System.Math.Pow(10.0, (_function.B.Log10().ToDouble() + 3.0) / 9.0);
				}
			}

			// Returns deltaB as calculated by (log_10 λ) ^ 0.8 / (40 * initialGoal).
			BigNumber calculatedDeltaB = _function.CumulativeValue.Log10().Max(BigNumber.Zero).Pow(BigNumber.From(0.8)) / BigNumber.From(40.0 * initialGoal);
			
			// The cap applies only while B < 100000 and SupremacyCount is zero.
			if (goalOfMultiplyingBy10OrNotAtAll)
			{
				// Replace deltaB with the new minimum by making it the lower number of either deltaB or Multiplier * B.
				calculatedDeltaB = calculatedDeltaB.Min(BigNumber.From(multiplier) * _function.B);
			}


			return calculatedDeltaB;
		}

        public double GetPrestigePercentage()
        {
            BigNumber deltaB = GetDeltaB();
            BigNumber targetDeltaB = GetTargetDeltaB();

			// A result of 100 means deltaB equals B, which is the point where IsAvailable turns
			// true through its deltaB test.
			double temp = (deltaB / targetDeltaB).ToDouble() * 100f;

			return temp;
        }

		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				Infinity = FirstInfinity;
            }
		}
	}
}
