/*
 * Each test drives the game through the headless harness and starts it at the main page with the
 * preface already marked seen. It then taps the rewards popup, the store or a minigame on the
 * screen, and reads the game's state back on the game's thread with App.Sync. The reflection
 * helpers reach private fields and methods of the popups, so a puzzle can be put one move from
 * solved before a real gesture on the board finishes it. Store ownership goes through the
 * CrossInAppBilling test hooks, and each test that sets it resets it in a finally block so later
 * tests start with nothing owned. ScoreLog stands in for the game services to capture submitted
 * scores, which ClaimAndCheck compares with the stored best time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExponentialIdle.View;
using Plugin.InAppBilling;
using Plugin.LatestVersion;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// Rewards, ads, purchases and the minigames, used on the screen as the start runs them. The
    /// store answers unpaid; only CrossInAppBilling.OwnForTest makes an item owned.
    /// </summary>
    public class JobsRewardsTests
    {
        /// <summary>
        /// The game services, keeping the puzzle scores handed to them.
        /// </summary>
        class ScoreLog : EmptyGameServices, IGameServices
        {
            /// <summary>
            /// One entry per submission, in call order, formatted as the label, then milliseconds,
            /// then moves; ClaimAndCheck expects exactly one.
            /// </summary>
            public List<string> Scores { get; } = new List<string>();

            /// <summary>
            /// Declaring IGameServices again on the subclass lets these explicit members replace
            /// the base class's members for calls made through the interface, while every other
            /// service member still comes from EmptyGameServices.
            /// </summary>
            void IGameServices.Submit15PuzzleEasyScore(double milliseconds, long moves, Session session) => Scores.Add($"15 easy {milliseconds} {moves}");
            void IGameServices.SubmitTorusPuzzleEasyScore(double milliseconds, long moves, Session session) => Scores.Add($"torus easy {milliseconds} {moves}");
            void IGameServices.SubmitArrowPuzzleEasyScore(double milliseconds, long moves, Session session) => Scores.Add($"arrow easy {milliseconds} {moves}");
        }

        /// <summary>
        /// Type.GetField with NonPublic|Instance finds only fields declared on the runtime type,
        /// not private fields of base classes. A wrong name makes GetField return null, so the call
        /// fails with a NullReferenceException rather than an assertion.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Writes a private field in place; the popup keeps using whatever the field holds
        /// afterwards.
        /// </summary>
        static void SetField(object owner, string name, object value) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);

        /// <summary>
        /// Invokes a private parameterless instance method. FifteenGame uses it so the puzzle
        /// recomputes its gap after SetField replaces the grid.
        /// </summary>
        static void Call(object owner, string name) =>
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, null);

        /// <summary>
        /// The game at its main page, past the preface (whose story hides the popups).
        /// </summary>
        static GameHarness Start(Action<App> setUp = null, IGameServices services = null) =>
            GameHarness.AtMainPage(app =>
            {
                // Set before the caller's setUp, so a test can still change the preface flag if it
                // needs to.
                app.Story.Preface.IsUnlocked = true;
                // Runs while the harness prepares the save, so the game starts with these values
                // already loaded.
                setUp?.Invoke(app);
            }, services);

        static RewardsPopup OpenRewards(GameHarness game)
        {
            // The harness shows images as their file name in angle brackets, which is how image
            // buttons are tapped.
            game.Tap("<rewards.png>");
            // IsType fails unless the top content is exactly a RewardsPopup, and returns it
            // already cast.
            return Assert.IsType<RewardsPopup>(game.TopContent);
        }

        /// <summary>
        /// Opens the easy size of an unlocked minigame from the rewards popup.
        /// </summary>
        static T OpenEasy<T>(GameHarness game, string minigame) where T : PopupContentView
        {
            // The rewards popup stays under a closed puzzle, so a second puzzle in the same test
            // is opened without stacking another rewards popup.
            if (!(game.TopContent is RewardsPopup))
                OpenRewards(game);
            game.Tap(minigame);
            game.Tap("Easy");
            // Waits for the board to be laid out square with a nonzero width, so the later drags
            // and taps land on real cells.
            Assert.True(game.RunUntil(() => game.TopContent is T && game.Find<Grid>("GameGrid") is Grid grid && grid.Width > 0 && grid.Height == grid.Width));
            return (T)game.TopContent;
        }

        /// <summary>
        /// The puzzle's claim after a solve, and what it hands on: stars, best time, score.
        /// </summary>
        static void ClaimAndCheck(GameHarness game, ScoreLog services, Minigame minigame, int size, string score)
        {
            // The claim button only becomes visible once the board counts as solved.
            var claim = game.Find<Button>("ClaimButton");
            Assert.True(game.RunUntil(() => claim.IsVisible));
            // Read after the solve, so it is the time just recorded for this size.
            var best = game.App.Sync(() => minigame.GetBestTime(size));
            // A single entry equal to the stored best shows the score was submitted once, with the
            // recorded time and moves.
            Assert.Equal(new[] { $"{score} {best.Time} {best.Moves}" }, services.Scores);

            game.Tap(claim);
            // An easy board pays 1 star at a star chance of 0, matching the reward table tested
            // further down.
            Assert.Equal(1, game.App.Sync(() => game.App.Stars.MinigameAmount.ToDouble()));
            // The button hides after the claim, so the same solve cannot be claimed twice.
            Assert.False(claim.IsVisible);
        }

        [Fact]
        public void OpeningRewardsOffersTheAdThePermanentBonusAndTheLockedMinigames()
        {
            using var game = Start();

            var rewards = OpenRewards(game);

            string screen = game.Render();
            Assert.Contains("Watch an ad", screen);
            Assert.Contains("Permanent bonus", screen);
            Assert.Contains("Arrow puzzle", screen);
            // The lock image is shown while the 15-puzzle is not bought, and the time label stays
            // hidden while no ad reward is running.
            Assert.True(Field<Image>(rewards, "FifteenLock").IsVisible);
            Assert.False(Field<Label>(rewards, "TimeLabel").IsVisible);
        }

        [Fact]
        public void TheBlankAdGivesTwoHoursOfHalfAgainFasterTime()
        {
            using var game = Start();
            OpenRewards(game);

            // The test ad finishes at once and reports the reward, so no video has to be waited
            // out.
            game.Tap("Watch an ad");

            App app = game.App;
            Assert.True(game.RunUntil(() => app.Sync(() => app.Statistics.AdWatchedCount) == 1));
            // End time minus now; the 119 to 120 minute range allows for the seconds the test has
            // already taken.
            TimeSpan left = app.Sync(() => app.Rewards.EndTime.Value) - DateTime.UtcNow;
            Assert.InRange(left.TotalMinutes, 119, 120);
            // An active ad reward speeds time by half again, giving 1.5.
            Assert.Equal(1.5, app.Sync(() => app.Time.DeltaMultiplier.ToDouble()));
            // The countdown has already lost a few seconds from 2:00:00, so it shows 1:59:.
            Assert.True(game.RunUntil(() => game.Render().Contains("Time left: 1:59:")));
            // The reward's end time is written into the save stored under the current slot's name.
            Assert.Contains("RewardsEndtimeUtc", Xamarin.Essentials.Preferences.Get(Serializer.GetCurrentStateName(), ""));
        }

        [Fact]
        public void APopupThatTheVideoHidesLetsGoOfTheGameWhenClosedAfterItComesBack()
        {
            using var game = Start();
            var rewards = OpenRewards(game);
            // On a phone the video covers the game, so the popup disappears while it plays.
            Action hide = rewards.OnDisappearing;
            // AppServices.Instance is shared, so the handler is removed straight after the tap to
            // keep it out of other tests.
            AppServices.Instance.Ads.Rewarded += hide;
            game.Tap("Watch an ad");
            AppServices.Instance.Ads.Rewarded -= hide;
            // Simulates the video ending, so the popup appears again after disappearing.
            rewards.OnAppearing();

            Assert.True(game.Screen.Back() && game.RunUntil(() => game.TopPopup == null));
            // The disappear and appear pair must not leave the closed popup subscribed to
            // TickCompleted.
            Assert.DoesNotContain(game.App.TimeUpdater.TickCompleted.GetInvocationList(), handler => handler.Target == rewards);
        }

        [Fact]
        public void BuyingRemoveAdsEndsInTheStoresRefusalAndLeavesTheGameUnpaid()
        {
            using var game = Start();
            OpenRewards(game);

            game.Tap("Permanent bonus");
            Assert.True(game.RunUntil(() => game.Render().Contains("Remove the ads for good")));
            // Confirms the purchase dialog; the test store then refuses it.
            game.Tap("Yes");

            Assert.True(game.RunUntil(() => game.Render().Contains("Billing seems to be unavailable")));
            // A refused purchase changes neither the flag nor the speed, which stays at 1.
            Assert.False(game.App.Sync(() => game.App.Session.RemoveAdsPurchased));
            Assert.Equal(1, game.App.Sync(() => game.App.Time.DeltaMultiplier.ToDouble()));
        }

        [Fact]
        public void RemoveAdsTheStoreOwnsIsRestoredAndItsToggleSwitchesTheBonus()
        {
            // Owned before the start, so the start's check of the store finds it.
            CrossInAppBilling.OwnForTest(InAppPurchase.ProductIdRemoveAds);
            try
            {
                using var game = Start();
                App app = game.App;
                Assert.True(game.RunUntil(() => app.Sync(() => app.Session.RemoveAdsPurchased)));
                // The restore message is a popup and must be dismissed before the rewards popup
                // can be opened.
                Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("InAppRestoreMsg"))));
                Assert.True(game.Screen.Back());
                OpenRewards(game);

                // Once remove-ads is bought, the ad button is gone from the rewards popup.
                Assert.DoesNotContain("Watch an ad", game.Render());
                game.Tap("Permanent bonus");
                // The permanent bonus entry now acts as a toggle: the first tap switches the bonus
                // on (1.5), the second switches it off (1).
                Assert.True(app.Sync(() => app.Session.RemoveAdsActive));
                Assert.Equal(1.5, app.Sync(() => app.Time.DeltaMultiplier.ToDouble()));
                game.Tap("Permanent bonus");
                Assert.Equal(1, app.Sync(() => app.Time.DeltaMultiplier.ToDouble()));
            }
            finally
            {
                CrossInAppBilling.ResetForTest();
            }
        }

        [Fact]
        public void RestoringGrantsRemoveAdsOnlyWhenTheStoreOwnsIt()
        {
            using var game = Start();
            // The button is hidden on Android, as here; on iOS it is shown and pressed.
            var restore = Field<Button>(OpenRewards(game), "RestorePurchasesButton");
            App app = game.App;

            // SendClicked raises Clicked even on a hidden button.
            restore.SendClicked();
            // Lets the restore attempt finish before the negative check, so the check does not
            // pass merely because nothing has run yet.
            game.RunPending();
            Assert.False(app.Sync(() => app.Session.RemoveAdsPurchased));

            CrossInAppBilling.OwnForTest(InAppPurchase.ProductIdRemoveAds);
            try
            {
                // The same button, pressed again once the store owns the item, now grants it.
                restore.SendClicked();
                Assert.True(game.RunUntil(() => app.Sync(() => app.Session.RemoveAdsPurchased)));
            }
            finally
            {
                CrossInAppBilling.ResetForTest();
            }
        }

        [Fact]
        public void DonatingEndsInTheStoresRefusalAndLeavesTheTierUnpaid()
        {
            using var game = Start();
            game.Tap("<settings.png>");
            game.Tap("Donate");

            // Donate2Button is the second donation tier.
            var donate2 = game.Find<Button>("Donate2Button");
            game.Tap(donate2);

            Assert.True(game.RunUntil(() => game.Render().Contains("Billing seems to be unavailable")));
            Assert.False(game.App.Sync(() => game.App.Session.Donate2Purchased));
            // The unpaid tier's button keeps its full opacity.
            Assert.Equal(1, donate2.Opacity);
        }

        [Fact]
        public void TheStartClearsAPurchaseTheStoreDoesNotHoldAndTakesOneItHolds()
        {
            // The store holds only the third donation, while the save below claims remove-ads.
            CrossInAppBilling.OwnForTest(InAppPurchase.ProductDonate3);
            try
            {
                using var game = Start(app =>
                {
                    // Both flags are set so the start has an active bonus to take away.
                    app.Session.RemoveAdsPurchased = true;
                    app.Session.RemoveAdsActive = true;
                });

                App app = game.App;
                // The start checks against the store: it drops remove-ads and grants the third
                // donation.
                Assert.True(game.RunUntil(() => app.Sync(() => !app.Session.RemoveAdsPurchased && app.Session.Donate3Purchased)));
                // With remove-ads cleared, the speed falls back from 1.5 to 1.
                Assert.Equal(1, app.Sync(() => app.Time.DeltaMultiplier.ToDouble()));
                Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("InAppRestoreMsg"))));
            }
            finally
            {
                CrossInAppBilling.ResetForTest();
            }
        }

        [Fact]
        public void ANewerVersionIsOfferedAtTheStartAndOpensTheStore()
        {
            // The version check's test hook reports a newer version; it is switched back off in
            // finally.
            CrossLatestVersion.NewerVersionForTest(true);
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            try
            {
                using var game = Start();
                Assert.True(game.RunUntil(() => game.Render().Contains("A new version of the game is available.")));

                Console.SetOut(printed);
                game.Tap("Yes");
                Assert.True(game.RunUntil(() => printed.ToString().Contains("App store: would open this app's page")));
            }
            finally
            {
                Console.SetOut(console);
                CrossLatestVersion.NewerVersionForTest(false);
            }
        }

        [Fact]
        public void AMinigameUnlocksForItsStarsAndIsRefusedWithTooFew()
        {
            // 80 tick stars are enough for the 15-puzzle's 10 but not enough for the arrow puzzle.
            using var game = Start(app => app.Stars.TickAmount = BigNumber.From(80));
            App app = game.App;
            var rewards = OpenRewards(game);
            // Achievements may pay stars meanwhile, so the spent stars are compared.
            double spent = app.Sync(() => app.Stars.PermanentUsedAmount.ToDouble());

            game.Tap("Arrow puzzle");
            // With too few stars, the refusal is shown and nothing is bought.
            Assert.True(game.RunUntil(() => game.Render().Contains("You do not have enough stars.")));
            game.Tap("Close");
            game.Tap("15-puzzle");
            game.Tap("Yes");

            Assert.True(app.Sync(() => app.Minigames.Fifteen.IsAvailable));
            Assert.False(app.Sync(() => app.Minigames.Torus.IsAvailable));
            // Only the 15-puzzle's 10 stars are added to the stars already spent.
            Assert.Equal(spent + 10, app.Sync(() => app.Stars.PermanentUsedAmount.ToDouble()));
            // The rewards popup refreshes while open, so the lock disappears without reopening it.
            Assert.False(Field<Image>(rewards, "FifteenLock").IsVisible);
        }

        [Fact]
        public void TheFifteenPuzzleSolvedOnTheBoardPaysItsStarKeepsTheBestTimeAndSubmitsIt()
        {
            var services = new ScoreLog();
            using var game = Start(app => app.Minigames.Fifteen.IsAvailable = true, services);
            var puzzle = OpenEasy<FifteenGame>(game, "15-puzzle");
            // One slide from solved: tile 8 left of its square.
            SetField(puzzle, "_grid", new[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 9, 8 } });
            // The puzzle tracks its gap apart from the grid, so the gap has to be found again
            // after the grid is replaced.
            Call(puzzle, "FindGap");

            game.Drag(game.Find<Grid>("GameGrid"), 9);

            ClaimAndCheck(game, services, game.App.Minigames.Fifteen, 3, "15 easy");
        }

        [Fact]
        public void TheTorusPuzzleSolvedOnTheBoardPaysItsStarKeepsTheBestTimeAndSubmitsIt()
        {
            var services = new ScoreLog();
            using var game = Start(app => app.Minigames.Torus.IsAvailable = true, services);
            var puzzle = OpenEasy<TorusGame>(game, "Torus puzzle");
            // One swipe from solved: the top row turned right by one.
            SetField(puzzle, "_grid", new[,] { { 3, 1, 2 }, { 4, 5, 6 }, { 7, 8, 9 } });

            game.Drag(game.Find<Grid>("GameGrid"), 2, 1);

            ClaimAndCheck(game, services, game.App.Minigames.Torus, 3, "torus easy");
        }

        [Fact]
        public void TheArrowPuzzleSolvedOnTheBoardPaysItsStarKeepsTheBestTimeAndSubmitsIt()
        {
            var services = new ScoreLog();
            using var game = Start(app => app.Minigames.Arrow.IsAvailable = true, services);
            var puzzle = OpenEasy<ArrowGame>(game, "Arrow puzzle");
            // One tap from solved: the middle tap turns every tile, so each is a quarter short.
            SetField(puzzle, "_grid", new[,] { { 3, 3, 3 }, { 3, 3, 3 }, { 3, 3, 3 } });

            // _gridFrames is indexed by row and column like _grid, so [1, 1] is the middle tile.
            game.Tap(Field<Frame[,]>(puzzle, "_gridFrames")[1, 1]);

            // The arrow puzzle's easy size comes from the minigame instead of a literal 3.
            ClaimAndCheck(game, services, game.App.Minigames.Arrow, game.App.Minigames.Arrow.EasySize, "arrow easy");
        }

        [Fact]
        public void RewardsStackFromTheOldEndAreCappedAt74HoursAndLapse()
        {
            using var phone = new GameHarness();
            using var app = new App();
            Rewards rewards = app.Rewards;

            // A second reward adds two more hours from the first one's end: 2 h + 2 h gives about
            // 240 minutes.
            rewards.ApplyReward();
            rewards.ApplyReward();
            Assert.InRange((rewards.EndTime.Value - DateTime.UtcNow).TotalMinutes, 239, 240);
            Assert.True(rewards.CanHaveReward());
            // Stacking only lengthens the reward; the speed stays at 1.5 and does not become 2.25.
            Assert.Equal(1.5, app.Time.DeltaMultiplier.ToDouble());

            // About 4 h plus 80 h would be 84 h, so the end time is capped at 74 h.
            rewards.ApplyReward(TimeSpan.FromHours(80));
            Assert.InRange((rewards.EndTime.Value - DateTime.UtcNow).TotalHours, 73.99, 74);
            // At the cap, no further ad reward is offered.
            Assert.False(rewards.CanHaveReward());

            // Both bonuses multiply; a lapsed ad reward leaves the permanent one.
            app.Session.RemoveAdsPurchased = true;
            app.Session.RemoveAdsActive = true;
            // With both bonuses on, 1.5 × 1.5 gives 2.25.
            Assert.Equal(2.25, app.Time.DeltaMultiplier.ToDouble());
            // Updating at 75 h passes the 74 h end, so the reward lapses and its end time is
            // cleared.
            rewards.Update(DateTime.UtcNow.AddHours(75));
            Assert.Null(rewards.EndTime);
            Assert.Equal(1.5, app.Time.DeltaMultiplier.ToDouble());
        }

        [Fact]
        public void MinigameRewardsFollowTheSizeAndGrowWithTheStarChance()
        {
            var minigames = new Minigames();

            // At chance 0, the 15-puzzle pays 1, 3 and 6 for sizes 3, 4 and 5, and 0 for size 7.
            Assert.Equal(new[] { 1, 3, 6, 0 }, new[] { 3, 4, 5, 7 }.Select(s => minigames.Fifteen.GetReward(s, 0)));
            // A chance of 0.01 is below 1 in 50, so the torus gives the same base rewards as at 0.
            Assert.Equal(new[] { 1, 8, 14 }, new[] { 3, 5, 6 }.Select(s => minigames.Torus.GetReward(s, 0.01)));
            Minigame arrow = minigames.Arrow;
            Assert.Equal(new[] { 1, 8, 14, 25 }, new[] { arrow.EasySize, arrow.MediumSize, arrow.HardSize, arrow.ExpertSize }.Select(s => arrow.GetReward(s, 0)));
            // Above a chance of 1 in 50, the reward grows with it (truncated).
            Assert.Equal(15, minigames.Fifteen.GetReward(4, 0.1));
            Assert.Equal(4, minigames.Fifteen.GetReward(3, 0.099));
        }

        [Fact]
        public void AnUnsolvedTorusOrArrowBoardShowsNoClaimAndPaysNothingWhenLeft()
        {
            using var game = Start(app =>
            {
                app.Minigames.Torus.IsAvailable = true;
                app.Minigames.Arrow.IsAvailable = true;
            });

            var torus = OpenEasy<TorusGame>(game, "Torus puzzle");
            // The top row is turned as in the solved test, and the bottom row is also out of
            // order.
            SetField(torus, "_grid", new[,] { { 3, 1, 2 }, { 4, 5, 6 }, { 8, 9, 7 } });
            game.Drag(game.Find<Grid>("GameGrid"), 2, 1);
            // The drag fixes the top row only, so the board stays unsolved.
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 8, 9, 7 } }, Field<int[,]>(torus, "_grid"));
            Assert.False(game.Find<Button>("ClaimButton").IsVisible);
            game.Tap("<close.png>");

            var arrow = OpenEasy<ArrowGame>(game, "Arrow puzzle");
            // Every tile is one turn short except the corner at [2, 2], which is two short.
            SetField(arrow, "_grid", new[,] { { 3, 3, 3 }, { 3, 3, 3 }, { 3, 3, 2 } });
            game.Tap(Field<Frame[,]>(arrow, "_gridFrames")[1, 1]);
            // The middle tile wraps from 3 to 0, while the corner only reaches 3, so the board is
            // still unsolved.
            Assert.True(game.RunUntil(() => Field<int[,]>(arrow, "_grid")[1, 1] == 0));
            Assert.False(game.Find<Button>("ClaimButton").IsVisible);
            game.Tap("<close.png>");

            // Leaving unsolved boards pays no minigame stars and records no best time.
            Assert.True(game.App.Sync(() => game.App.Stars.MinigameAmount.IsZero));
            Assert.Empty(game.App.Sync(() => game.App.Minigames.Arrow.BestTimes));
        }
    }
}
