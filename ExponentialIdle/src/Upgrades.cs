using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	/// <summary>
	/// The upgrades of the main equation, in three lists. Regular upgrades cost f and every reset
	/// clears them, prestige upgrades cost μ and supremacy clears them, supremacy upgrades cost ψ
	/// and graduation clears them. Each upgrade turns its level into a power and sets one thing from
	/// it: dt, a variable's factor or exponent, the availability of s, or the number of layers.
	/// </summary>
	public class Upgrades
	{
		/// <summary>
		/// HigherVariablesExponentUpgrade drives the exponents from this index on, the ones App's
		/// save migration resets; each variable below it has its own exponent upgrade.
		/// </summary>
		private const int _firstHigherVariable = 6;

		public List<Upgrade> UpgradeList { get; } = new List<Upgrade>();
		public List<Upgrade> RegularUpgradeList { get; } = new List<Upgrade>();
		public List<Upgrade> PrestigeUpgradeList { get; } = new List<Upgrade>();
		public List<Upgrade> SupremacyUpgradeList { get; } = new List<Upgrade>();

		public Upgrade HigherVariablesExponentUpgrade { get; private set; }

		private readonly PrestigeCurrency _prestigeCurrency;
		private readonly Statistics _statistics;

		/// <summary>
		/// Per upgrade, its power at a given level and where that power is applied.
		/// </summary>
		private readonly Dictionary<Upgrade, Func<int, BigNumber>> _getPower = new Dictionary<Upgrade, Func<int, BigNumber>>();
		private readonly Dictionary<Upgrade, Action<BigNumber>> _applyPower = new Dictionary<Upgrade, Action<BigNumber>>();

		/// <summary>
		/// Stars is not used by any upgrade.
		/// </summary>
		public Upgrades(Time time, Function function, Variables variables, PrestigeCurrency prestigeCurrency, Stars stars, Statistics statistics)
		{
			_prestigeCurrency = prestigeCurrency;
			_statistics = statistics;

			var variableList = variables.VariableList;
			var functionCurrencyModel = new FunctionCurrencyModel(function);
			var prestigeCurrencyModel = new PrestigeCurrencyModel(prestigeCurrency);
			var supremacyCurrencyModel = new SupremacyCurrencyModel(prestigeCurrency);
			// dt as a fresh Time holds it, before any upgrade.
			var baseDelta = time.Delta;

			string stringDeltaTitle = Localization.Get("UpgradeDeltaTitle");
			string stringFactorTitle = Localization.Get("UpgradeFactorTitle");
			string stringUnlockTitle = Localization.Get("UpgradeUnlockVariableTitle");
			// The exponent title starts with a bare \uparrow, made math the way Researches does it.
			string stringExponentTitle = Localization.Get("UpgradeXSupUpTitle")
				.Replace("\\uparrow", "\\(\\uparrow\\)")
				.Replace("\\) ", "\\: \\) ");
			string stringHigherExponentTitle = Localization.Get("UpgradeHigherExponentTitle");
			string stringLayerTitle = Localization.Get("UpgradeLayerTitle");

			static string math(string latex) => "\\(" + latex + "\\)";

			// Ids: regular upgrades use 0 to 4, prestige upgrades 100 to 105 and supremacy upgrades
			// 200 and 201. The prices and steps below are design values of this game.

			#region Regular
			{
				var upgrade = Add(RegularUpgradeList,
					new Upgrade(0, functionCurrencyModel, new DoubleExponentialCostModel(BigNumber.From(1e4), 0.1), ResetType.Prestige),
					level => BigNumber.Two.Pow(BigNumber.From(level)),
					power => time.Delta = baseDelta * power);
				upgrade.Description = Localization.Format(stringDeltaTitle, math("dt"), math("2"));
				upgrade.GetInfo = amount => math("dt = " + time.Delta.ToString(2) + "\\rightarrow " + (baseDelta * GetPowerAfter(upgrade, amount)).ToString(2));
			}

			// One factor upgrade each for x, y and z: the factor doubles the next variable's term.
			for (int i = 0; i < 3; i++)
			{
				var variable = variableList[i];
				var upgrade = Add(RegularUpgradeList,
					new Upgrade(1 + i, functionCurrencyModel, new DoubleExponentialCostModel(BigNumber.From(100 * Math.Pow(1000, i)), 0.1), ResetType.Prestige),
					level => BigNumber.Two.Pow(BigNumber.From(level)),
					power => variable.Factor = power);
				upgrade.Description = Localization.Format(stringFactorTitle, math(variableList[i + 1].Letter), math(variable.Letter), math("2"));
				upgrade.GetInfo = amount => GetVariableInfo(variable, GetPowerAfter(upgrade, amount), variable.Exponent);
			}

			// s is the only variable after z that f unlocks; the star bonus unlocks the sixteen after
			// it, as many as StarBonuses.VariableBonus has levels.
			{
				var variable = variableList[3];
				var upgrade = Add(RegularUpgradeList,
					new Upgrade(4, functionCurrencyModel, new ConstantCostModel(1000), ResetType.Prestige),
					level => BigNumber.From(level),
					power => variable.IsAvailable = !power.IsZero);
				upgrade.MaxLevel = 1;
				upgrade.Description = Localization.Format(stringUnlockTitle, math(variable.Letter));
			}
			#endregion

			#region Prestige
			// Exponent of the next variable's term in x to v.
			for (int i = 0; i < _firstHigherVariable; i++)
			{
				var variable = variableList[i];
				var upgrade = Add(PrestigeUpgradeList,
					new Upgrade(100 + i, prestigeCurrencyModel, new ExponentialCostModel(10 * Math.Pow(4, i), 1), ResetType.Supremacy),
					GetExponent,
					power => variable.Exponent = power);
				upgrade.MaxLevel = 10;
				upgrade.Description = Localization.Format(stringExponentTitle, math(variableList[i + 1].Letter), math("0.05"));
				upgrade.GetInfo = amount => GetVariableInfo(variable, variable.Factor, GetPowerAfter(upgrade, amount));
			}
			#endregion

			#region Supremacy
			{
				// The first layer costs 1.5 ψ: PrestigePopup says supremacy needs dψ > 1.5 and checks
				// dψ against the cheapest level-1 supremacy price.
				var upgrade = Add(SupremacyUpgradeList,
					new Upgrade(200, supremacyCurrencyModel, new ExponentialCostModel(1.5, 1), ResetType.Graduation),
					level => BigNumber.From(level),
					power => function.ActiveLayerCount = (int)power.ToDouble());
				upgrade.MaxLevel = function.Layers.Count;
				upgrade.GetDynamicDescription = _ => Localization.Format(stringLayerTitle, math("x_{" + Math.Min(upgrade.Level + 1, upgrade.MaxLevel) + "}"));
			}

			{
				var upgrade = Add(SupremacyUpgradeList,
					new Upgrade(201, supremacyCurrencyModel, new ExponentialCostModel(5, 1), ResetType.Graduation),
					GetExponent,
					power =>
					{
						for (int i = _firstHigherVariable; i < variableList.Count; i++)
						{
							variableList[i].Exponent = power;
						}
					});
				upgrade.MaxLevel = 10;
				upgrade.Description = Localization.Format(stringHigherExponentTitle, math(variableList[_firstHigherVariable + 1].Letter), math("0.05"));
				upgrade.GetInfo = amount => math(upgrade.Power.ToString(2) + "\\rightarrow " + GetPowerAfter(upgrade, amount).ToString(2));
				HigherVariablesExponentUpgrade = upgrade;
			}
			#endregion

			// μ and ψ are written after each reset, so their change is when a list can show up.
			prestigeCurrency.PropertyChanged += (sender, e) => UpdateAvailability();

			ApplyAll();
			UpdateAvailability();
		}

		/// <summary>
		/// The supremacy upgrade with the lowest level-1 price, whatever its level, or null if the
		/// list is empty.
		/// </summary>
		public Upgrade GetCheapestLevel1SupremacyUpgrade()
		{
			Upgrade cheapest = null;
			foreach (var upgrade in SupremacyUpgradeList)
			{
				if (cheapest == null || upgrade.CostModel.GetCost(0) < cheapest.CostModel.GetCost(0))
				{
					cheapest = upgrade;
				}
			}
			return cheapest;
		}

		/// <summary>
		/// Among the supremacy upgrades that still have a level to buy, the one whose next level is
		/// cheapest, or null once all are at their max level. PrestigePopup compares the next ψ with
		/// that price, so the current ψ plays no part here.
		/// </summary>
		public Upgrade GetCheapestAffordableSupremacyUpgrade()
		{
			Upgrade cheapest = null;
			foreach (var upgrade in SupremacyUpgradeList)
			{
				if (upgrade.Level < upgrade.MaxLevel
					&& (cheapest == null || upgrade.CostModel.GetCost(upgrade.BoughtLevel) < cheapest.CostModel.GetCost(cheapest.BoughtLevel)))
				{
					cheapest = upgrade;
				}
			}
			return cheapest;
		}

		/// <summary>
		/// Levels are read without the Bought hooks, so every power and effect is set again from
		/// them. This also overrides saved variable exponents, as App's save migration expects.
		/// </summary>
		public void PostDeserialization()
		{
			ApplyAll();
			UpdateAvailability();
		}

		/// <summary>
		/// Runs after Time.Reset and before Variables.Reset in Prestige.Perform, so dt gets the kept
		/// upgrades' value back and the exponents of cleared prestige upgrades return to one.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			foreach (var upgrade in UpgradeList)
			{
				upgrade.Reset(resetType);
			}

			ApplyAll();
			UpdateAvailability();
		}

		private Upgrade Add(List<Upgrade> list, Upgrade upgrade, Func<int, BigNumber> getPower, Action<BigNumber> applyPower)
		{
			_getPower[upgrade] = getPower;
			_applyPower[upgrade] = applyPower;
			upgrade.BoughtOrRefunded = _ => Apply(upgrade);
			list.Add(upgrade);
			UpgradeList.Add(upgrade);
			return upgrade;
		}

		private void Apply(Upgrade upgrade)
		{
			upgrade.Power = _getPower[upgrade](upgrade.Level);
			_applyPower[upgrade](upgrade.Power);
		}

		private void ApplyAll()
		{
			foreach (var upgrade in UpgradeList)
			{
				Apply(upgrade);
			}
		}

		/// <summary>
		/// Prestige upgrades show once there has been a prestige or there is μ, supremacy upgrades
		/// once there has been a supremacy or there is ψ.
		/// </summary>
		private void UpdateAvailability()
		{
			var isPrestigeAvailable = _statistics.PrestigeCount > 0 || !_prestigeCurrency.Prestige.IsZero;
			var isSupremacyAvailable = _statistics.SupremacyCount > 0 || !_prestigeCurrency.Supremacy.IsZero;
			foreach (var upgrade in PrestigeUpgradeList)
			{
				upgrade.IsAvailable = isPrestigeAvailable;
			}
			foreach (var upgrade in SupremacyUpgradeList)
			{
				upgrade.IsAvailable = isSupremacyAvailable;
			}
		}

		/// <summary>
		/// Clamped to MaxLevel, so the preview at max level shows the current power.
		/// </summary>
		private BigNumber GetPowerAfter(Upgrade upgrade, int amount)
		{
			return _getPower[upgrade](Math.Min(upgrade.Level + amount, upgrade.MaxLevel));
		}

		/// <summary>
		/// Each level adds 0.05 to the exponent, e.g. 1.5 at level 10.
		/// </summary>
		private static BigNumber GetExponent(int level)
		{
			return BigNumber.From(1 + 0.05 * level);
		}

		/// <summary>
		/// The variable's formula now and with the given factor and exponent. Each description is a
		/// whole \(...\) block, so the arrow gets its own.
		/// </summary>
		private static string GetVariableInfo(Variable variable, BigNumber factor, BigNumber exponent)
		{
			return variable.GetDescription(variable.Factor, variable.Exponent, variable.Level)
				+ "\\(\\rightarrow\\)"
				+ variable.GetDescription(factor, exponent, variable.Level);
		}
	}
}
