/*
 * Runs the prestige, supremacy and graduation resets and the full reset across every game
 * component, and computes what each reset pays out: new b and mu for a prestige, psi for a
 * supremacy and students for a graduation. Perform captures the payouts from the current state,
 * resets every component, then writes the payouts back and refreshes rewards and star bonuses, so
 * the order inside it matters. Infinity is a moving cap: it starts at FirstInfinity, steps up on a
 * supremacy or graduation once the cap was reached, and jumps to FourthInfinity when the QED
 * chapter reports an unlock change.
 */
using System;
using System.ComponentModel;

namespace ExponentialIdle
{
	public class Prestige
	{
		private readonly Achievements _achievements;
		private readonly Automation _automation;
		private readonly Function _function;
		private readonly Minigames _minigames;
		private readonly Options _options;
		private readonly PrestigeCurrency _prestigeCurrency;
		private readonly Researches _researches;
		private readonly Rewards _rewards;
		private readonly Session _session;
		private readonly Stars _stars;
		private readonly StarBonuses _starBonuses;
		private readonly Statistics _statistics;
		private readonly Story _story;
		private readonly Students _students;
		private readonly Theories _theories;
		private readonly CustomTheories _customTheories;
		private readonly Time _time;
		private readonly Upgrades _upgrades;
		private readonly Variables _variables;

		/// <summary>
		/// Each bound is 10 raised to 10 raised to n, e.g. 10^(10^200) for the first, far beyond
		/// double range, so they exist only as BigNumber.
		/// </summary>
		public static BigNumber FirstInfinity { get; } = BigNumber.From(200).Exp10().Exp10();
		public static BigNumber SecondInfinity { get; } = BigNumber.From(2000).Exp10().Exp10();
		public static BigNumber ThirdInfinity { get; } = BigNumber.From(50000).Exp10().Exp10();
		public static BigNumber FourthInfinity { get; } = BigNumber.From(2000000).Exp10().Exp10();

		public BigNumber Infinity { get; set; }

		public Action<ResetType> PrePerform { get; set; }
		public Action<ResetType> PostPerform { get; set; }

		public Prestige(
			Achievements achievements,
			Automation automation,
			Function function,
			Minigames minigames,
			Options options,
			PrestigeCurrency prestigeCurrency,
			Researches researches,
			Rewards rewards,
			Session session,
			Stars stars,
			StarBonuses starBonuses,
			Statistics statistics,
			Story story,
			Students students,
			Theories theories,
			CustomTheories customTheories,
			Time time,
			Upgrades upgrades,
			Variables variables)
		{
			_achievements = achievements;
			_automation = automation;
			_function = function;
			_minigames = minigames;
			_options = options;
			_prestigeCurrency = prestigeCurrency;
			_researches = researches;
			_rewards = rewards;
			_session = session;
			_stars = stars;
			_starBonuses = starBonuses;
			_statistics = statistics;
			_story = story;
			_students = students;
			_theories = theories;
			_customTheories = customTheories;
			_time = time;
			_upgrades = upgrades;
			_variables = variables;

			Reset(ResetType.FullReset);
		}

		/// <summary>
		/// Must be called after construction for the QED chapter to lift the cap; the constructor
		/// itself only sets FirstInfinity.
		/// </summary>
		public void Init()
		{
			_story.QEDChapter.PropertyChanged += OnQEDStoryChapterPropertyChanged;
		}

		public void OnQEDStoryChapterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The new value is not checked, so any IsUnlocked change notification sets the top
			// cap.
			if (e.PropertyName == nameof(_story.QEDChapter.IsUnlocked))
			{
				Infinity = FourthInfinity;
			}
		}

		public void Perform(ResetType resetType)
		{
			PrePerform?.Invoke(resetType);

			// These read the live counters, so they run before any Reset; the infinite check also
			// reads the supremacy statistic before Statistics.Reset can change it.
			bool oldIsInfinite = IsInfinite(_statistics.SupremacyCumulativeFunctionValue);
			BigNumber newB = GetNextB();
			BigNumber newMu = GetNextMu();
			BigNumber newPsi = GetNextPsi();
			BigNumber newStudents = GetNextStudents();
			_statistics.PrePrestige(resetType);
			_achievements.Reset(resetType);
			_automation.Reset(resetType);
			_function.Reset(resetType);
			_minigames.Reset(resetType);
			_options.Reset(resetType);
			_prestigeCurrency.Reset(resetType);
			_researches.Reset(resetType);
			_session.Reset(resetType);
			_starBonuses.Reset(resetType);
			_stars.Reset(resetType);
			_statistics.Reset(resetType);
			_story.Reset(resetType);
			_students.Reset(resetType);
			_theories.Reset(resetType);
			_customTheories.Reset(resetType);
			_time.Reset(resetType);
			_upgrades.Reset(resetType);
			_variables.Reset(resetType);
			Reset(resetType);

			// Payouts are written after the resets so they are not cleared; on a prestige
			// PrestigeCurrency.Reset keeps mu, and it is replaced by old mu plus the gain.
			if (resetType == ResetType.Prestige)
			{
				_function.B = newB;
				_prestigeCurrency.Prestige = newMu;
			}
			else if (resetType == ResetType.Supremacy)
			{
				_prestigeCurrency.Supremacy = newPsi;
			}
			else if (resetType == ResetType.Graduation)
			{
				_students.Amount = newStudents;
			}

			_rewards.Update();
			_starBonuses.Update();

			_statistics.PostPrestige(resetType);
			// Uses the state from before the reset: having reached the cap, a supremacy or
			// graduation raises it one step, while a prestige never does.
			if (oldIsInfinite)
			{
				if (resetType == ResetType.Supremacy || resetType == ResetType.Graduation)
				{
					IncreaseInfinity();
				}
			}

			PostPerform?.Invoke(resetType);
		}

