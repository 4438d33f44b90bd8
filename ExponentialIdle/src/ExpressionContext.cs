/*
 * Feeds game values to the expression evaluator: Init stores the game objects, GetVariable maps
 * variable names to current values, and EvaluateFunction handles four cost functions before
 * deferring to Context. GetCost reads its arguments off the evaluation stack and turns impossible
 * purchases into one huge sentinel cost. Init must run before Update, GetVariable or
 * EvaluateFunction, because they dereference fields that are otherwise null.
 */
using ExponentialIdle.Controller;
using ExponentialIdle.Expressions;
using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	public class ExpressionContext : Context
	{
		public void Init(
			Buyer buyer,
			Function function,
			Prestige prestige,
			PrestigeCurrency prestigeCurrency,
			Researches researches,
			Statistics statistics,
			Students students,
			Theories theories,
			CustomTheories customTheories,
			Time time,
			Upgrades upgrades,
			Variables variables,
			ResetType resetType)
		{
			_buyer = buyer;
			_function = function;
			_prestige = prestige;
			_prestigeCurrency = prestigeCurrency;
			_researches = researches;
			_statistics = statistics;
			_students = students;
			_theories = theories;
			_customTheories = customTheories;
			_time = time;
			_upgrades = upgrades;
			_variables = variables;
			_resetType = resetType;
		}

		public override void Update() => Update(_statistics.RealElapsedGameTime);

		public void Update(double time)
		{
			// base.Update() calls Context's parameterless Update directly, not this class's
			// override, so it does not recurse back into this method.
			base.Update();
			Time = BigNumber.From(time);
		}

		/// <summary>
		/// Unknown names fall through to Context, so any name handled here shadows a name of the
		/// same spelling there.
		/// </summary>
		public override BigNumber GetVariable(string name)
		{
			switch (name)
			{
				case "f":
					return _function.Value;
				case "pf":
					return _function.CumulativeValue;
				case "sf":
					return _statistics.SupremacyCumulativeFunctionValue;
				case "gf":
					return _statistics.GraduationCumulativeFunctionValue;
				case "lf":
					return _statistics.LifetimeCumulativeFunctionValue;
				case "t":
					return _time.Value;
				case "dt":
					return _time.EffectiveDelta;
				case "b":
					return _function.B;
				case "db":
					return _prestige.GetDeltaB();
				case "pb":
					return _statistics.PreviousB;
				case "x":
					return _variables.ComposeAll();
				// x1 to x8 index Layers 0 to 7; Function builds exactly eight layers in its
				// constructor, so these indexes stay in range.
				case "x1":
					return _function.Layers[0].Value;
				case "x2":
					return _function.Layers[1].Value;
				case "x3":
					return _function.Layers[2].Value;
				case "x4":
					return _function.Layers[3].Value;
				case "x5":
					return _function.Layers[4].Value;
				case "x6":
					return _function.Layers[5].Value;
				case "x7":
					return _function.Layers[6].Value;
				case "x8":
					return _function.Layers[7].Value;
				case "mu":
					return _prestigeCurrency.Prestige;
				case "dmu":
					return _prestige.GetDeltaMu();
				case "psi":
					return _prestigeCurrency.Supremacy;
				case "dpsi":
					return _prestige.GetDeltaPsi();
				case "sigma":
					return _students.UsableAmount;
				case "dsigma":
					return _prestige.GetDeltaStudents();
				case "tau":
					return _theories.ComposeAllTau() * _customTheories.ComposeAllTau();
				case "phi":
					return _researches.ComposeAllPhi();
				case "pt":
					return BigNumber.From(_statistics.RealElapsedTimeSinceLastPrestige);
				case "st":
					return BigNumber.From(_statistics.RealElapsedTimeSinceLastSupremacy);
				case "gt":
					return BigNumber.From(_statistics.RealElapsedTimeSinceLastGraduation);
				case "ppt":
					return BigNumber.From(_statistics.DurationOfLastPrestige);
				case "pst":
					return BigNumber.From(_statistics.DurationOfLastSupremacy);
				default:
					return base.GetVariable(name);
			}
		}

		/// <summary>
		/// Each cost function reads a different buyable list; every other function name goes to
		/// Context.
		/// </summary>
		public override BigNumber EvaluateFunction(Token token, ExponentialIdle.Common.Stack<BigNumber> stack)
		{
            switch (token.Value)
            {
                case "costVar":
                    return GetCost<Variable>(token, stack, _variables.VariableList);
                case "costUpR":
                    return GetCost<Upgrade>(token, stack, _upgrades.RegularUpgradeList);
                case "costUpP":
                    return GetCost<Upgrade>(token, stack, _upgrades.PrestigeUpgradeList);
				case "costUpS":
					return GetCost<Upgrade>(token, stack, _upgrades.SupremacyUpgradeList);
				default:
                    return base.EvaluateFunction(token, stack);
            }
		}

		/// <summary>
		/// Arguments come off the stack in reverse: with two or more, the top is the amount and the
		/// next is the 1-based index. For example, index 2 and amount 3 with Level 5 and MaxLevel
		/// 10 gives 8 ≤ 10, so the result is the buyer's cost for three levels of the second
		/// buyable. At Level 9 the sum is 12, so the result is _maxCost.
		/// </summary>
		public BigNumber GetCost<T>(Token token, ExponentialIdle.Common.Stack<BigNumber> stack, List<T> buyables) where T : Buyable
        {
			BigNumber amount;
            if (token.ArgumentCount >= 2)
                amount = stack.Pop();
            else
                amount = null;
			var index = stack.Pop();
            if (index == null)
                return null;

			int i = index.ToInt() - 1;
            try
            {
                var buyable = buyables[i];

				int amountToIterate = 1;
				if (amount != null)
                {
					// Amounts above BigNumber.MaxInt return the sentinel before ToInt is ever
					// called.
					if (amount > BigNumber.MaxInt)
						return _maxCost;
					
					// Amounts below 1 are raised to 1, so an amount of 0 or less still prices one
					// level.
					amount = amount.Max(BigNumber.One);
                    amountToIterate = Math.Max(0, amount.ToInt());

					// Keeps BoughtLevel + amountToIterate from overflowing int.
					if (buyable.BoughtLevel > (int.MaxValue - amountToIterate))
						return _maxCost;
				}

                if (buyable.Level + amountToIterate <= buyable.MaxLevel)
                {
                    return _buyer.GetCost(buyable, amountToIterate);
                }
                else
                {
                    return _maxCost;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // List indexing throws for an index of 0 or one past the count; the message
                // carries the 1-based index the expression used.
                throw new CostIndexOutOfRangeException((i + 1).ToString());
            }
        }

		public override void Reset(ResetType resetType)
		{
			// Compares underlying enum values, so a reset at or above the type given to Init
			// clears the context.
			if (resetType >= _resetType)
				Reset();
		}

		private ExponentialIdle.Controller.Buyer _buyer;
		private Function _function;
		private Prestige _prestige;
		private PrestigeCurrency _prestigeCurrency;
		private Researches _researches;
		private Statistics _statistics;
		private Students _students;
		private Time _time;
		private Theories _theories;
		private CustomTheories _customTheories;
		private Upgrades _upgrades;
		private Variables _variables;
		private ResetType _resetType;

		/// <summary>
		/// Sentinel cost built by applying Exp10 three times to 100, returned whenever a level
		/// can't be bought.
		/// </summary>
		private BigNumber _maxCost = BigNumber.From(100).Exp10().Exp10().Exp10();

		public class CostIndexOutOfRangeException : Exception
        {
            public CostIndexOutOfRangeException(string index) : base(Localization.Format(Localization.Get("ExpressionErrorIndexOut"), index)) { }
        }
	}
}
