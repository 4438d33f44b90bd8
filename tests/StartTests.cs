/*
 * Starts the whole app on the headless phone through GameHarness. It checks the equation rendered
 * on the main page, and that a variable level bought before Restart is back after it.
 */
using ExponentialIdle.View;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The start: the app on the headless phone, as the start program runs it.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void TheAppStartsAndItsMainPageShowsTheEquation()
        {
            using var game = GameHarness.AtMainPage();

            Assert.IsType<MainPage>(game.Page);
            Assert.NotNull(game.Find<MainEquation>("MainEquation"));
            string screen = game.Render();
            Assert.Contains(@"f(t+dt)=f(t)\times e^{b x dt}", screen);
            Assert.Contains(@"f(t)&=&", screen);
        }

        [Fact]
        public void ASaveMadeAtSleepIsLoadedAtTheNextStart()
        {
            using var game = GameHarness.AtMainPage();
            // Tapping the Free button buys one level of the first variable, as the check below
            // shows.
            game.Tap("Free");
            Assert.Equal(1, game.App.Variables.VariableList[0].Level);

            game.Restart();

            // RunUntil returns false if the condition never holds, so the restart must reach
            // MainPage before the loaded level is checked.
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.Equal(1, game.App.Variables.VariableList[0].Level);
            Assert.Contains(@"\(x =y+0.1\) | Level 1", game.Render());
        }
    }
}
