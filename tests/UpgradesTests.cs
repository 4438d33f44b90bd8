/*
 * Checks each upgrade family on a full App: what buying it changes and which reset layer undoes
 * it. The constructor keeps references to App's parts, so the tests read the same objects that
 * Prestige.Perform resets. Every purchase goes through the shared Buyer. In these tests, regular
 * upgrades last until Prestige, prestige upgrades until Supremacy, supremacy upgrades until
 * Graduation and star bonuses until FullReset. The star bonus tests also show Respec returning
 * spent stars.
 */
using System;
using ExponentialIdle;
using ExponentialIdle.Controller;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class UpgradesTests : IDisposable
    {
        private readonly App _app;
        private readonly Time _time;
        private readonly Function _function;
        private readonly PrestigeCurrency _prestigeCurrency;
        private readonly Automation _automation;
        private readonly Stars _stars;
        private readonly Minigames _minigames;
        private readonly Buyer _buyer;
        private readonly Variables _variables;
        private readonly Upgrades _upgrades;
        private readonly StarBonuses _starBonuses;

        public UpgradesTests()
        {
            Localization.CreateLanguages();
            _app = new App();
            _time = _app.Time;
            _function = _app.Function;
            _prestigeCurrency = _app.PrestigeCurrency;
            _automation = _app.Automation;
            _stars = _app.Stars;
            _minigames = _app.Minigames;
            _buyer = _app.Buyer;
            _variables = _app.Variables;
            _upgrades = _app.Upgrades;
            _starBonuses = _app.StarBonuses;
        }

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Resets go through Prestige.Perform, not through the Reset of each part, so all parts
        /// reset together as one layer.
        /// </summary>
        private void Perform(ResetType resetType) => _app.Prestige.Perform(resetType);

        private void Buy(Buyable buyable, int amount = 1) => _buyer.Buy(buyable, amount);

        [Fact]
        public void RegularUpgradesActUntilPrestige()
        {
            // f is set high so the regular upgrades can be afforded. Their cost comes out of f, as
            // the first assertion checks.
            _function.Value = BigNumber.From(1e100);
            var delta = _upgrades.RegularUpgradeList[0];
            var factorOfX = _upgrades.RegularUpgradeList[1];
            var unlockS = _upgrades.RegularUpgradeList[4];

            // Two levels take the time delta from 1 to 4, a factor of 2 per level.
            Buy(delta, 2);
            Buy(factorOfX);
            Buy(unlockS);

            Assert.True(_function.Value < BigNumber.From(1e100));
            Assert.Equal(4.0, _time.Delta.ToDouble(), 9);
            Assert.Equal(2.0, _variables.VariableList[0].Factor.ToDouble(), 9);
            // The fifth regular upgrade makes the fourth variable available.
            Assert.True(_variables.VariableList[3].IsAvailable);

            Perform(ResetType.Prestige);

            Assert.Equal(0, delta.Level + factorOfX.Level + unlockS.Level);
            Assert.Equal(1.0, _time.Delta.ToDouble(), 9);
            Assert.Equal(1.0, _variables.VariableList[0].Factor.ToDouble(), 9);
            Assert.False(_variables.VariableList[3].IsAvailable);
        }

        [Fact]
        public void PrestigeUpgradesShowWithMuAndLastUntilSupremacy()
        {
            var exponentOfX = _upgrades.PrestigeUpgradeList[0];
            // Hidden while mu is zero, and shown once mu is 100.
            Assert.False(exponentOfX.IsAvailable);

            _prestigeCurrency.Prestige = BigNumber.From(100);
            Assert.True(exponentOfX.IsAvailable);
            Buy(exponentOfX);
            // The first level costs 10 mu and raises the first variable's exponent from 1 to 1.05.
            Assert.Equal(90.0, _prestigeCurrency.Prestige.ToDouble(), 9);
            Assert.Equal(1.05, _variables.VariableList[0].Exponent.ToDouble(), 9);

            Perform(ResetType.Prestige);
            // A prestige leaves the exponent in place. A supremacy removes both the level and its
            // effect.
            Assert.Equal(1.05, _variables.VariableList[0].Exponent.ToDouble(), 9);

            Perform(ResetType.Supremacy);
            Assert.Equal(0, exponentOfX.Level);
            Assert.Equal(1.0, _variables.VariableList[0].Exponent.ToDouble(), 9);
        }

        [Fact]
        public void SupremacyUpgradesLastUntilGraduation()
        {
            var layer = _upgrades.GetCheapestLevel1SupremacyUpgrade();
            var higher = _upgrades.HigherVariablesExponentUpgrade;
            // PrestigePopup tells the player that supremacy needs dψ > 1.5.
            Assert.Equal(1.5, layer.CostModel.GetCost(0).ToDouble(), 9);

            _prestigeCurrency.Supremacy = BigNumber.From(100);
            Buy(layer);
            Buy(higher);
            // The first supremacy upgrade adds one function layer.
            Assert.Equal(1, _function.ActiveLayerCount);
            Assert.Equal(1.05, _variables.VariableList[19].Exponent.ToDouble(), 9);
            Assert.Equal(1.0, _variables.VariableList[5].Exponent.ToDouble(), 9);

            Perform(ResetType.Supremacy);
            // Both supremacy upgrades survive a supremacy. Graduation is the first reset here that
            // clears them, taking the layer count and exponent back.
            Assert.Equal(1, _function.ActiveLayerCount);
            Assert.Equal(1.05, _variables.VariableList[6].Exponent.ToDouble(), 9);

            Perform(ResetType.Graduation);
            Assert.Equal(0, layer.Level + higher.Level);
            Assert.Equal(0, _function.ActiveLayerCount);
            Assert.Equal(1.0, _variables.VariableList[6].Exponent.ToDouble(), 9);
        }

        [Fact]
        public void CheapestAffordableSupremacyUpgradeSkipsMaxedOnes()
        {
            var layer = _upgrades.GetCheapestLevel1SupremacyUpgrade();
            // On a fresh App, the cheapest affordable pick is the same as the cheapest level-one
            // pick.
            Assert.Same(layer, _upgrades.GetCheapestAffordableSupremacyUpgrade());

            // Setting BoughtLevel to MaxLevel removes an upgrade from the choice, so the next
            // cheapest is returned, and null once both are maxed.
            layer.BoughtLevel = layer.MaxLevel;
            Assert.Same(_upgrades.HigherVariablesExponentUpgrade, _upgrades.GetCheapestAffordableSupremacyUpgrade());

            _upgrades.HigherVariablesExponentUpgrade.BoughtLevel = _upgrades.HigherVariablesExponentUpgrade.MaxLevel;
            Assert.Null(_upgrades.GetCheapestAffordableSupremacyUpgrade());
        }

        [Fact]
        public void StarBonusesUnlockWhatTheyNameUntilFullReset()
        {
            // 1000 stars are enough for one level of every star bonus in the loop.
            _stars.TapAmount = BigNumber.From(1000);
            foreach (var bonus in _starBonuses.StarBonusList)
            {
                Buy(bonus);
            }

            Assert.True(_automation.BuyAllButton);
            Assert.True(_automation.VariableAutoBuyer.IsEnabled);
            Assert.True(_automation.UpgradeAutoBuyer.IsEnabled);
            Assert.True(_automation.PrestigeEnable);
            Assert.True(_automation.SupremacyEnable);
            Assert.True(_time.AccelerationEnabled);
            Assert.True(_minigames.Arrow.IsAvailable);
            Assert.True(_variables.VariableList[4].IsAvailable);
            // The bonuses unlock the fifth variable but not the sixth, and the permanent y bonus
            // gives the second variable one free level.
            Assert.False(_variables.VariableList[5].IsAvailable);
            Assert.Equal(1, _variables.VariableList[1].FreeLevel);
            Assert.Equal(2.0, _time.BaseDelta.ToDouble(), 9);

            // Time.Reset leaves the free dt to the update that follows the resets.
            Perform(ResetType.Graduation);
            Assert.Equal(2.0, _time.BaseDelta.ToDouble(), 9);
            Assert.True(_variables.VariableList[4].IsAvailable);
            Assert.Equal(1, _variables.VariableList[1].FreeLevel);

            Perform(ResetType.FullReset);
            // FullReset takes the star bonus levels back, and with them the automation and the
            // fifth variable.
            Assert.Equal(0, _starBonuses.AutoPrestigeBonus.Level);
            Assert.False(_automation.PrestigeEnable);
            Assert.False(_variables.VariableList[4].IsAvailable);
        }

        [Fact]
        public void RespecReturnsTheStars()
        {
            _stars.TapAmount = BigNumber.From(1000);
            Buy(_starBonuses.VariableBonus, 3);
            Buy(_starBonuses.AutoPrestigeBonus);
            var permanentY = _starBonuses.StarBonusList[2];
            Buy(permanentY, 4);
            // UsedAmount after all the purchases, compared with the value after each respec.
            var spent = _stars.UsedAmount;

            // Levels 1 to 4 of y cost 1 + 2 + 3 + 4.
            Assert.Equal(10.0, _starBonuses.GetInvestedStarsOfPermanentVariables().ToDouble(), 9);
            // This respec returns only those 10 stars. The free level goes, while the automation
            // bought with stars stays enabled.
            _starBonuses.Respec(StarBonuses.RespecType.PermanentVariables);
            Assert.Equal(spent.ToDouble() - 10, _stars.UsedAmount.ToDouble(), 9);
            Assert.Equal(0, _variables.VariableList[1].FreeLevel);
            Assert.True(_automation.PrestigeEnable);

            // Respec All returns every spent star and undoes the bonuses, including automation and
            // the fifth variable.
            _starBonuses.Respec(StarBonuses.RespecType.All);
            Assert.True(_stars.UsedAmount.IsZero);
            Assert.False(_automation.PrestigeEnable);
            Assert.False(_variables.VariableList[4].IsAvailable);
        }
    }
}
