/*
 * Builds and holds the student-paid researches: six phi factors, an exponent on their product, a
 * research that unlocks theories one at a time and a theory multiplier. Init must run first,
 * because it creates every research, fills ResearchList and sets the fields that
 * UpdateAvailability, GetPhiEquation and the bonus methods read. Each research gets delegates for
 * cost, description, info text and refund rule, and those delegates read other game objects live,
 * so texts and values follow the current state. ComposeAllPhi multiplies the phi factors and
 * applies the exponent; Reset passes through to each research and on a full reset also clears the
 * unlock record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle
{
	public class Researches
	{
		public List<Research> ResearchList { get; } = new List<Research>();

		public Research TheoriesResearch;
		public Research TheoryMultiplierResearch;

		private Research ExponentResearch;

		/// <summary>
		/// A high-water mark of the theories research level: refunds never lower it, only a full
		/// reset does, and it decides whether the later theory names are revealed.
		/// </summary>
		public int MaxUnlockedTheories { get; set; }

		public bool IsTheoryAvailable => MaxUnlockedTheories > 0;

		private Students _students;
		private readonly string _questionMark = Localization.Get("AchievementPage6");

		public void Init(
			Prestige prestige,
			Stars stars,
			Students students, 
			Story story,
			Theories theories,
			Time time)
		{
			static string fix(string text)
			{
				return text.Replace("\\uparrow", "\\(\\uparrow\\)")
					       .Replace("\\) ", "\\: \\) ");
			}

			_students = students;

			// Phi researches take ids 0 to 5 and the others 101 to 103, keeping the two groups
			// apart.
			int phiBaseId = 0;

			int otherBaseId = 100;

			#region Theories Research
			string stringTheoriesTitle = Localization.Get("StudentsResearchTheoriesTitle");
			string stringTheoriesDesc = Localization.Get("StudentsResearchTheoriesDesc");
			#endregion

			#region XSupUp
			// Passing "\({0}\)" as an argument leaves a {0} placeholder in the result, wrapped in
			// math, for a later Format call such as the exponent description to fill.
			string stringXSupUpTitle = fix(Localization.Format(Localization.Get("UpgradeXSupUpTitle"),
				"\\(\\varphi\\)", "\\({0}\\)"));
			#endregion

			#region Student Boni
			string stringFactorTitle = fix(Localization.Format(Localization.Get("StudentsResearchFactorTitle"), 
				"\\(\\varphi\\)", "\\({0}\\)"));
			#endregion

			#region Theory Multiplier
			string stringTheoryMultTitle = fix(Localization.Format(Localization.Get("ResearchTheoryMultiplierTitle"), 
				"\\(\\times\\)", "\\({0}\\)"));
			string stringTheoryMultTitle2 = fix(Localization.Format(Localization.Get("ResearchTheoryMultiplierTitle2"),
				"\\(\\times\\)", "\\({0}\\)"));
			string stringTheoryMultDesc = fix(Localization.Format(Localization.Get("ResearchTheoryMultiplierDesc"), "\\({0}\\)"));
			string stringTheoryMultDesc2 = fix(Localization.Format(Localization.Get("ResearchTheoryMultiplierDesc2"), "\\({0}\\)"));
			#endregion

			#region Phi
			{
				// Each phi cost is the linear model's cost rounded down, paid in students like
				// every research here.
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId, new StudentCurrencyModel(students), actualCostModel);
				// Shows the current level; the amount is not used.
				research.GetDynamicDescription = amount => "\\(\\varphi_1 = dt^{" + research.Level + "}\\)";
				research.GetPhiValue = (level) => time.EffectiveDelta.Pow(BigNumber.From(level));
				research.CanBeRefunded = amount => true;
				// The index is the list position plus one, so the six phi researches must be added
				// first and in this order for phi_1 to phi_6 in the info text to match their
				// descriptions.
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}

			{
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId + 1, new StudentCurrencyModel(students), actualCostModel);
				research.GetDynamicDescription = amount => "\\(\\varphi_2 = (1+t)^{" + research.Level + "\\times 0.7}\\)";
				research.GetPhiValue = level => (BigNumber.One + time.Value).Pow(BigNumber.From(0.7 * level));
				research.CanBeRefunded = amount => true;
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}

			{
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId + 2, new StudentCurrencyModel(students), actualCostModel);
				research.GetDynamicDescription = amount => "\\(\\varphi_3 = (1+\\star)^{" + research.Level + "}\\)";
				research.GetPhiValue = (level) => (BigNumber.One + stars.Amount).Pow(BigNumber.From(level));
				research.CanBeRefunded = amount => true;
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}

			{
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId + 3, new StudentCurrencyModel(students), actualCostModel);
				research.MaxLevel = 8;
				research.GetDynamicDescription = amount => "\\(\\varphi_4 = (1+db)^{" + research.Level + "/ \\sqrt{100\\log_{10}(10+db)}}\\)";
				// The exponent is level / sqrt(100 log10(10 + db)); at db = 0 the root is 10,
				// giving level / 10, and a larger db shrinks the exponent as the base grows.
				research.GetPhiValue = (level) => (BigNumber.One + prestige.GetDeltaB()).Pow(BigNumber.From(level) / (BigNumber.Hundred * (BigNumber.Ten + prestige.GetDeltaB()).Log10()).Sqrt());
				research.CanBeRefunded = amount => true;
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}

			{
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId + 4, new StudentCurrencyModel(students), actualCostModel);
				research.MaxLevel = 8;
				research.GetDynamicDescription = amount => "\\(\\varphi_5 = (1+d\\mu)^{" + research.Level + "/1300}\\)";
				// 1300.0 keeps the division in floating point; integer division would give 0 for
				// every level up to the max of 8.
				research.GetPhiValue = (level) => (BigNumber.One + prestige.GetDeltaMu()).Pow(BigNumber.From(level / 1300.0));
				research.CanBeRefunded = amount => true;
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}
			{
				var costModel = new LinearCostModel(BigNumber.One, 0.50);
				var actualCostModel = new CustomCostModel(level => costModel.GetCost(level).Floor());
				var research = new Research(phiBaseId + 5, new StudentCurrencyModel(students), actualCostModel);
				research.MaxLevel = 8;
				research.GetDynamicDescription = amount => "\\(\\varphi_6 = (1+d\\psi)^{\\frac{" + research.Level + "}{225}\\times \\sqrt{\\log_{10}(10+d\\psi)}}\\)";
				research.GetPhiValue = (level) => (BigNumber.One + prestige.GetDeltaPsi()).Pow(BigNumber.From(level / 225.0) *
					(BigNumber.Ten + prestige.GetDeltaPsi()).Log10().Sqrt());
				research.CanBeRefunded = amount => true;
				SetPhiGetInfo(research, ResearchList.Count + 1);
				ResearchList.Add(research);
			}

			#endregion

			#region Exponent

			{
				var costModel = new ConstantCostModel(BigNumber.Two);
				var actualCurrencyModel = new StudentCurrencyModel(students);
				var research = new Research(otherBaseId + 1, actualCurrencyModel, costModel);
				research.MaxLevel = 6;
				// Shows the gain for at least one level: amount 0 still displays 0.1, the exponent
				// step per level.
				research.GetDynamicDescription = (amount) => Localization.Format(stringXSupUpTitle, (0.1 * Math.Max(amount, 1)).ToString());
				research.GetInfo = (amount) =>
				{
					if (research.Level == research.MaxLevel)
					{
						// ExponentResearch refers to this same research once the assignment below
						// has run.
						return "\\(" + GetPhiEquation(0, ExponentResearch.Level) + "\\)";
					}
					else
					{
						var ofCurrent = GetPhiEquation(0, ExponentResearch.Level);
						var ofDelta = GetPhiEquation(0, ExponentResearch.Level + amount);
						return "\\(" + ofCurrent + "\\: \\rightarrow\\: " + ofDelta + "\\)";
					}
				};
				research.CanBeRefunded = (amount) => true;
				ExponentResearch = research;
				ResearchList.Add(research);
			}

			#endregion

			#region Theories

			{
				// Indexed by current level: the first theory costs 20, the next seven 5 each, the
				// ninth 40, and any level past the list reuses the last entry.
				var costs = new List<double>
				{
					20,
					5,
					5,
					5,
					5,
					5,
					5,
					5,
					40,
				};
				var costModel = new CustomCostModel(level => BigNumber.From(costs[Math.Min(level, costs.Count - 1)]));
				var actualCurrencyModel = new StudentCurrencyModel(students);
				var research = new Research(otherBaseId + 2, actualCurrencyModel, costModel);
				research.MaxLevel = theories.TheoryList.Count;
				var theoryNames = theories.TheoryList.Select(t => t.Name).ToList();
				if (Localization.ActiveLanguage.IsRTL)
				{
					for (int i = 0; i < theoryNames.Count; i++)
					{
						theoryNames[i] = Localization.AdjustRTL(Localization.ActiveLanguage, theoryNames[i]);
					}
				}
				research.GetDynamicDescription = (_) =>
				{
					// Names the next theory to unlock, staying on the last name at max level;
					// names from index 8 on show the localized question mark until
					// MaxUnlockedTheories reaches 9.
					int chosenTheory = Math.Min(research.Level, theories.TheoryList.Count - 1);
					var theoryName = (chosenTheory < 8 || MaxUnlockedTheories >= 9) ? theoryNames[chosenTheory] : _questionMark;
					return Localization.Format(stringTheoriesTitle, theoryName);
				};
				research.GetInfo = (_) => stringTheoriesDesc;
				research.Bought += (amount) =>
				{
					for(int i = 0; i < amount; i++)
					{
						// The indexing assumes Level already includes amount: buying 2 from level
						// 3 reads Level 5 and unlocks indices 3 and 4.
						theories.TheoryList[research.Level - amount + i].IsUnlocked = true;
					}
					MaxUnlockedTheories = Math.Max(MaxUnlockedTheories, research.Level);
				};
				research.Refunded += (amount) =>
				{
					// Likewise Level is already lowered here, so indices Level to Level + amount -
					// 1 get locked.
					for (int i = 0; i < amount; i++)
						theories.TheoryList[research.Level + i].IsUnlocked = false;
					// Stops the running theory if it was just locked; with no active theory the
					// test is false and nothing is stopped.
					if (!(theories.ActiveTheory?.IsUnlocked ?? true))
						theories.StopActiveTheory();
				};
				research.BoughtOrRefunded = (_) =>
				{
					theories.InvalidateTau();
					UpdateAvailability();
				};
				// Refunds are blocked only at level 8 while the multiplier has levels: the
				// multiplier needs level 8 or more to be available, and level 9 can drop one level
				// and still hold 8.
				research.CanBeRefunded = amount => TheoryMultiplierResearch.Level == 0
					|| TheoriesResearch.Level == 9 
					|| TheoriesResearch.Level < 8;
				TheoriesResearch = research;
				ResearchList.Add(research);
			}

			{
				var costs = new List<double>
				{
					10,
					10,
					10
				};
				var costModel = new CustomCostModel(level => BigNumber.From(costs[Math.Min(level, costs.Count - 1)]));
				var actualCurrencyModel = new StudentCurrencyModel(students);
				var research = new Research(otherBaseId + 3, actualCurrencyModel, costModel);
				research.MaxLevel = 3;
				// The title switches variant once the QED chapter is unlocked; the next-level
				// bonus term fills its placeholder.
				research.GetDynamicDescription = (_) => 
					Localization.Format(story.QEDChapter.IsUnlocked ? stringTheoryMultTitle2 : stringTheoryMultTitle, GetTheoryNextExtraBonusString());
				research.GetInfo = (amount) =>
				{
					var descriptionFormat = story.QEDChapter.IsUnlocked ? stringTheoryMultDesc2 : stringTheoryMultDesc;
					string desc = "\\\\$" + GetTheoryExtraBonus().ToString();
					if (research.Level < research.MaxLevel)
					{
						// Shows the current bonus and the one after the chosen amount, capped at
						// MaxLevel; at max only the current value appears.
						desc += "\\rightarrow " + GetTheoryExtraBonus(Math.Min(research.Level + amount, research.MaxLevel));
					}
					desc += "$";

					return Localization.Format(descriptionFormat, GetTheoryNextExtraBonusString()) + desc;
				};
				research.CanBeRefunded = (amount) => true;
				TheoryMultiplierResearch = research;
				ResearchList.Add(research);
			}

			foreach (var theory in theories.TheoryList)
			{
				// Every theory reads the multiplier bonus through these delegates, so it follows
				// the current research level and student count.
				theory.GetExtraBonus = GetTheoryExtraBonus;
				theory.GetExtraBonusString = GetTheoryCurrentExtraBonusString;
			}
			#endregion

			UpdateAvailability();
		}

        public void PostDeserialization()
        {
            UpdateAvailability();
        }

        private void UpdateAvailability()
        {
			// Called at Init, after every buy or refund, after loading and on a full reset, so the
			// flag always tracks the theories level.
			TheoryMultiplierResearch.IsAvailable = TheoriesResearch.Level >= 8;
		}

		private void SetPhiGetInfo(Research research, int index)
		{
			string stringPower = Localization.Get("VariablePower");
			string prefix = "\\(\\varphi_" + index + " = ";
			research.GetInfo = (amount) =>
			{
				// Clamps the requested amount to the levels left, so at max level amount is 0 and
				// no arrow or delta is shown.
				amount = Math.Min(research.Level + amount, research.MaxLevel) - research.Level;
				var currentValue = research.GetPhiValue(research.Level);
				var deltaValue = research.GetPhiValue(research.Level + amount);
				var currentLog10 = currentValue.Log10();
				// Shares are taken on log10, so a factor's share is its power of ten over the
				// product's: phi 10^2 in a product of 10^8 is 25%, and raising it to 10^4 gives
				// 4/10 = 40%, shown as +15.00%.
				var totalLog10 = GetProductOfAllPhi().Log10();
				var deltaLog10 = deltaValue.Log10();
				var afterPurchaseTotalLog10 = totalLog10 + deltaLog10 - currentLog10;
				var percent = 0.0;
				var newPercent = 0.0;
				// A product of exactly 1 has log10 zero; the percent then stays 0 instead of
				// dividing by zero.
				if (!totalLog10.IsZero)
				{
					percent = (currentLog10 / totalLog10).ToDouble() * 100.0;
				}
				if (!afterPurchaseTotalLog10.IsZero)
				{
					newPercent = (deltaLog10 / afterPurchaseTotalLog10).ToDouble() * 100.0;
				}
				var effect = prefix + currentValue;
				if (amount > 0)
				{
					effect += "\\rightarrow " + deltaValue;
				}
				effect += "\\)\\\\";
				var ofTotal = "\\(" + percent.ToString("0.00")
							+ "\\%" + (amount == 0 ? "" : "\\ \\scriptstyle(+" + (newPercent - percent).ToString("0.00") + "\\%)")
							+ "\\)";
				return effect + Localization.Format(stringPower, ofTotal);
			};
		}

		public double GetPowerOf(Research research)
		{
			// The same log share as the info text, as a fraction: 0.25 for phi 10^2 in a product
			// of 10^8.
			var log10OfResearch = research.GetPhiValue(research.Level).Log10();
			var log10OfAll = GetProductOfAllPhi().Log10();
			if (!log10OfAll.IsZero)
			{
				return (log10OfResearch / log10OfAll).ToDouble();

			}
			return 0;
		}

		public string GetPhiEquation()
		{
			return GetPhiEquation(0, ExponentResearch.Level);
		}

		public string GetPhiEquation(int factorLevel, int exponentLevel)
		{
			// factorLevel is not used; exponent level 3 renders ^{1.3}, and level 0 renders no
			// exponent.
			string displayExponent = (exponentLevel == 0 ? ""
				: "^{" + (1 + (exponentLevel / 10.0)) + "}");
			return "\\varphi = {\\textstyle\\prod}_i \\varphi_i" + displayExponent;
		}

		public BigNumber ComposeAllPhi()
		{
			var value = GetProductOfAllPhi();
			if (ExponentResearch.Level > 0)
			{
				// Matches the rendered equation: exponent level 6 raises the product to the power
				// 1.6.
				value = value.Pow(BigNumber.From(1 + ExponentResearch.Level / 10.0));
			}
			return value;
		}

		private BigNumber GetProductOfAllPhi()
		{
			var value = BigNumber.One;
			// Only researches with GetPhiValue set contribute, which in Init are the six phi
			// researches.
			foreach (var upgrade in ResearchList)
			{
				if (upgrade.GetPhiValue != null)
				{
					value *= upgrade.GetPhiValue(upgrade.Level);
				}
			}
			return value;
		}

		public BigNumber GetTheoryExtraBonus(int level)
		{
			// Uses the current student count: with 40 students levels 1, 2 and 3 give 2, 4 and 8;
			// any level above 2 uses the cube.
			switch (level)
			{
				case 0: return BigNumber.One;
				case 1: return _students.Amount / BigNumber.Twenty;
				case 2: return (_students.Amount / BigNumber.Twenty).Square();
				default: return (_students.Amount / BigNumber.Twenty).Pow(BigNumber.Three);
			}
		}

		public BigNumber GetTheoryExtraBonus()
		{
			return GetTheoryExtraBonus(TheoryMultiplierResearch.Level);
		}

		public string GetTheoryExtraBonusString(int level)
		{
			switch (level)
			{
				case 0: return "";
				case 1: return "\\frac{\\sigma_t}{20}";
				case 2: return "\\left(\\frac{\\sigma_t}{20}\\right)^2";
				default: return "\\left(\\frac{\\sigma_t}{20}\\right)^3";
			}
		}

		public string GetTheoryCurrentExtraBonusString()
		{
			return GetTheoryExtraBonusString(TheoryMultiplierResearch.Level);
		}

		public string GetTheoryNextExtraBonusString()
		{
			// At max level 3 this asks for level 4, which the default case renders as the cube.
			return GetTheoryExtraBonusString(TheoryMultiplierResearch.Level + 1);
		}

		public void Reset(ResetType resetType)
		{
			foreach (var upgrade in ResearchList)
			{
				upgrade.Reset(resetType);
			}

			// Each research's own Reset clears its levels on a full reset; the unlock record and
			// availability are cleared here to match.
			if (resetType == ResetType.FullReset)
			{
				MaxUnlockedTheories = 0;
				UpdateAvailability();
			}
		}
	}
}
