/*
 * Checks the core game state. Time composes its effective step from its multipliers. Stars turns
 * an amount and dt into a probability. Statistics folds cumulative function values upward across
 * the four reset types, and Encryption round-trips an exported state.
 */
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class CoreStateTests
    {
        [Fact]
        public void EffectiveDeltaComposesBaseDeltaRewardsAndAcceleration()
        {
            var time = new Time();
            time.Delta = BigNumber.From(2);
            time.FreeDelta = BigNumber.One;
            time.DeltaMultiplier = BigNumber.From(1.5);
            time.AccelerationMultiplier = BigNumber.Two;

            // With Delta 2, FreeDelta 1, DeltaMultiplier 1.5 and AccelerationMultiplier 2, the
            // multipliers come to 3 and the effective step to 9.
            Assert.Equal(3.0, time.DeltaMultipliers.ToDouble(), 9);
            Assert.Equal(9.0, time.EffectiveDelta.ToDouble(), 9);

            // A prestige restarts t only; a full reset clears the steps too.
            time.Value = BigNumber.Ten;
            time.Reset(ResetType.Prestige);
            Assert.True(time.Value.IsZero);
            Assert.Equal(9.0, time.EffectiveDelta.ToDouble(), 9);
            time.Reset(ResetType.FullReset);
            // After a full reset the effective step falls back to 1.
            Assert.Equal(1.0, time.EffectiveDelta.ToDouble(), 9);
        }

        [Fact]
        public void StarProbabilityGrowsWithTheDigitsOfDtAndCanHoldWholeStars()
        {
            var stars = new Stars();
            // The probability for 1 and 1 is the baseline; for 50 and 1000 it is 200 times that,
            // 50 × 4 against 1 × 1, with 4 the digit count of 1000.
            var perTap = stars.GetEffectiveProbability(1, 1);

            Assert.InRange(perTap, 0.0, 1.0);
            var probability = stars.GetEffectiveProbability(50, 1000);
            Assert.Equal(200 * perTap, probability, 9);
            // Here that is exactly 2, so a result above 1 stands for whole stars.
            Assert.Equal(2.0, probability, 9);
            // Even at double.MaxValue, a first argument of 0.1 keeps the result below 1.
            Assert.True(stars.GetEffectiveProbability(0.1, double.MaxValue) < 1);
        }

        [Fact]
        public void CumulativeValuesFoldIntoTheLayerAboveAcrossResets()
        {
            var function = new Function();
            var statistics = new Statistics(function);

            // Runs the four steps of a reset in a fixed order: statistics before, the function's
            // own reset, then the statistics reset and its follow-up.
            void perform(ResetType resetType)
            {
                statistics.PrePrestige(resetType);
                function.Reset(resetType);
                statistics.Reset(resetType);
                statistics.PostPrestige(resetType);
            }

            statistics.RealElapsedTimeSinceLastPrestige = 30;
            function.CumulativeValue = BigNumber.From(1e5);
            perform(ResetType.Prestige);
            function.CumulativeValue = BigNumber.From(1e3);

            Assert.Equal(1, statistics.PrestigeCount);
            Assert.Equal(30, statistics.DurationOfLastPrestige);
            Assert.Equal(0, statistics.RealElapsedTimeSinceLastPrestige);
            // Values fold up by multiplying: the 1e5 taken at the prestige times the 1e3 now
            // running gives 10^8 for both the supremacy and lifetime totals.
            Assert.Equal(8.0, statistics.SupremacyCumulativeFunctionValue.Log10().ToDouble(), 6);
            Assert.Equal(8.0, statistics.LifetimeCumulativeFunctionValue.Log10().ToDouble(), 6);

            perform(ResetType.Supremacy);
            function.CumulativeValue = BigNumber.From(1e2);

            Assert.Equal(1, statistics.SupremacyCount);
            // After the supremacy its own total restarts from the 1e2 now running, while the
            // graduation total holds 10^(8+2).
            Assert.Equal(2.0, statistics.SupremacyCumulativeFunctionValue.Log10().ToDouble(), 6);
            Assert.Equal(10.0, statistics.GraduationCumulativeFunctionValue.Log10().ToDouble(), 6);

            perform(ResetType.Graduation);

            Assert.Equal(1, statistics.GraduationCount);
            // Graduation clears its own total back to 1 (log 0), keeps the lifetime total at 10^10
            // and leaves the prestige count at 1.
            Assert.Equal(0.0, statistics.GraduationCumulativeFunctionValue.Log10().ToDouble(), 6);
            Assert.Equal(10.0, statistics.LifetimeCumulativeFunctionValue.Log10().ToDouble(), 6);
            Assert.Equal(1, statistics.PrestigeCount);

            perform(ResetType.FullReset);

            // Only a full reset clears the counts and the lifetime total.
            Assert.Equal(0, statistics.PrestigeCount);
            Assert.Equal(0.0, statistics.LifetimeCumulativeFunctionValue.Log10().ToDouble(), 6);
        }

        [Fact]
        public void ExportStringDecodesBackToTheState()
        {
            const string state = "{\"FunctionB\":\"1.5e3\"}";

            // Exporting must change the text, and Decrypt must return it unchanged.
            var exported = Encryption.Crypt(state, true);

            Assert.NotEqual(state, exported);
            Assert.Equal(state, Encryption.Decrypt(exported));
            // A text of the older scheme still reads back.
            Assert.Equal(state, Encryption.Decrypt(Encryption.Crypt(state, false)));
        }
    }
}
