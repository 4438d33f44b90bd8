/*
 * Exercises the theories on their own, with a Theories collection and a Buyer built without an
 * App. Start unlocks and activates a theory by id, and Tick advances only the active theory. The
 * tests run all nine theories through a first purchase, then follow publication, the staged lemmas
 * of theory 8 and the attractor milestone of theory 7. Several tests end with a FullReset to check
 * what returns to its starting state. _theories is shared within a test, so starting a theory
 * replaces the active one and Tick always acts on the last one started.
 */
using ExponentialIdle;
using ExponentialIdle.Controller;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class TheoriesTests
    {
        // Built as App builds them; TimeUpdater ticks the active theory with the elapsed time and
        // the reward multiplier, and purchases go through the Buyer.
        private readonly Theories _theories = new Theories();
        private readonly Buyer _buyer = new Buyer();

        private Theory Start(int id)
        {
            _theories.GetTheoryById(id, out Theory theory);
            theory.IsUnlocked = true;
            _theories.StartTheory(theory);
            return theory;
        }

        private void Tick(int count)
        {
            for (int i = 0; i < count; i++)
                _theories.ActiveTheory.DoTick(0.1, 1);
        }

        [Fact]
        public void EachTheoryGrowsItsFirstCurrencyOnceItsFirstUpgradeIsBought()
        {
            // The loop below covers every listed theory, so any added theory must also grow its
            // first currency after its first upgrade.
            Assert.Equal(9, _theories.TheoryList.Count);

            foreach (var theory in _theories.TheoryList)
            {
                Start(theory.Id);
                Tick(10);
                // Without an upgrade, ticks leave the first currency at zero. The theory's type
                // name is the failure message, which identifies the theory that failed.
                Assert.True(theory.CurrencyList[0].Value.IsZero, theory.GetType().Name);

                _buyer.Buy(theory.UpgradeList[0], 1);
                Assert.Equal(1, theory.UpgradeList[0].Level);
                Tick(20);
                Assert.True(theory.CurrencyList[0].Value > BigNumber.Zero, theory.GetType().Name);
            }
        }

        [Fact]
        public void PublishingResetsTheTheoryAndRaisesItsMultiplierOnlyWhenTauBeatsTheLastPublication()
        {
            var theory = Start(0);
            var rho = theory.CurrencyList[0];
            _buyer.Buy(theory.UpgradeList[0], 1);
            // Setting rho directly skips its slow growth. The check that tau is past half of rho
            // then ties tau to this value.
            rho.Value = BigNumber.From(1e10);
            Tick(10);
            var tau = theory.Tau;
            Assert.True(tau > rho.Value / BigNumber.Two);
            Assert.True(theory.CanPublish());
            // Before any publication, the bonus for LastPublication is exactly one.
            Assert.Equal(BigNumber.One, theory.GetBonus(theory.LastPublication));

            // Publishing resets the upgrade levels, so each later phase buys the first upgrade
            // again before ticking.
            _theories.PublishActiveTheory();
            Assert.True(rho.Value.IsZero);
            Assert.Equal(0, theory.UpgradeList[0].Level);
            Assert.Equal(tau, theory.LastPublication);
            var multiplier = theory.GetBonus(theory.LastPublication);
            Assert.True(multiplier > BigNumber.One);

            // Tau stays at its best, so publishing again gains nothing until rho passes it.
            Assert.False(theory.CanPublish());
            _buyer.Buy(theory.UpgradeList[0], 1);
            Tick(10);
            _theories.PublishActiveTheory();
            // A publication with a lower tau still resets the theory but leaves LastPublication
            // and the multiplier as they were.
            Assert.Equal(tau, theory.LastPublication);
            Assert.Equal(multiplier, theory.GetBonus(theory.LastPublication));

            _buyer.Buy(theory.UpgradeList[0], 1);
            // Raising rho to 1e12 lets tau pass its previous best, so the third publication raises
            // both.
            rho.Value = BigNumber.From(1e12);
            Tick(10);
            Assert.True(theory.CanPublish());
            _theories.PublishActiveTheory();
            Assert.True(theory.LastPublication > tau);
            Assert.True(theory.GetBonus(theory.LastPublication) > multiplier);
        }

        [Fact]
        public void ConvergenceTestStagesMoveOnlyOverProvenLemmasAndReset()
        {
            // Theory id 8 is cast to TheoryConvergenceTest to reach its stage methods.
            var theory = (TheoryConvergenceTest)Start(8);
            // Each level of this upgrade proves one lemma. Its level reaches 7 with completion at
            // 100, and it follows the stage shown when moving between stages.
            var lemma = theory.SingularUpgradeList[0];
            var rho = theory.CurrencyList[0];
            _buyer.Buy(theory.UpgradeList[0], 1);
            Tick(20);
            // Kept to show later that going back to the first stage restores this rho, not the rho
            // of later stages.
            var firstStageRho = rho.Value;

            // Proving lemma 1 pays its cost and shows the next stage with its own rho and upgrades.
            rho.Value = BigNumber.From(2e10);
            _buyer.Buy(lemma, 1);
            Assert.Equal(1, lemma.Level);
            Assert.True(rho.Value.IsZero);
            // Upgrade 0 belongs to the first stage and is hidden now. Id 100 is an upgrade of the
            // new stage.
            Assert.False(theory.UpgradeList[0].IsAvailable);
            Assert.True(theory.GetUpgradeById(100).IsAvailable);
            // Neither moving back nor moving forward is allowed while lemmas are still unproven.
            Assert.False(theory.CanGoToPreviousStage());
            Assert.False(theory.CanGoToNextStage());

            // Resetting the stage clears its upgrades, rho and q only.
            _buyer.Buy(theory.GetUpgradeById(100), 1);
            Tick(20);
            Assert.True(rho.Value > BigNumber.Zero);
            theory.ResetStage();
            Assert.True(rho.Value.IsZero);
            Assert.Equal(0, theory.GetUpgradeById(100).Level);
            Tick(20);
            // After ResetStage, ticks leave rho at zero, since the level of the upgrade that grew
            // it is gone.
            Assert.True(rho.Value.IsZero);

            // Once all seven lemmas are proven, earlier stages come back with their own rho.
            for (int i = 1; i < 7; i++)
            {
                // Each lemma is paid for, so rho is refilled before every purchase.
                rho.Value = BigNumber.From(1e30);
                _buyer.Buy(lemma, 1);
            }
            Assert.Equal(7, lemma.Level);
            Assert.Equal(100, theory.GetCompletion());
            Assert.True(theory.CanGoToPreviousStage());
            for (int i = 0; i < 7; i++)
                theory.GoToPreviousStage();
            Assert.Equal(0, lemma.Level);
            Assert.Equal(firstStageRho, rho.Value);
            Assert.True(theory.CanGoToNextStage());
            theory.GoToNextStage();
            Assert.Equal(1, lemma.Level);

            _theories.Reset(ResetType.FullReset);
            Assert.Null(_theories.ActiveTheory);
            Assert.False(theory.IsUnlocked);
            Assert.Equal(0, lemma.Level);
            Assert.Equal(0, theory.GetCompletion());
            Assert.True(rho.Value.IsZero);
        }

        [Fact]
        public void ChaosTheoryAttractorMovesWithItsMilestoneAndResets()
        {
            var theory = Start(7);
            var equation = theory.MilestoneUpgradeList[0];
            int clears = 0;
            // Counts calls to the clear-graph callback, so the change of attractor can be shown to
            // clear the graph exactly once.
            theory.ClearGraphRequested = () => clears++;
            // The starting equation text is kept to check that FullReset brings it back.
            var lorenz = theory.SecondaryEquation;
            var start = theory.Get3DGraphPoint();

            _buyer.Buy(theory.UpgradeList[0], 1);
            Tick(5);
            Assert.NotEqual(start.x, theory.Get3DGraphPoint().x);
            _theories.PublishActiveTheory();
            // Publishing returns the 3D point to its start, which is checked through the x
            // coordinate.
            Assert.Equal(start.x, theory.Get3DGraphPoint().x);

            // A milestone point buys the next attractor, which restarts the point and the graph.
            Assert.Equal(0, theory.GetMilestoneUpgradesLeft());
            // Setting TotalMilestoneDone gives one milestone point. Buying the equation upgrade
            // spends it, so none are left.
            theory.TotalMilestoneDone = 1;
            _buyer.Buy(equation, 1);
            Assert.Equal(1, equation.Level);
            Assert.Equal(0, theory.GetMilestoneUpgradesLeft());
            Assert.Equal(1, clears);
            // Invalidated before reading, so that the text shows the attractor that was just
            // bought.
            theory.InvalidateSecondaryEquation();
            Assert.Contains("400(y-x)", theory.SecondaryEquation);
            Assert.NotEqual(start.x, theory.Get3DGraphPoint().x);

            _theories.Reset(ResetType.FullReset);
            Assert.Equal(0, equation.Level);
            Assert.Equal(lorenz, theory.SecondaryEquation);
            Assert.Equal(start.x, theory.Get3DGraphPoint().x);
        }
    }
}
