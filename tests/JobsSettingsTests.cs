using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ExponentialIdle.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The jobs of the settings, the language, the saves, the statistics, the achievements and the
    /// story, played on the headless phone through the screen as a player taps it.
    /// </summary>
    public class JobsSettingsTests
    {
        /// <summary>
        /// Preorder walk of the logical tree: the element itself first, then each child's
        /// descendants, by recursion through SelectMany.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// The button of the top popup that reads exactly text.
        /// </summary>
        static Button ButtonOf(GameHarness game, string text) =>
            Descendants(game.TopPopup).OfType<Button>().First(b => b.IsVisible && b.Text == text);

        /// <summary>
        /// What the phone's browser and store stand-ins print while action runs.
        /// </summary>
        static string Printed(Action action)
        {
            // Console is process-wide, so the previous writer is kept and restored in finally,
            // even if the action throws.
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        static bool IsTicking(GameHarness game)
        {
            // Counts TickCompleted events raised after subscribing; two of them show the loop is
            // running after the operation under test.
            int ticks = 0;
            Action count = () => ticks++;
            game.App.TimeUpdater.TickCompleted += count;
            bool isTicking = game.RunUntil(() => ticks >= 2);
            // Unsubscribed afterwards, so the counter does not outlive the check.
            game.App.TimeUpdater.TickCompleted -= count;
            return isTicking;
        }

        static string SaveOf(Action<App> setUp)
        {
            using var app = new App();
            // The language question and the preface are both marked done, so a start from this
            // save goes straight to the game.
            app.Session.HasAskedToSelectLanguage = true;
            Seen(app);
            // The test's changes come last, so they can override those two settings.
            setUp(app);
            // The save text is a JSON dictionary of strings, which other tests deserialize to edit
            // or inspect.
            return app.GetState();
        }

        /// <summary>
        /// The preface already seen: it would play over the screen at the first start.
        /// </summary>
        static void Seen(App app) => app.Story.Preface.IsUnlocked = true;

        static GameHarness AtMainPage(Action<App> setUp = null) => GameHarness.AtMainPage(app =>
        {
            Seen(app);
            setUp?.Invoke(app);
        });

        static bool Shows(GameHarness game, string text)
        {
            // Screen.Find looks at the last render, so the screen is rendered first.
            game.Render();
            return game.Screen.Find(text) > 0;
        }

        /// <summary>
        /// Waits for the preface on the screen and taps through it until the instructions that
        /// follow it show.
        /// </summary>
        static void PlayPreface(GameHarness game)
        {
            string title = game.App.Story.Preface.Title;
            Assert.True(game.RunUntil(() => Shows(game, title)));
            // At most 30 rounds, each tapping the title if it shows and then waiting up to 300 ms
            // for the instructions, so a preface that never ends fails the assertion below instead
            // of hanging.
            for (int i = 0; i < 30 && !(game.TopContent is InstructionsPopup); i++)
            {
                if (Shows(game, title))
                    game.Tap(title);
                game.RunUntil(() => game.TopContent is InstructionsPopup, TimeSpan.FromMilliseconds(300));
            }
            // The preface hands over to the introduction page of the instructions.
            Assert.Equal(Localization.Get("InstructionsIntroTitle"), game.TopContent.Title);
        }

        static void OpenImportExport(GameHarness game)
        {
            game.Tap("<settings.png>");
            game.Tap("Import / Export");
        }

        [Fact]
        public void TheFirstRunAsksForTheLanguageAndTheChoiceHoldsAtTheNextStart()
        {
            using var game = new GameHarness();
            game.Start();
            Assert.True(game.RunUntil(() => game.Render().Contains("English")));
            // The formula is not shown behind the language picker, so the game has not appeared
            // yet.
            Assert.False(game.Render().Contains("f(t+dt)"));

            game.Tap("English");
            // The first tap on Time switches the default to the 24-hour clock, and the first tap
            // on Music switches music off.
            game.Tap("Time:");
            game.Tap("Music:");
            Assert.Contains("Time: | 24 hours", game.Render());
            game.Tap("Close");

            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.True(game.App.Session.HasAskedToSelectLanguage);
            // Restart reloads from the save, so the assertions below show that the choices were
            // stored.
            game.Restart();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.Equal("en", Localization.ActiveLanguage.Code);
            Assert.Equal(Localization.TimeFormat.Hours24, Localization.GetTimeFormat());
            Assert.False(game.App.Options.IsMusicEnabled);
        }

        [Fact]
        public void TheDateFormatChosenInTheSettingsHoldsAtTheNextStart()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");
            game.Tap("<language.png>");
            // The default date format is shown before the change.
            Assert.True(game.RunUntil(() => game.Render().Contains("Date: | mm/dd/yyyy")));

            game.Tap("Date:");
            game.Tap("Close");

            Assert.IsType<SettingsPopup>(game.TopContent);
            // After one tap the date is written year first, while the time keeps the 12-hour
            // default.
            Assert.Equal("2024-03-07 3:05 PM", Localization.FormatTime(new DateTime(2024, 3, 7, 15, 5, 0)));
            game.Restart();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.Equal(Localization.DateFormat.YearMonthDay, Localization.GetDateFormat());
        }

        [Fact]
        public void TheThemeToggleRecoloursTheApp()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            game.Tap("Theme:");
            // Dark sets the light-background resource to black, and switching back to light makes
            // the text black and the page white.
            Assert.Equal(Options.ThemeDark, game.App.Options.Theme);
            Assert.Equal(Color.FromHex("#000"), Application.Current.Resources["ColorLightBackground"]);
            game.Tap("Theme:");
            Assert.Equal(Options.ThemeLight, game.App.Options.Theme);
            Assert.Equal(Color.FromHex("#000"), Application.Current.Resources["ColorText"]);
            Assert.Equal(Color.FromHex("#fff"), game.Page.BackgroundColor);
            Assert.Contains("Theme: | Light", game.Render());
        }

        [Fact]
        public void TheOtherTogglesSetTheirOptionsAndOfflineProgressAsksFirst()
        {
            using var game = AtMainPage();
            var acceleration = game.Find<AccelerationControl>("AccelerationControl");
            game.Tap("<settings.png>");

            game.Tap("Graph quality:");
            game.Tap("Acceleration button:");
            game.Tap("Sound:");
            game.Tap("Music:");
            // One tap moves each option one step: graph quality to High, the acceleration button
            // to the top, and sound and music off.
            Assert.Equal(Options.GraphQualities.High, game.App.Options.GraphQuality);
            // The acceleration control moves to the top once the layout has run, so the test waits
            // for it.
            Assert.True(game.RunUntil(() => acceleration.VerticalOptions.Alignment == LayoutAlignment.Start));
            Assert.False(AppServices.Instance.Sound.IsSoundEnabled || game.App.Options.IsSoundEnabled);
            Assert.False(AppServices.Instance.Sound.IsMusicEnabled || game.App.Options.IsMusicEnabled);

            game.Tap("Offline progress:");
            // Turning offline progress off asks first, so the mode stays Enabled until Yes is
            // tapped.
            Assert.Equal(Options.OfflineProgressModes.Enabled, game.App.Options.OfflineProgressMode);
            game.Tap("Yes");
            Assert.Equal(Options.OfflineProgressModes.Disabled, game.App.Options.OfflineProgressMode);
            Assert.True(game.RunUntil(() => game.Render().Contains("Offline progress: | Off")));
        }

        // On a tablet, where the interface size is offered
        [Fact]
        public void TheInterfaceSizeRestartsTheAppAndReopensTheSettings()
        {
            using var game = new GameHarness();
            // Only a tablet offers the interface size, and the idiom is shared, so finally sets it
            // back to phone.
            Device.SetIdiom(TargetIdiom.Tablet);
            try
            {
                game.SeedSave(Seen).Start();
                Assert.True(game.RunUntil(() => game.Page is MainPage));
                var page = game.Page;
                game.Tap("<settings.png>");

                game.Tap("Interface size:");

                // A different MainPage instance shows that the app was rebuilt, and the settings
                // popup is opened again on top of it.
                Assert.True(game.RunUntil(() => game.Page is MainPage && game.Page != page && game.TopContent is SettingsPopup));
                Assert.Equal(Options.UISizes.Small, game.App.Options.UISize);
                Assert.Contains("Interface size: | Small", game.Render());
            }
            finally
            {
                Device.SetIdiom(TargetIdiom.Phone);
            }
        }

        [Fact]
        public void ExportCopiesTheEncodedSaveToTheClipboard()
        {
            using var game = AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 3);
            OpenImportExport(game);

            game.Tap("Export to clipboard");

            Assert.Contains(Localization.Get("ImpExpPopupExpSuccMsg"), game.Render());
            // The clipboard holds the encoded save; GetDecodedState turns it back into the JSON
            // dictionary.
            var state = JsonSerializer.Deserialize<Dictionary<string, string>>(game.App.GetDecodedState(Clipboard.GetTextAsync().Result));
            // The save records its version as 149.
            Assert.Contains("149", state["SaveVersion"]);
            // Levels are stored under "VariableLevel" followed by the variable's id, as a string.
            Assert.Equal("3", state["VariableLevel" + game.App.Variables.VariableList[0].Id]);
        }

        // The save has offline progress off, so importing with it asks first
        [Fact]
        public void ImportWithOfflineProgressLoadsTheSaveAndCatchesUp()
        {
            using var game = new GameHarness();
            using (var other = new App())
            {
                other.Variables.VariableList[0].BoughtLevel = 3;
                // Offline progress is off in this save, which makes the import ask whether to
                // catch up.
                other.Options.OfflineProgressMode = Options.OfflineProgressModes.Disabled;
                // The save was closed an hour ago, leaving an hour of offline time to catch up.
                other.Session.SessionClosedTime = DateTime.UtcNow.AddHours(-1);
                Clipboard.SetTextAsync(other.GetEncodedState()).Wait();
            }
            game.SeedSave(Seen).Start();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            OpenImportExport(game);

            game.Tap("Import from clipboard");
            Assert.IsType<ImportPopup>(game.TopContent);
            // ButtonOf picks the popup's Import button and not other text containing the same
            // word.
            game.Tap(ButtonOf(game, "Import"));
            Assert.Contains(Localization.Get("ImportPopupImportOffProgMsg"), game.Render());
            // Yes imports with offline progress, which also turns the mode on, as the Enabled
            // check below shows.
            game.Tap("Yes");
            Assert.Contains(Localization.Get("ImpExpPopupImpSuccMsg"), game.Render());
            game.Tap(ButtonOf(game, "Close"));

            // Catching up runs through the splash screen, which waits for a tap before going back
            // to the game.
            Assert.True(game.RunUntil(() => game.Page is SplashScreen));
            Assert.Equal(3, game.App.Variables.VariableList[0].Level);
            Assert.Equal(Options.OfflineProgressModes.Enabled, game.App.Options.OfflineProgressMode);
            Assert.True(game.RunUntil(() => Shows(game, "Tap to continue")));
            game.Tap(game.Find<StackLayout>("MainLayout"));
            Assert.True(game.RunUntil(() => game.Page is MainPage && game.TopPopup == null));
            Assert.True(IsTicking(game));
        }

        [Fact]
        public void ImportCanBeCancelledAndThenMadeWithoutOfflineProgress()
        {
            using var game = new GameHarness();
            using (var other = new App())
            {
                other.Variables.VariableList[0].BoughtLevel = 3;
                other.Session.SessionClosedTime = DateTime.UtcNow.AddHours(-1);
                Clipboard.SetTextAsync(other.GetEncodedState()).Wait();
            }
            game.SeedSave(Seen).Start();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            OpenImportExport(game);

            game.Tap("Import from clipboard");
            // Cancel returns to the import/export popup with nothing loaded, so the level is still
            // 0.
            game.Tap("Cancel");
            Assert.IsType<ImportExportPopup>(game.TopContent);
            Assert.Equal(0, game.App.Variables.VariableList[0].Level);

            game.Tap("Import from clipboard");
            // Without offline progress the game returns straight to the main page, with no splash
            // screen.
            game.Tap("Import without offline progress");
            game.Tap(ButtonOf(game, "Close"));

            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.IsType<MainPage>(game.Page);
            Assert.Equal(3, game.App.Variables.VariableList[0].Level);
            Assert.True(IsTicking(game));
        }

        // Import of a text that is no save
        [Fact]
        public void ATextThatIsNoSaveIsRefusedAndTheGameStaysAsItWas()
        {
            using var game = AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 2);
            OpenImportExport(game);
            game.Tap("<textfield.png>");
            // The entry is typed into by its number on the screen, after the text field icon has
            // opened the import popup.
            game.Screen.Type(game.Number(Descendants(game.TopPopup).OfType<Entry>().Single()), "no save at all");

            game.Tap(ButtonOf(game, Localization.Get("ImportPopupImportButton")));

            Assert.Contains(Localization.Get("ImpExpPopupNotValidMsg"), game.Render());
            Assert.Equal(2, game.App.Variables.VariableList[0].Level);
            // The invalid text must not switch on the beta tools either.
            Assert.False(SettingsPopup.Beta);
            // The game loop keeps running after the refusal.
            Assert.True(IsTicking(game));
        }

        [Fact]
        public void SwitchingToASlotThatHoldsASaveImportsItAndSavesThereFromThen()
        {
            using var game = new GameHarness();
            // Slot number 2 maps to the name "SaveState1", which is given a save with level 4
            // before the start.
            Preferences.Set(Serializer.GetStateName(2), SaveOf(app => app.Variables.VariableList[0].BoughtLevel = 4));
            game.SeedSave(Seen).Start();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            OpenImportExport(game);

            // The slot button moves to the next slot; this one holds a save, so the import choice
            // follows.
            game.Tap(ButtonOf(game, Localization.Get("ImpExpPopupSelect")));
            game.Tap("Import without offline progress");
            game.Tap(ButtonOf(game, "Close"));

            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.Equal("SaveState1", Serializer.GetCurrentStateName());
            Assert.Equal(2, InstanceTracker.SlotIndex);
            Assert.Equal(4, game.App.Variables.VariableList[0].Level);
            // The slot index is set back to 1 before the restart, and level 4 still loads after
            // it.
            InstanceTracker.SlotIndex = 1;
            game.Restart();
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.Equal(4, game.App.Variables.VariableList[0].Level);
        }

        [Fact]
        public void SwitchingToAnEmptySlotStartsAFreshGameWithThePlayersOptions()
        {
            using var game = AtMainPage(app =>
            {
                app.Variables.VariableList[0].BoughtLevel = 4;
                app.Options.Theme = Options.ThemeDark;
            });
            App app = game.App;
            OpenImportExport(game);

            game.Tap(ButtonOf(game, Localization.Get("ImpExpPopupSelect")));

            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.Equal("SaveState1", Serializer.GetCurrentStateName());
            // Slot 2 was empty, so a fresh game starts at level 0 but keeps the player's dark
            // theme.
            Assert.Equal(2, InstanceTracker.SlotIndex);
            Assert.Equal(0, app.Sync(() => app.Variables.VariableList[0].Level));
            Assert.Equal(Options.ThemeDark, app.Sync(() => app.Options.Theme));
            Assert.True(IsTicking(game));
            // The fresh start does not unlock achievement 89.
            Assert.False(app.Sync(() => app.Achievements.AchievementList.Single(a => a.Id == 89).IsUnlocked));

            OpenImportExport(game);
            // The same button, pressed from slot 2, goes to MainState, which still holds level 4.
            game.Tap(ButtonOf(game, Localization.Get("ImpExpPopupSelect")));
            game.Tap("Import without offline progress");
            Assert.Equal(4, app.Sync(() => app.Variables.VariableList[0].Level));
            Assert.Equal("MainState", Serializer.GetCurrentStateName());
        }

        // Slot names
        [Fact]
        public void TheSlotsHaveTheirOwnNamesAndTheGameSavesUnderTheCurrentOne()
        {
            using var game = new GameHarness();
            // Numbers 1 and 6 both map to MainState, and 2 to 5 map to SaveState1 to SaveState4.
            Assert.Equal(new[] { "MainState", "SaveState1", "SaveState2", "SaveState3", "SaveState4", "MainState" },
                new[] { 1, 2, 3, 4, 5, 6 }.Select(Serializer.GetStateName));
            Assert.Equal("MainState", Serializer.GetCurrentStateName());

            // Number 4 makes SaveState3 the current name, so both saves below are written under
            // it.
            Serializer.SetCurrentStateName(Serializer.GetStateName(4));
            using var app = new App();
            app.SaveSession();
            new Serializer().Serialize(app.CustomTheories.Descriptors);

            Assert.True(Serializer.StateExists("SaveState3"));
            // Other saved data, such as custom theory descriptors, is stored under the slot name
            // plus its own suffix.
            Assert.True(Preferences.ContainsKey("SaveState3CustomTheoryDescriptors"));
            // Nothing was written under MainState.
            Assert.False(Serializer.StateExists("MainState"));
        }

        [Fact]
        public void ResetEverythingStartsAFreshGameAndSavesIt()
        {
            using var game = AtMainPage(app =>
            {
                app.Variables.VariableList[0].BoughtLevel = 5;
                app.Stars.TapAmount = BigNumber.From(7);
            });
            game.Tap("<settings.png>");

            game.Tap("Reset");
            // The reset asks before it runs.
            game.Tap("Yes");

            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.Equal(0, game.App.Variables.VariableList[0].Level);
            Assert.Equal(0.0, game.App.Stars.TapAmount.ToDouble());
            // The fresh state is saved at once, so the stored level is already "0".
            var saved = JsonSerializer.Deserialize<Dictionary<string, string>>(Serializer.GetState(Serializer.GetCurrentStateName()));
            Assert.Equal("0", saved["VariableLevel" + game.App.Variables.VariableList[0].Id]);
            Assert.True(IsTicking(game));
        }

        // What a reset keeps
        [Fact]
        public void AFullResetKeepsTheOptionsButTurnsOfflineProgressBackOn()
        {
            using var game = new GameHarness();
            using var app = new App();
            var options = app.Options;
            options.Theme = Options.ThemeLight;
            options.IsSoundEnabled = false;
            options.IsMusicEnabled = false;
            options.GraphQuality = Options.GraphQualities.Low;
            options.AccelerationButtonPlacement = Options.AccelerationButtonPlacements.Top;
            options.UISize = Options.UISizes.Small;
            options.AchievementSortingMode = Options.AchievementSortingModes.Locked;
            options.OfflineProgressMode = Options.OfflineProgressModes.Disabled;

            // Only offline progress is switched back on; every other option below keeps its value.
            app.Prestige.Perform(ResetType.FullReset);

            Assert.Equal(Options.ThemeLight, options.Theme);
            Assert.False(options.IsSoundEnabled || options.IsMusicEnabled);
            Assert.Equal(Options.GraphQualities.Low, options.GraphQuality);
            Assert.Equal(Options.AccelerationButtonPlacements.Top, options.AccelerationButtonPlacement);
            Assert.Equal(Options.UISizes.Small, options.UISize);
            Assert.Equal(Options.AchievementSortingModes.Locked, options.AchievementSortingMode);
            Assert.Equal(Options.OfflineProgressModes.Enabled, options.OfflineProgressMode);
        }

        [Fact]
        public void TheStatisticsShowTheGamesCounts()
        {
            using var game = AtMainPage(app => app.Statistics.EquationTapCount = 3);
            game.Tap("<settings.png>");

            game.Tap("Statistics");

            Assert.IsType<StatisticsPopup>(game.TopContent);
            // The value is rendered between \( and \) after whitespace, so the pattern escapes the
            // backslashes and brackets.
            Assert.True(game.RunUntil(() => System.Text.RegularExpressions.Regex.IsMatch(game.Render(), @"Equation taps\s+\\\(3\\\)")));
        }

        [Fact]
        public void AchievementsSortCollapseByCategoryAndShowTheirDetails()
        {
            using var game = AtMainPage();
            game.Tap("<achievements.png>");
            // One unlocked while the popup is open gets its full star at once.
            int fullStars = game.Render().Split("<star_full.png>").Length;
            // A function value of 10 unlocks an achievement while the popup is open.
            game.App.Sync(() => game.App.Function.Value = BigNumber.From(10));
            Assert.True(game.RunUntil(() => game.Render().Split("<star_full.png>").Length > fullStars));

            // Sorting cycles through its modes: one tap gives LastUnlocked, and two more give
            // Category.
            game.Tap("Sort by:");
            Assert.Equal(Options.AchievementSortingModes.LastUnlocked, game.App.Options.AchievementSortingMode);
            // Category headers such as "Money (" appear only when sorting by category.
            Assert.DoesNotContain("Money (", game.Render());
            game.Tap("Sort by:");
            game.Tap("Sort by:");
            Assert.Equal(Options.AchievementSortingModes.Category, game.App.Options.AchievementSortingMode);

            game.Tap("Money (");
            // Tapping a header collapses its category (category 0 here), and the second tap
            // expands it again.
            Assert.Contains(0, game.App.Achievements.HiddenCategories);
            Assert.DoesNotContain("Off We Go", game.Render());
            game.Tap("Money (");
            game.Tap("Off We Go");
            // An achievement's details show its stars with the right plural.
            Assert.Contains(Localization.Pluralize("Star", game.App.Achievements.AchievementList[0].Stars), game.Render());
        }

        // The answer is not made here, only that a wrong one unlocks nothing
        [Fact]
        public void TheFifthTapOnTheTopSecretAchievementOpensItsPopup()
        {
            using var game = AtMainPage();
            game.Tap("<achievements.png>");
            // Each of the first four taps opens an ordinary popup that has to be closed.
            for (int i = 0; i < 4; i++)
            {
                game.Tap("13. ???");
                game.Tap(ButtonOf(game, "Close"));
            }

            game.Tap("13. ???");

            Assert.IsType<TopSecretPopup>(game.TopContent);
            game.Tap("<copy.png>");
            // The copy button puts the Base64 of the UTF-8 text "topsecret.html?id=" followed by
            // the game id on the clipboard.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("topsecret.html?id=" + game.App.Session.GameId)), Clipboard.GetTextAsync().Result);
            game.Tap(ButtonOf(game, "Close"));
            game.Screen.Type(game.Number(game.Find<Entry>("AnswerEntry")), "a wrong answer");
            game.RunPending();
            // DoUnlockables runs the unlock check at once, so the flag is read after the answer
            // has been judged.
            game.App.Sync(() => game.App.TimeUpdater.DoUnlockables());
            Assert.False(game.App.Achievements.FlagTopSecret);
        }

        [Fact]
        public void AnUnlockedChapterPlaysOverTheGameAndLeadsToItsInstructions()
        {
            // The harness's own AtMainPage leaves the preface locked, so the chapter plays at the
            // start.
            using var game = GameHarness.AtMainPage();

            PlayPreface(game);

            Assert.True(IsTicking(game));
        }

        [Fact]
        public void AnUnlockedChapterCanBePlayedAgainFromTheSettings()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");
            game.Tap("Story chapters");
            // Chapters that are not unlocked show as ??? with a lock.
            Assert.Contains("??? | <lock.png>", game.Render());

            game.Tap(game.App.Story.Preface.Title);

            PlayPreface(game);
        }

        [Fact]
        public void TheInstructionsOpenFromTheSettings()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            game.Tap("Instructions");

            Assert.IsType<InstructionsPopup>(game.TopContent);
            Assert.Equal(Localization.Get("InstructionsIntroTitle"), game.TopContent.Title);
        }

        [Fact]
        public void WhatsNewOpensTheChangesAndTellsOfTheFirstRelease()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");
            game.Tap("What's new");
            Assert.Contains(AppVersion.VersionString, game.Render());

            Assert.Contains("https://studio.example/exponentialidle/whatsnew.html", Printed(() => game.Tap("See all changes")));
            game.Tap("First release");

            Assert.Contains(Localization.Get("WhatsNewPopupInitMsg"), game.Render());
            // Opening the first release's notes sets the flag that its achievement reads.
            Assert.True(game.App.Achievements.FlagInitialRelease);
        }

        [Fact]
        public void HoldingTheEyeHidesThePopupsUntilReleased()
        {
            using var game = AtMainPage();
            // A prefix of the star image name is enough to tap it, which opens a popup.
            game.Tap("<star_");
            var popup = game.TopPopup;
            game.Render();
            int eye = game.Screen.Find("<eye.png>");

            game.Screen.Press(eye);
            game.RunPending();
            Assert.False(popup.IsVisible);
            // While the popups are hidden, no new popup can be pushed.
            Assert.False(Popup.TryPush(game.Page.Navigation, new StatisticsPopup(game.App)).Result);

            game.Screen.Release(eye);
            game.RunPending();
            Assert.True(popup.IsVisible);
        }

        [Fact]
        public void AfterAnUpdateWhatsNewShowsThenTheGameAsksForARating()
        {
            using var game = new GameHarness();
            // The save has a bought auto-prestige bonus and a close time of now, so no offline
            // time is waiting.
            var state = JsonSerializer.Deserialize<Dictionary<string, string>>(SaveOf(app =>
            {
                app.StarBonuses.AutoPrestigeBonus.BoughtLevel = 1;
                app.Session.SessionClosedTime = DateTime.UtcNow;
            }));
            // A version below the current 149 makes the start treat the game as updated.
            state["SaveVersion"] = "148";
            Preferences.Set(Serializer.GetCurrentStateName(), JsonSerializer.Serialize(state));
            game.Start();

            Assert.True(game.RunUntil(() => game.TopContent is WhatsNewPopup));
            game.Tap(ButtonOf(game, "Close"));
            // Closing What's new leads to the rating question.
            Assert.True(game.RunUntil(() => game.TopContent?.Title == Localization.Get("RatePopupTitle")));

            Assert.Contains("RateApp", Printed(() => game.Tap(ButtonOf(game, Localization.Get("RatePopupButton1")))));
            Assert.True(game.App.Session.HasAskedToRate);
            // After the rating, the game no longer treats the version as changed.
            Assert.False(game.App.Session.HasVersionChanged);
        }

        // Through the game's own EmptyGameServices: nobody signs in there
        [Fact]
        public void SigningInThroughTheEmptyGameServicesLeavesThePlayerSignedOut()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            game.Tap("Sign in");

            Assert.False(AppServices.Instance.GameServices.IsSignedIn);
            // The sign-in button is still shown because the sign-in did not succeed.
            Assert.True(ButtonOf(game, Localization.Get("SettingsPopupSignInB")).IsVisible);
        }

        [Fact]
        public void TheLeaderboardAsksToSignInFirst()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            game.Tap("Leaderboard");

            // Without a sign-in, the leaderboard shows its error instead of opening.
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("SettingsPopupLeaderErr2"))));
        }

        [Fact]
        public void TheCommunityLinksOpenInTheBrowser()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            string printed = Printed(() =>
            {
                foreach (var link in new[] { "Privacy policy", "Discord", "Wiki", "Reddit" })
                    game.Tap(link);
            });

            Assert.Contains("privacypolicy.html", printed);
            Assert.Contains("discord.gg", printed);
            Assert.Contains("Exponential_Idle_Wiki", printed);
            Assert.Contains("reddit.com", printed);
            // Opening the privacy policy also sets the flag its achievement reads.
            Assert.True(game.App.Achievements.FlagOpenPrivacyPolicy);
        }

        [Fact]
        public void RateTheGameOpensTheStore()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");

            Assert.Contains("App store: RateApp", Printed(() => game.Tap("Rate the game")));
        }

        // The tools stay behind their code; the popup behind it is built here directly
        [Fact]
        public void TheBetaToolsAreHiddenAndTheirPopupSetsValues()
        {
            using var game = AtMainPage();
            game.Tap("<settings.png>");
            Assert.DoesNotContain("Beta Testing Tools", game.Render());

            // The returned task is discarded, and RunPending lets the push finish.
            _ = Popup.TryPush(game.Page.Navigation, new BetaTestingPopup(game.App));
            game.RunPending();
            // The entry for b is the one sharing a grid with the label "b:".
            var b = Descendants(game.TopPopup).OfType<Grid>()
                .First(g => g.Children.OfType<Label>().Any(l => l.Text == "b:")).Children.OfType<Entry>().Single();
            game.Screen.Type(game.Number(b), "5");
            game.RunPending();
            // Compared to 9 decimal places, since the value passes through BigNumber.
            Assert.Equal(5.0, game.App.Function.B.ToDouble(), 9);

            game.Screen.Type(game.Number(b), "0");
            // 0 is rejected as invalid input, and b keeps its previous value of 5.
            Assert.True(game.RunUntil(() => game.Render().Contains("Invalid Input")));
            Assert.Equal(5.0, game.App.Function.B.ToDouble(), 9);
        }
    }
}
