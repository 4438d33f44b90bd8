/*
 * Checks two model pieces that work without an App. The stepwise power sum from TheoryUtils is
 * compared with sums worked out by hand, and past double range it is compared through its
 * logarithm. The Achievement lifecycle is followed through unlocking, a partial reset, a full
 * reset and an inactive entry.
 */
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class ModelPiecesTests
    {
        [Theory]
        // Each level adds base^(level / step): 1 per level up to 10, then 2, then 4.
        [InlineData(0, 2, 10, 0, 0)]
        [InlineData(7, 2, 10, 0, 7)]
        [InlineData(10, 2, 10, 0, 10)]
        [InlineData(11, 2, 10, 0, 12)]
        [InlineData(25, 2, 10, 0, 10 + 20 + 5 * 4)]
        [InlineData(0, 2, 10, 1, 1)]
        [InlineData(25, 2, 10, 1, 51)]
        [InlineData(5, 3, 2, 0, 1 + 1 + 3 + 3 + 9)]
        public void StepwisePowerSumMultipliesTheGainEachStep(int level, double basePower, int stepLength, int offset, double expected)
        {
            // The offset is added to the sum once. Level 25 with offset 0 gives 10 + 20 + 20 = 50,
            // so offset 1 gives 51. Base 3 with step 2 multiplies the gain by 3 every two levels:
            // 1 + 1 + 3 + 3 + 9 = 17.
            Assert.Equal(expected, TheoryUtils.GetStepwisePowerSum(level, basePower, stepLength, offset).ToDouble(), 9);
        }

        [Fact]
        public void StepwisePowerSumGoesPastDoubleRange()
        {
            // Level 20000 with base 2, step 10: 10 * (2^2000 - 1) + 0 ≈ 10^(1 + 2000 log10 2).
            var value = TheoryUtils.GetStepwisePowerSum(20000, 2, 10);
            // The comparison uses log10 to six places because the value is near 10^603, which
            // cannot be turned into a double.
            Assert.Equal(1 + 2000 * System.Math.Log10(2), value.Log10().ToDouble(), 6);
        }

        [Fact]
        public void AchievementUnlocksOnceAndFullResetRelocksIt()
        {
            bool condition = false;
            // The lambda captures the local variable, so setting condition later changes what
            // TryUnlock sees without building a new achievement.
            var achievement = new Achievement(1, new AchievementCategory(0, ""), "", "", 3, () => condition);
            Assert.False(achievement.TryUnlock());

            condition = true;
            Assert.True(achievement.TryUnlock());
            Assert.True(achievement.IsUnlocked);
            // A second TryUnlock on an unlocked achievement returns false, which keeps the unlock
            // a one-time event.
            Assert.False(achievement.TryUnlock());

            // Supremacy leaves the unlock in place. FullReset clears it, and the condition, which
            // is still true, then unlocks it again.
            achievement.Reset(ResetType.Supremacy);
            Assert.True(achievement.IsUnlocked);
            achievement.Reset(ResetType.FullReset);
            Assert.False(achievement.IsUnlocked);
            Assert.True(achievement.TryUnlock());

            // A retired achievement no longer unlocks.
            var retired = new Achievement(2, new AchievementCategory(0, ""), "", "", 3, () => true) { IsActive = false };
            Assert.False(retired.TryUnlock());
        }
    }
}
