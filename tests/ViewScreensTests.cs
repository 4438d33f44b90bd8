/*
 * UI checks on the headless phone through GameHarness, which renders the screen as text and lets a
 * test tap, press or wait with RunUntil. The instructions test steps through the full popup page
 * by page with its buttons. The info test holds and then releases the info icon on the variable
 * list. The splash test writes a save with an hour of idle time into preferences before the start,
 * so offline progress shows first.
 */
using System;
using System.Linq;
using CSharpMath.Forms;
using ExponentialIdle.View;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// On the headless phone: the instructions pages, the buyable lists' info mode and the
    /// offline-progress splash.
    /// </summary>
    public class ViewScreensTests
    {
        /// <summary>
        /// SendClicked raises the Clicked event directly, without going through the rendered
        /// screen.
        /// </summary>
        static void Click(Button button) => button.SendClicked();

        [Fact]
        public void TheFullInstructionsPageThroughEveryPartAndEachPartIsOnePage()
        {
            using var game = GameHarness.AtMainPage();
            var full = new InstructionsPopup(InstructionsPopup.Type.Full);
            // The result of the push is discarded, and RunPending lets the queued navigation
            // finish before the controls are looked up.
            _ = Popup.TryPush(game.Page.Navigation, full);
            game.RunPending();

            var next = game.Find<Button>("NextButton");
            var previous = game.Find<Button>("PreviousButton");
            var text = game.Find<Label>("PageLabel");
            Assert.False(previous.IsVisible);
            int pages = 1;
            // Clicks Next until it hides, counting each page; Previous starts hidden on the first
            // page.
            while (next.IsVisible)
            {
                Assert.DoesNotContain("Instructions", full.Title + text.Text);
                Click(next);
                pages++;
            }
            Assert.Equal(11, pages);
            Assert.Equal(Localization.Get("InstructionsFinalWordsTitle"), full.Title);
            // One step back from the final words lands on the last theory page, whose text starts
            // with its first localized part.
            Click(previous);
            Assert.Equal(Localization.Get("InstructionsLastTheoryTitle"), full.Title);
            Assert.StartsWith(Localization.Get("InstructionsLastTheory1"), text.Text);

            var single = new InstructionsPopup(InstructionsPopup.Type.FirstPublication);
            Assert.Equal(Localization.Get("InstructionsFirstPublicationTitle"), single.Title);
            // A popup with a single part hides both navigation buttons.
            Assert.False(single.FindByName<Button>("NextButton").IsVisible);
            Assert.False(single.FindByName<Button>("PreviousButton").IsVisible);
        }

        [Fact]
        public void HoldingInfoShowsTheInfoOfEachRowAndReleasingItTheDescription()
        {
            using var game = GameHarness.AtMainPage();
            var row = game.Find<BuyableList>("VariableList").BuyableViewModels[0];
            // Waits until the row has a description and that text is on screen, because RunUntil
            // allows for updates that come after the page appears.
            Assert.True(game.RunUntil(() => row.Description != "" && game.Render().Contains(row.Description)));
            string description = row.Description;

            game.Render();
            // Render runs first so that Screen matches the current layout when the info icon is
            // located.
            int info = game.Screen.Find("<info.png>");
            game.Screen.Press(info);
            Assert.True(game.RunUntil(() => row.Description != description && game.Render().Contains(row.Description)));

            // Releasing the icon brings the first description back, both in the row and on screen.
            game.Screen.Release(info);
            Assert.True(game.RunUntil(() => row.Description == description && game.Render().Contains(description)));
        }

        [Fact]
        public void OfflineProgressShowsOnTheSplashScreenUntilItIsTapped()
        {
            using var game = new GameHarness();
            // This App only builds the save. A closing time one hour ago gives idle time, and the
            // App is disposed before game.Start, so the harness starts from that saved state.
            using (var app = new App())
            {
                app.Session.HasAskedToSelectLanguage = true;
                app.Session.SessionClosedTime = DateTime.UtcNow.AddHours(-1);
                Xamarin.Essentials.Preferences.Set(Serializer.GetCurrentStateName(), app.GetState());
            }
            game.Start();

            Assert.True(game.RunUntil(() => game.Page is SplashScreen));
            var progress = game.Find<Label>("ProgressLabel");
            Assert.True(game.RunUntil(() => progress.Text == Localization.Get("SplashScreen4")));
            // The prefix 01:00:0 matches an idle time of about one hour while allowing for the
            // seconds that pass during the test.
            Assert.Contains("01:00:0", game.Find<TextView>("IdleTime").LaTeX);

            // Tapping the main layout dismisses the splash, and RunUntil then waits for the main
            // page.
            game.Tap(game.Find<StackLayout>("MainLayout"));
            Assert.True(game.RunUntil(() => game.Page is MainPage));
        }
    }
}
