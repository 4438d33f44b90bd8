using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	/// <summary>
	/// Bonuses bought with stars: more variables, a free dt, permanent levels of y and z, and the
	/// automation, acceleration and minigame unlocks. Every bonus is paid from Stars.UsedAmount,
	/// the sum App's save migration recomputes over this list.
	/// </summary>
	public class StarBonuses
	{
		public enum RespecType
		{
			All,
			PermanentVariables
		}

		/// <summary>
		/// The variables the VariableBonus unlocks start here: x, y and z are there from the start
		/// and an upgrade unlocks s.
		/// </summary>
		private const int _firstBonusVariable = 4;

		public List<StarBonus> StarBonusList { get; } = new List<StarBonus>();

		public StarBonus VariableBonus { get; private set; }
		public StarBonus AutoPrestigeBonus { get; private set; }

		private readonly List<StarBonus> _permanentVariableBonuses = new List<StarBonus>();
		private readonly Dictionary<StarBonus, Action> _apply = new Dictionary<StarBonus, Action>();
		private readonly Controller.Buyer _buyer;
		private readonly StarCurrencyModel _currencyModel;

		/// <summary>
		/// Function is not used by any bonus.
		/// </summary>
		public StarBonuses(Time time, Function function, Variables variables, Stars stars, Automation automation, Minigames minigames, Controller.Buyer buyer)
		{
			_buyer = buyer;

			_currencyModel = new StarCurrencyModel(stars);

			var variableList = variables.VariableList;

			string stringUnlockTitle = Localization.Get("UpgradeUnlockVariableTitle");
			string stringDeltaTitle = Localization.Get("StarBonusDeltaTitle");
			string stringPermanentTitle = Localization.Get("StarBonusPermanentVariableTitle");

			static string math(string latex) => "\\(" + latex + "\\)";

			// Ids follow the list order. The prices are design values of this game; linear and
			// constant prices keep the star counts whole.

			{
				// App's save migration takes back the levels above 16: x, y, z and s leave sixteen
				// variables to unlock.
				var bonus = Add(new StarBonus(0, _currencyModel, new LinearCostModel(10, 10)), level =>
				{
					for (int i = _firstBonusVariable; i < variableList.Count; i++)
					{
						variableList[i].IsAvailable = i < _firstBonusVariable + level;
					}
				});
				bonus.MaxLevel = variableList.Count - _firstBonusVariable;
				bonus.GetDynamicDescription = _ => Localization.Format(stringUnlockTitle,
					math(variableList[Math.Min(_firstBonusVariable + bonus.Level, variableList.Count - 1)].Letter));
				VariableBonus = bonus;
			}

			{
				var bonus = Add(new StarBonus(1, _currencyModel, new LinearCostModel(20, 20)), level => time.FreeDelta = BigNumber.From(level));
				bonus.Description = Localization.Format(stringDeltaTitle, math("dt"), math("1"));
			}

			// Free levels of y and z, which only a full reset clears from the variables.
			for (int i = 1; i <= 2; i++)
			{
				var variable = variableList[i];
				var bonus = Add(new StarBonus(1 + i, _currencyModel, new LinearCostModel(1, 1)), level => variable.FreeLevel = level);
				bonus.Description = Localization.Format(stringPermanentTitle, math(variable.Letter));
				_permanentVariableBonuses.Add(bonus);
			}

			AddUnlock(4, 5, "StarBonusBuyAllTitle", isUnlocked => automation.BuyAllButton = isUnlocked);
			AddUnlock(5, 10, "StarBonusAutoVarTitle", isUnlocked => automation.VariableAutoBuyer.IsEnabled = isUnlocked);
			AddUnlock(6, 20, "StarBonusAutoUpTitle", isUnlocked => automation.UpgradeAutoBuyer.IsEnabled = isUnlocked);
			AddUnlock(7, 15, "StarBonusAccelerationTitle", isUnlocked => time.AccelerationEnabled = isUnlocked);
			AutoPrestigeBonus = AddUnlock(8, 30, "StarBonusAutoPrestigeTitle", isUnlocked => automation.PrestigeEnable = isUnlocked);
			AddUnlock(9, 100, "StarBonusAutoSupremacyTitle", isUnlocked => automation.SupremacyEnable = isUnlocked);

			{
				// The price of the three minigames in RewardsPopup together. Like there, the stars
				// stay spent: the games stay unlocked, so the bonus is not refunded.
				var bonus = AddUnlock(10, 10 + 75 + 150, "StarBonusMinigamesTitle", isUnlocked =>
				{
					if (isUnlocked)
					{
						minigames.Fifteen.IsAvailable = true;
						minigames.Torus.IsAvailable = true;
						minigames.Arrow.IsAvailable = true;
					}
				});
				bonus.CanBeRefunded = _ => false;
			}

			Update();
		}

		/// <summary>
		/// Refunds through the Buyer, so every bonus gives back the stars its levels cost and drops
		/// its effect. All refunds the whole list, PermanentVariables only the levels of y and z.
		/// </summary>
		public void Respec(RespecType respecType)
		{
			_buyer.RefundAll(respecType == RespecType.All ? StarBonusList : _permanentVariableBonuses);
		}

		/// <summary>
		/// What Respec(RespecType.PermanentVariables) gives back.
		/// </summary>
		public BigNumber GetInvestedStarsOfPermanentVariables()
		{
			var investedStars = BigNumber.Zero;
			foreach (var bonus in _permanentVariableBonuses)
			{
				investedStars += _buyer.GetCost(bonus, 0, bonus.BoughtLevel);
			}
			return investedStars;
		}

		/// <summary>
		/// Sets every effect from the levels again. Prestige.Perform calls it after the resets,
		/// which may have cleared what the bonuses set, such as dt in Time.Reset.
		/// </summary>
		public void Update()
		{
			foreach (var bonus in StarBonusList)
			{
				_apply[bonus]();
			}
		}

		/// <summary>
		/// Levels are read without the Bought hooks.
		/// </summary>
		public void PostDeserialization()
		{
			Update();
		}

		public void Reset(ResetType resetType)
		{
			foreach (var bonus in StarBonusList)
			{
				bonus.Reset(resetType);
			}
		}

		/// <summary>
		/// apply sets the bonus's effect for a level.
		/// </summary>
		private StarBonus Add(StarBonus bonus, Action<int> apply)
		{
			_apply[bonus] = () => apply(bonus.Level);
			bonus.BoughtOrRefunded = _ => _apply[bonus]();
			StarBonusList.Add(bonus);
			return bonus;
		}

		/// <summary>
		/// A one-level bonus that switches something on.
		/// </summary>
		private StarBonus AddUnlock(int id, int cost, string titleKey, Action<bool> setUnlocked)
		{
			var bonus = Add(new StarBonus(id, _currencyModel, new ConstantCostModel(cost)), level => setUnlocked(level > 0));
			bonus.MaxLevel = 1;
			bonus.Description = Localization.Get(titleKey);
			return bonus;
		}
	}
}
