/*
 * Checks achievements and story chapters through TimeUpdater.DoUnlockables on a full App,
 * recording each unlock through the events. Where a one-time unlock is checked, the pass is run
 * twice in a row, so an id reported again would show in the recorded list. The last test performs
 * Graduation and then FullReset to show which layer locks them again.
 */
using System.Collections.Generic;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// Achievements and story chapters as App joins them: the unlockables pass of TimeUpdater
    /// checks both, StarManager pays the stars and Prestige performs the resets.
    /// </summary>
    public class StoryTests
    {
        [Fact]
        public void AchievementUnlocksOnceAndPaysItsStarsOnce()
        {
            using var app = new App();
            // A first pass before the handler is added lets anything that unlocks at start happen
            // unseen, so the list records only what the change of f causes.
            app.TimeUpdater.DoUnlockables();
            var unlocked = new List<int>();
            app.Achievements.AchievementUnlocked += achievement => unlocked.Add(achievement.Id);
            var stars = app.Stars.AchievementAmount;

            // Achievement 0 asks for f >= 10 and is worth one star.
            app.Function.Value = BigNumber.From(10);
            app.TimeUpdater.DoUnlockables();
            app.TimeUpdater.DoUnlockables();

            Assert.Equal(new[] { 0 }, unlocked);
            // The star count read before the unlock, plus one, must equal the count now, so
            // exactly one star was paid despite two passes.
            Assert.Equal((stars + BigNumber.One).ToDouble(), app.Stars.AchievementAmount.ToDouble());
        }

        [Fact]
        public void ChapterUnlocksWhenItsConditionHoldsAndCanBeTriggeredAgain()
        {
            using var app = new App();
            var told = new List<int>();
            app.Story.ChapterUnlocked += chapter => told.Add(chapter.Id);

            app.TimeUpdater.DoUnlockables();
            // The Preface, chapter 0, unlocks on the first pass with nothing set.
            Assert.Equal(new[] { 0 }, told);
            Assert.Equal("Preface", app.Story.Preface.Title);

            // Chapter 2, before the prestige instructions, comes with the first prestige.
            app.Statistics.PrestigeCount = 1;
            app.TimeUpdater.DoUnlockables();
            app.TimeUpdater.DoUnlockables();
            Assert.Equal(new[] { 0, 2 }, told);

            app.Story.TriggerChapter(app.Story.Preface);
            // TriggerChapter raises ChapterUnlocked again for a chapter that is already unlocked,
            // so the list gains a second 0.
            Assert.Equal(new[] { 0, 2, 0 }, told);
        }

        [Fact]
        public void OnlyAFullResetLocksTheStoryAndTheAchievementsAgain()
        {
            using var app = new App();
            app.Function.Value = BigNumber.From(10);
            app.TimeUpdater.DoUnlockables();
            app.Story.QEDChapter.IsUnlocked = true;
            // Checked before any reset, so the later check shows FullReset bringing the cap back
            // to the first infinity.
            Assert.Equal(Prestige.FourthInfinity, app.Prestige.Infinity);

            app.Prestige.Perform(ResetType.Graduation);
            Assert.True(app.Story.Preface.IsUnlocked);
            Assert.True(app.Story.QEDChapter.IsUnlocked);
            Assert.True(app.Achievements.AchievementList.Exists(achievement => achievement.Id == 0 && achievement.IsUnlocked));

            app.Prestige.Perform(ResetType.FullReset);
            Assert.True(app.Story.ChapterList.TrueForAll(chapter => !chapter.IsUnlocked));
            Assert.True(app.Achievements.AchievementList.TrueForAll(achievement => !achievement.IsUnlocked));
            Assert.Equal(Prestige.FirstInfinity, app.Prestige.Infinity);
        }
    }
}