		private void IncreaseInfinity()
		{
			// Steps First to Second to Third only; at Third or Fourth the cap stays, as Fourth is
			// set only by the QED handler.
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
			// True once the b gain at least equals b, so the next b is at least double, or once
			// the cumulative value reaches the cap.
			return GetDeltaB() >= GetTargetDeltaB() || IsInfinite(_function.CumulativeValue);
		}

		public BigNumber GetTargetDeltaB() => _function.B;
		
		public bool IsInfinite(BigNumber value) => value >= Infinity;

		public BigNumber GetNextB() => _function.B + GetDeltaB();

		public BigNumber GetNextMu() => GetNextMu(_function.CumulativeValue);
		public BigNumber GetNextMu(BigNumber functionValue) => _prestigeCurrency.Prestige + GetDeltaMu(functionValue);

		public BigNumber GetDeltaMu() => GetDeltaMu(_function.CumulativeValue);
		/// <summary>
		/// Log10 floored at zero, so values below 1 give no mu; cumulative 10^50 gives 50.
		/// </summary>
		public BigNumber GetDeltaMu(BigNumber functionValue) => functionValue.Log10().Max(BigNumber.Zero);

		public BigNumber GetNextPsi() => GetNextPsi(_statistics.SupremacyCumulativeFunctionValue);
		public BigNumber GetNextPsi(BigNumber functionValue) => _prestigeCurrency.Supremacy + GetDeltaPsi(functionValue);
		
		public BigNumber GetDeltaPsi() => GetDeltaPsi(_statistics.SupremacyCumulativeFunctionValue);
		public BigNumber GetDeltaPsi(BigNumber functionValue)
		{
			// At exactly 10 the formula below gives 2^-1 - 0.5 = 0, so this cutoff joins it
			// without a jump.
			if (functionValue <= BigNumber.Ten)
				return BigNumber.Zero;

			// Example: f = 10^(10^25) gives log log = 25, val = 1 and a gain of 2^0 - 0.5 = 0.5.
			BigNumber val = functionValue.Log10().Log10() / BigNumber.From(25);
			return BigNumber.Two.Pow(val - BigNumber.One) - BigNumber.From(0.5);
		}

		public BigNumber GetDeltaPsiRatio()
		{
			// Before the first supremacy this returns the raw gain instead of dividing by zero.
			if (_prestigeCurrency.Supremacy.IsZero)
				return GetDeltaPsi();

			return GetDeltaPsi() / _prestigeCurrency.Supremacy;
		}

		public BigNumber GetNextStudents() => GetNextStudents(_statistics.GraduationCumulativeFunctionValue);
		public BigNumber GetNextStudents(BigNumber functionValue) => functionValue < SecondInfinity ? _students.Amount : _students.Amount + GetDeltaStudents(functionValue);

		public BigNumber GetDeltaStudents() => GetDeltaStudents(_statistics.GraduationCumulativeFunctionValue);
		public BigNumber GetDeltaStudents(BigNumber functionValue)
		{
			if (functionValue < SecondInfinity)
				return BigNumber.Zero;

			// The target total is floor((log log f - 1000) / 200), minus students already held,
			// never negative; at SecondInfinity log log f is 2000, giving 5.
			return (((functionValue.Log10().Log10() - BigNumber.From(1000)) / BigNumber.From(200)).Floor() - _students.Amount).Max(BigNumber.Zero);
		}

		public BigNumber GetNextStudentCheckpoint()
		{
			// Inverts the formula above for one more student: with 5 students and no pending gain
			// it returns 10^(10^2200).
			return ((_students.Amount + GetDeltaStudents() + BigNumber.One) * BigNumber.From(200) + BigNumber.From(1000)).Exp10().Exp10();
		}

		public BigNumber GetDeltaBRatio() => GetDeltaB() / _function.B;

		public BigNumber GetDeltaB()
		{
			var divider = 100000.0; // b < 10^5
			var disableProfitOnSecondPrestige = false;
			var deltaMax = 1.0;

			// Below b = 10^5 the divider slides on a log scale from 10^3 to 10^5: percentage is
			// (log10 b + 3) / 8, so b = 1 gives 10^3.75 and b = 10^5 gives 10^5.
			if (_function.B < BigNumber.From(divider))
			{
				var original = System.Math.Log10(divider);
				var percentage = (_function.B.Log10().ToDouble() + 3.0) / (original + 3.0);
				divider = System.Math.Pow(10, 3 + percentage * (original - 3));

				// Until the first supremacy the gain is also capped at deltaMax times b; for b = 1
				// that is 10 * 10^(1/3), about 21.5.
				if (_statistics.SupremacyCount == 0)
				{
					disableProfitOnSecondPrestige = true;
					deltaMax = 10 * System.Math.Pow(10.0, (_function.B.Log10().ToDouble() + 3.0) / 9.0);
				}
			}

			// The gain grows as (log10 of the cumulative value)^0.8; 10^100 with b at or above
			// 10^5 gives 100^0.8 / (40 * 10^5), about 1e-5.
			var delta = _function.CumulativeValue.Log10().Max(BigNumber.Zero).Pow(BigNumber.From(0.8)) / BigNumber.From(40 * divider);
			if (disableProfitOnSecondPrestige)
			{
				delta = delta.Min(BigNumber.From(deltaMax) * _function.B);
			}

			return delta;
		}

		public double GetPrestigePercentage()
		{
			var currentDeltaB = GetDeltaB();
			var targetDeltaB = GetTargetDeltaB();
			var value = currentDeltaB / targetDeltaB;
			return value.ToDouble() * 100.0;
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
