/*
 * Plays the sliding puzzle on the headless phone. The puzzle opens as a popup, and its private
 * grid is read and replaced through reflection so each test starts two slides from solved. Slides
 * are made by dragging a finger over the board's squares, numbered from 1 row by row. The tests
 * check win detection and the claim button, that shuffles are solvable but unsolved, which tiles a
 * touch moves, how the reward is paid under each restart mode, and the one-handed flag. A cell
 * value of size × size marks the gap.
 */
using System;
using System.Linq;
using System.Reflection;
using ExponentialIdle.View;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The 15-puzzle, opened as its selector opens it and touched through the screen.
    /// </summary>
    public class FifteenGameTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Reads the private _grid, indexed by row and then column.
        /// </summary>
        static int[,] Board(FifteenGame puzzle) => (int[,])typeof(FifteenGame).GetField("_grid", Private).GetValue(puzzle);

        /// <summary>
        /// After the grid is written, FindGap and UpdateNumberPositions are called so the puzzle's
        /// gap position and its tiles follow the new array.
        /// </summary>
        static void SetBoard(FifteenGame puzzle, int[,] board)
        {
            typeof(FifteenGame).GetField("_grid", Private).SetValue(puzzle, board);
            typeof(FifteenGame).GetMethod("FindGap", Private).Invoke(puzzle, null);
            typeof(FifteenGame).GetMethod("UpdateNumberPositions", Private).Invoke(puzzle, null);
        }

        static GameHarness StartGame(Action<App> setUp = null) =>
            GameHarness.AtMainPage(app =>
            {
                // Past the preface, whose story hides the popups.
                app.Story.Preface.IsUnlocked = true;
                setUp?.Invoke(app);
            });

        /// <summary>
        /// Opens a 3 × 3 puzzle paying reward stars, set two slides from solved (7 and 8 to go left).
        /// </summary>
        static FifteenGame Open(GameHarness game, int reward = 1)
        {
            var puzzle = new FifteenGame(game.App, 3, () => reward);
            MinigameCallSite.ShowPopup(game.Page.Navigation, puzzle);
            // Waits until the popup shows this puzzle and its grid is laid out square with a
            // nonzero width, so the squares have their places on the screen.
            Assert.True(game.RunUntil(() => game.TopContent == puzzle && game.Find<Grid>("GameGrid") is Grid grid && grid.Width > 0 && grid.Height == grid.Width));
            // 9 is the gap, at square 7; tiles 7 and 8 sit at squares 8 and 9.
            SetBoard(puzzle, new[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 9, 7, 8 } });
            return puzzle;
        }

        static double MinigameStars(GameHarness game) => game.App.Sync(() => game.App.Stars.MinigameAmount.ToDouble());

        [Fact]
        public void OnlyASolvedBoardIsDetectedAndCanBeClaimed()
        {
            using var game = StartGame();
            Open(game);
            var board = game.Find<Grid>("GameGrid");
            var claim = game.Find<Button>("ClaimButton");

            // Square 8 holds tile 7, which slides left into the gap. The board is then one slide
            // short, so it cannot be claimed yet.
            game.Drag(board, 8);
            Assert.False(claim.IsVisible);
            Assert.True(game.Find<Button>("GiveUpButton").IsVisible);

            // Tile 8 slides left and the board is solved. The claim button takes the place of give
            // up, and a best time for size 3 is recorded.
            game.Drag(board, 9);
            Assert.True(claim.IsVisible);
            Assert.False(game.Find<Button>("GiveUpButton").IsVisible);
            Assert.NotNull(game.App.Sync(() => game.App.Minigames.Fifteen.GetBestTime(3)));
        }

        [Fact]
        public void AShuffleIsAlwaysSolvableAndNeverSolved()
        {
            using var game = StartGame();
            foreach (int size in new[] { 3, 4, 5 })
            {
                var puzzle = new FifteenGame(game.App, size, () => 1);
                for (int round = 0; round < 20; round++)
                {
                    typeof(FifteenGame).GetMethod("ShuffleGrid", Private).Invoke(puzzle, null);
                    int[] cells = Board(puzzle).Cast<int>().ToArray();

                    // A slide swaps the gap with a tile and moves it one square, so the order's
                    // parity always equals that of the gap's distance from its home corner.
                    int swaps = 0;
                    for (int i = 0; i < cells.Length; i++)
                        for (int j = i + 1; j < cells.Length; j++)
                            swaps += cells[j] < cells[i] ? 1 : 0;
                    // For example, size 3 with the gap at index 4 gives a distance of 1 + 1 = 2,
                    // so the inversion count must be even.
                    int gap = Array.IndexOf(cells, size * size);
                    int distance = (size - 1 - gap / size) + (size - 1 - gap % size);
                    Assert.Equal(distance % 2, swaps % 2);
                    // A shuffle that left the board in order would fail here.
                    Assert.NotEqual(Enumerable.Range(1, size * size), cells);
                }
                puzzle.OnDisappearing();
            }
        }

        [Fact]
        public void AMoveSlidesOnlyATileNextToTheGap()
        {
            using var game = StartGame();
            var puzzle = Open(game);
            var board = game.Find<Grid>("GameGrid");

            // The gap is at the bottom left: the far corner and the diagonal stay put.
            game.Drag(board, 3, 5);
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 9, 7, 8 } }, Board(puzzle));

            // Square 4 is above the gap, so tile 4 moves down and the gap takes its place.
            // _moveCount, a long, counts only this slide, since the earlier drag moved nothing.
            game.Drag(board, 4);
            Assert.Equal(new[,] { { 1, 2, 3 }, { 9, 5, 6 }, { 4, 7, 8 } }, Board(puzzle));
            Assert.Equal(1L, typeof(FifteenGame).GetField("_moveCount", Private).GetValue(puzzle));
        }

        [Fact]
        public void TheClaimPaysTheRewardOnceWhetherItRestartsOrCloses()
        {
            using var game = StartGame(app => app.Options.FifteenGameRestartMode = Options.PuzzleRestartModes.Disabled);
            // With restarts disabled, claiming closes the popup and pays the reward of 4.
            Open(game, 4);
            var board = game.Find<Grid>("GameGrid");
            game.Drag(board, 8);
            game.Drag(board, 9);
            game.Tap(game.Find<Button>("ClaimButton"));
            Assert.True(game.RunUntil(() => game.TopContent == null));
            Assert.Equal(4, MinigameStars(game));

            // With restarts enabled, the claim pays another 4, making 8, and the popup stays open.
            // It is closed by hand, and closing pays nothing more.
            game.App.Sync(() => game.App.Options.FifteenGameRestartMode = Options.PuzzleRestartModes.Enabled);
            Open(game, 4);
            board = game.Find<Grid>("GameGrid");
            game.Drag(board, 8);
            game.Drag(board, 9);
            game.Tap(game.Find<Button>("ClaimButton"));
            Assert.Equal(8, MinigameStars(game));
            game.Tap("<close.png>");
            Assert.True(game.RunUntil(() => game.TopContent == null));
            Assert.Equal(8, MinigameStars(game));
        }

        [Fact]
        public void ABoardSolvedWithinOneTouchIsSolvedWithOneHand()
        {
            using var game = StartGame();
            Open(game);
            var board = game.Find<Grid>("GameGrid");
            game.Drag(board, 8);
            game.Drag(board, 9);
            // Two separate touches solve the board but leave the one-handed flag unset.
            Assert.False(game.App.Sync(() => game.App.Achievements.FlagOneHandedPuzzler));
            game.Tap("<close.png>");

            // With hover control, one finger dragged over both tiles slides them in turn.
            Open(game);
            game.Drag(game.Find<Grid>("GameGrid"), 8, 9);
            Assert.True(game.Find<Button>("ClaimButton").IsVisible);
            Assert.True(game.App.Sync(() => game.App.Achievements.FlagOneHandedPuzzler));
        }
    }
}
