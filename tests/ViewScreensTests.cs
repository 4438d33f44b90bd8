using System;
using System.Linq;
using CSharpMath.Forms;
using ExponentialIdle.View;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The screens that had code but no XAML, on the headless phone: the instructions, the buyable
    /// lists' info mode, the offline-progress splash and a switch to an empty save slot.
    /// </summary>
    public class ViewScreensTests
    {
        static void Click(Button button) => ((IButtonController)button).SendClicked();

        [Fact]
        public void TheFullInstructionsPageThroughEveryPartAndEachPartIsOnePage()
        {
            using var game = GameHarness.AtMainPage();
            var full = new InstructionsPopup(InstructionsPopup.Type.Full);
            _ = Popup.TryPush(game.Page.Navigation, full);
            game.RunPending();

            var next = game.Find<Button>("NextButton");
            var previous = game.Find<Button>("PreviousButton");
            var text = game.Find<Label>("PageLabel");
            Assert.False(previous.IsVisible);
            int pages = 1;
            while (next.IsVisible)
            {
                Assert.DoesNotContain("Instructions", full.Title + text.Text);
                Click(next);
                pages++;
            }
            Assert.Equal(11, pages);
            Assert.Equal(Localization.Get("InstructionsFinalWordsTitle"), full.Title);
            Click(previous);
            Assert.Equal(Localization.Get("InstructionsLastTheoryTitle"), full.Title);
            Assert.StartsWith(Localization.Get("InstructionsLastTheory1"), text.Text);

            var single = new InstructionsPopup(InstructionsPopup.Type.FirstPublication);
            Assert.Equal(Localization.Get("InstructionsFirstPublicationTitle"), single.Title);
            Assert.False(single.FindByName<Button>("NextButton").IsVisible);
            Assert.False(single.FindByName<Button>("PreviousButton").IsVisible);
        }

        [Fact]
        public void HoldingInfoShowsTheInfoOfEachRowAndReleasingItTheDescription()
        {
            using var game = GameHarness.AtMainPage();
            var row = game.Find<BuyableList>("VariableList").BuyableViewModels[0];
            Assert.True(game.RunUntil(() => row.Description != "" && game.Render().Contains(row.Description)));
            string description = row.Description;

            game.Render();
            int info = game.Screen.Find("<info.png>");
            game.Screen.Press(info);
            Assert.True(game.RunUntil(() => row.Description != description && game.Render().Contains(row.Description)));

            game.Screen.Release(info);
            Assert.True(game.RunUntil(() => row.Description == description && game.Render().Contains(description)));
        }

        [Fact]
        public void OfflineProgressShowsOnTheSplashScreenUntilItIsTapped()
        {
            using var game = new GameHarness();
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
            Assert.Contains("01:00:0", game.Find<TextView>("IdleTime").LaTeX);

            game.Tap(game.Find<StackLayout>("MainLayout"));
            Assert.True(game.RunUntil(() => game.Page is MainPage));
        }

        [Fact]
        public void SelectingAnEmptySaveSlotStartsAFreshGameThereAndKeepsTheOldSlot()
        {
            using var game = GameHarness.AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 5);
            var oldPage = game.Page;
            var popup = new ImportExportPopup(game.App);
            _ = Popup.TryPush(game.Page.Navigation, popup);
            game.RunPending();

            var select = Descendants(popup).OfType<Button>().First(b => b.Text == Localization.Get("ImpExpPopupSelect"));
            Click(select);

            Assert.True(game.RunUntil(() => game.Page is MainPage && game.Page != oldPage));
            Assert.Equal(Serializer.GetStateName(2), Serializer.GetCurrentStateName());
            Assert.Equal(2, InstanceTracker.SlotIndex);
            Assert.Equal(0, game.App.Variables.VariableList[0].Level);
            using var oldSlot = new App();
            oldSlot.LoadSession(Serializer.GetState(Serializer.GetStateName(1)), false, false);
            Assert.Equal(5, oldSlot.Variables.VariableList[0].Level);
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));
    }
}
