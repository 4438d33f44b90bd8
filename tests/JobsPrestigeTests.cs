/*
 * Drives the prestige, supremacy, graduation, star-bonus and research jobs through a headless
 * screen, then checks the formulas behind them directly on a bare model. Screen tests build a
 * GameHarness with Game, which pauses the time updater so that nothing advances until a test calls
 * Tick or starts the clock. Taps and typed text queue work that RunPending drains. Reads of game
 * state that may race the game thread go through App.Sync. Rule tests instead use Model, an App
 * with its languages loaded, and call the prestige, buyer and research methods with no screen at
 * all.
 */
using System;
using ExponentialIdle.Controller;
using ExponentialIdle.View;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The jobs of the reset layers, the stars and the students on the headless phone, used
    /// through the screen; then the rules they rest on.
    /// </summary>
    public class JobsPrestigeTests
    {
        /// <summary>
        /// Builds 10^(10^exponent), the double-exponent scale of run values; EE(2400), for
        /// instance, is 10 to the power 10^2400.
        /// </summary>
        static BigNumber EE(double exponent) => BigNumber.From(exponent).Exp10().Exp10();

        /// <summary>
        /// The game at its main page with its clock stopped, so that time passes only when a test
        /// ticks. The story chapters are read already (QED aside, which moves the cap), so that no
        /// chapter hides the popups.
        /// </summary>
        static GameHarness Game(Action<App> setUp)
        {
            // setUp is called last inside the harness build, so anything a test sets there
            // overrides the story and rating values set just before it.
            var game = GameHarness.AtMainPage(app =>
            {
                foreach (var chapter in app.Story.ChapterList)
                    chapter.IsUnlocked = chapter != app.Story.QEDChapter;
                app.Session.HasAskedToRate = true;
                setUp(app);
            });
            // Pausing before the drain lets the setup state reach the screen with no tick changing
            // it; the stars test calls Start later when it needs ticks to run on their own.
            game.App.TimeUpdater.Pause();
            game.RunPending();
            return game;
        }

        /// <summary>
        /// A pass of the game thread: ticks, then what listens to them.
        /// </summary>
        static void Tick(GameHarness game, double ticks = 1)
        {
            // Pending screen work is drained first, so that taps and typed values reach the game
            // before the tick reads them.
            game.RunPending();
            game.App.Sync(() =>
            {
                // DoTick gets the tick count, a zero second argument and TickOrigin.Tick; the
                // null-conditional call skips TickCompleted when nothing listens.
                game.App.TimeUpdater.DoTick(ticks, 0, TickOrigin.Tick);
                game.App.TimeUpdater.TickCompleted?.Invoke();
            });
            // A second drain lets the screen take up whatever the tick and its listeners changed,
            // so a Render afterwards shows fresh values.
            game.RunPending();
        }

        /// <summary>
        /// Puts a run in reach of prestige: one bought level of the first variable, b back at 1 and
        /// a cumulative function value of 10^(10^7). With these, the popup predicts b of 2.769 and
        /// prestige of 1.0000e7, as the first test checks.
        /// </summary>
        static void ReadyToPrestige(App app)
        {
            app.Variables.VariableList[0].BoughtLevel = 1;
            app.Function.B = BigNumber.One;
            app.Function.CumulativeValue = BigNumber.From(10000000).Exp10();
        }

        static void Type(GameHarness game, string entryName, string text)
        {
            // Number turns the named Entry into the screen's handle for it, which Screen.Type
            // needs; the drain afterwards lets the entry's handlers store the value.
            game.Screen.Type(game.Number(game.Find<Entry>(entryName)), text);
            game.RunPending();
        }

        static void Back(GameHarness game)
        {
            // Several tests use Back to dismiss a warning popup before typing a corrected value.
            game.Screen.Back();
            game.RunPending();
        }

        [Fact]
        public void PrestigeIsConfirmedAndGivesTheValuesThePopupShows()
        {
            using var game = Game(ReadyToPrestige);
            var app = game.App;

            game.Tap("<prestige.png>");
            Assert.IsType<PrestigePopup>(game.TopContent);
            // The popup text is captured before confirming, so its predictions can be compared
            // with the values after the reset.
            string before = game.Render();
            // Prestige asks twice, first in PrestigePopup and then in a yes-or-no GenericPopup,
            // and the count stays at 0 until Yes.
            game.Tap("Prestige");
            Assert.IsType<GenericPopup>(game.TopContent);
            Assert.Equal(0, app.Statistics.PrestigeCount);
            game.Tap("Yes");

            // RunUntil reports whether the condition came true; the reset closes the popups, and
            // only then are the new values checked.
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.Equal(1, app.Statistics.PrestigeCount);
            Assert.Equal(1e7, app.PrestigeCurrency.Prestige.ToDouble(), 3);
            Assert.Equal(2.77, app.Function.B.ToDouble(), 2);
            Assert.Equal(0, app.Variables.VariableList[0].Level);
            // Numbers render inside \( \) delimiters; the predicted 2.769 agrees with the new b to
            // two places, 2.77.
            Assert.Contains(@"\(2.769\)", before);
            Assert.Contains(@"\(1.0000e7\)", before);
            // The reopened popup must still show the same two figures as before the reset.
            game.Tap("<prestige.png>");
            string after = game.Render();
            Assert.Contains(@"\(2.769\)", after);
            Assert.Contains(@"\(1.0000e7\)", after);
        }

        [Fact]
        public void SupremacyIsConfirmedAndGivesTheShownPsi()
        {
            using var game = Game(app =>
            {
                ReadyToPrestige(app);
                // A prior prestige run of ee100 makes the supremacy section visible; the popup
                // shows 7.49 and the stored psi is checked at 7.5.
                app.Statistics.PrePrestigeCumulativeFunctionValue = EE(100);
            });
            var app = game.App;

            game.Tap("<prestige.png>");
            Assert.True(game.Find<StackLayout>("SupremacyLayout").IsVisible);
            Assert.Contains(@"\(7.49\)", game.Render());
            game.Tap("Supremacy");
            game.Tap("Yes");

            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.Equal(1, app.Statistics.SupremacyCount);
            Assert.Equal(7.5, app.PrestigeCurrency.Supremacy.ToDouble(), 6);
            // Supremacy empties the prestige currency and puts b back to Function.DefaultB.
            Assert.True(app.PrestigeCurrency.Prestige.IsZero);
            Assert.Equal(Function.DefaultB, app.Function.B);
        }

        [Fact]
        public void AutoPrestigeTakesARatioATimeAndAnExpressionAndItsSwitchPrestiges()
        {
            using var game = Game(app =>
            {
                ReadyToPrestige(app);
                // Thirty tap stars pay for the auto-prestige star bonus, whose layout the popup
                // then shows with a settings button.
                app.Stars.TapAmount = BigNumber.From(30);
                app.Buyer.Buy(app.StarBonuses.AutoPrestigeBonus, 1);
            });
            var automation = game.App.Automation;
            game.Tap("<prestige.png>");
            Assert.True(game.Find<StackLayout>("AutoPrestigeLayout").IsVisible);
            game.Tap("<settings.png>");
            Assert.IsType<AutoPrestigeSettingsPopup>(game.TopContent);

            // A ratio of 0.05 draws a warning, which Back dismisses before a ratio of 2 is typed
            // and stored.
            Type(game, "RatioEntry", "0.05");
            Assert.Contains(Localization.Get("AutoPrestigeRatioWarnMsg"), game.Render());
            Back(game);
            Type(game, "RatioEntry", "2");
            Assert.Equal(2.0, automation.PrestigeRatio.ToDouble(), 9);

            // After one tap on Mode: the mode is Time; a second tap brings the expression entry.
            game.Tap("Mode:");
            Assert.Equal(Automation.PrestigeModes.Time, automation.PrestigeMode);
            Type(game, "TimeEntry", "0:10");
            Assert.Contains(Localization.Get("AutoPrestigeTimeWarnMsg"), game.Render());
            Back(game);
            // Time entries read as minutes and seconds: 1:05 is 1×60+5 = 65, while 0:10 draws a
            // warning.
            Type(game, "TimeEntry", "1:05");
            Assert.Equal(65, automation.PrestigeTime);

            game.Tap("Mode:");
            Type(game, "MathExpressionEntry", "f > 1");
            Assert.Equal("f > 1", automation.PrestigeExpression.ExpressionString);
            Back(game);
            game.Tap("Auto");
            Assert.True(automation.PrestigeActive);

            // One tick, then a direct DoAutomation call on the game thread, is enough for the
            // switched-on automation to prestige once.
            Tick(game);
            game.App.Sync(game.App.TimeUpdater.DoAutomation);
            Assert.Equal(1, game.App.Statistics.PrestigeCount);
        }

        [Fact]
        public void AutoSupremacyTakesARatioAndAnExpressionAndItsSwitchRaisesPsi()
        {
            using var game = Game(app =>
            {
                ReadyToPrestige(app);
                app.Statistics.PrePrestigeCumulativeFunctionValue = EE(100);
                app.Stars.TapAmount = BigNumber.From(100);
                // Star bonus 9 is bought by index from 100 tap stars; after it, the settings
                // button opens AutoSupremacySettingsPopup.
                app.Buyer.Buy(app.StarBonuses.StarBonusList[9], 1);
            });
            var automation = game.App.Automation;
            game.Tap("<prestige.png>");
            game.Tap("<settings.png>");
            Assert.IsType<AutoSupremacySettingsPopup>(game.TopContent);

            Type(game, "RatioEntry", "0.05");
            Assert.Contains(Localization.Get("AutoPrestigeRatioWarnMsg"), game.Render());
            Back(game);
            Type(game, "RatioEntry", "0.5");
            Assert.Equal(0.5, automation.SupremacyRatio.ToDouble(), 9);
            game.Tap("Mode:");
            Type(game, "MathExpressionEntry", "psi < 1");
            Assert.Equal("psi < 1", automation.SupremacyExpression.ExpressionString);
            game.Tap("Mode:");
            Back(game);
            // With Auto switched on, one DoAutomation pass performs a supremacy worth 7.5 psi, the
            // same as the manual supremacy from an ee100 run.
            game.Tap("Auto");
            Assert.True(automation.SupremacyActive);

            game.App.Sync(game.App.TimeUpdater.DoAutomation);
            Assert.Equal(1, game.App.Statistics.SupremacyCount);
            Assert.Equal(7.5, game.App.PrestigeCurrency.Supremacy.ToDouble(), 6);
        }

        [Fact]
        public void TheInfoPopupTestsAnExpressionAndTellsWhyAnInvalidOneFails()
        {
            using var game = Game(app =>
            {
                ReadyToPrestige(app);
                app.Stars.TapAmount = BigNumber.From(30);
                app.Buyer.Buy(app.StarBonuses.AutoPrestigeBonus, 1);
                // The mode is set before the popup opens, so the settings show the expression
                // entry whose info popup is tested.
                app.Automation.PrestigeMode = Automation.PrestigeModes.MathExpression;
            });
            game.Tap("<prestige.png>");
            game.Tap("<settings.png>");
            game.Tap("<info.png>");
            Assert.IsType<MathExpressionInfoPopup>(game.TopContent);

            Type(game, "MathExpressionEntry", "f > 1");
            // The test ticks before reading the stored test expression and its rendered result.
            Tick(game);
            Assert.Equal("f > 1", game.App.Session.PrestigeTestExpression.ExpressionString);
            Assert.Contains(@"\text{" + Localization.Get("BooleanTrue") + "}", game.Render());

            // An expression with no right side renders a parse message instead of a boolean.
            Type(game, "MathExpressionEntry", "f >");
            Tick(game);
            Assert.Contains(@"\text{Incomplete expression}", game.Render());
        }

        [Fact]
        public void StarBonusesAreBoughtRefundedAndRespecced()
        {
            using var game = Game(app =>
            {
                app.Function.B = BigNumber.One;
                app.Stars.TapAmount = BigNumber.From(100);
            });
            var stars = game.App.Stars;
            var bonuses = game.App.StarBonuses.StarBonusList;
            game.Tap("<star_full.png>");
            Assert.IsType<StarBonusesPopup>(game.TopContent);

            // The first bonus costs 10 stars and makes the fifth variable, index 4, available.
            game.Tap("Unlocks the variable");
            Assert.Equal(1, bonuses[0].Level);
            Assert.True(game.App.Variables.VariableList[4].IsAvailable);
            Assert.Equal(10.0, stars.UsedAmount.ToDouble(), 9);
            Tick(game);
            // UsableAmount is read on the game thread, and its double value must appear in the
            // rendered panel after four spaces.
            Assert.Contains($"    {game.App.Sync(() => stars.UsableAmount.ToDouble())}\n", game.Render());

            // The checklist switch shows refund buttons after a tick; tapping it again hides them.
            game.Tap("<checklist.png>");
            Tick(game);
            game.Tap("<refund.png>");
            Assert.Equal(0, bonuses[0].Level);
            Assert.True(stars.UsedAmount.IsZero);
            game.Tap("<checklist.png>");

            // Two level taps, Buy all and Refund all lead to a 3-star respec offer; taking it
            // leaves bonus 2 at 0, bonus 4 at level 1 and 5 stars used.
            game.Tap("A level of \\(y\\)");
            game.Tap("A level of \\(y\\)");
            game.Tap("Buy all");
            game.Tap("Refund all");
            Assert.Contains("(+3★)", game.Render());
            game.Tap("(+3★)");
            Assert.Equal(0, bonuses[2].Level);
            Assert.Equal(1, bonuses[4].Level);
            Assert.Equal(5.0, stars.UsedAmount.ToDouble(), 9);

            // Refund all asks for confirmation, and Yes returns every star.
            game.Tap("Refund all");
            game.Tap("Yes");
            Assert.Equal(0, bonuses[4].Level);
            Assert.True(stars.UsedAmount.IsZero);
        }

        [Fact]
        public void StarsComeFromTicksTapsAndAchievements()
        {
            using var game = Game(app => app.Variables.VariableList[0].BoughtLevel = 1);
            var app = game.App;
            var stars = app.Stars;
            // Achievement 16 is found by Id; the test expects it to unlock from the taps and add
            // its Stars to AchievementAmount.
            var fiftyTaps = app.Achievements.AchievementList.Find(a => a.Id == 16);
            // The baseline is read before any tick, and the later check uses >= because other
            // achievements may unlock meanwhile.
            double achieved = app.Sync(() => stars.AchievementAmount.ToDouble());

            // 1000 seconds at dt 1 hold ten stars.
            Tick(game, 10000);
            Assert.Equal(10.0, stars.TickAmount.ToDouble(), 9);

            // The game thread takes the taps with its next tick.
            var equation = game.Find<MainEquation>("MainEquation");
            for (int i = 0; i < 100; i++)
                game.Tap(equation);
            // Starting the clock lets ticks run on their own, so RunUntil can wait for all 100
            // taps to be counted; the 100 taps give one tap star.
            app.TimeUpdater.Start();
            Assert.True(game.RunUntil(() => app.Sync(() => app.Statistics.EquationTapCount) == 100));
            Assert.Equal(1.0, stars.TapAmount.ToDouble(), 9);

            Assert.True(game.RunUntil(() => fiftyTaps.IsUnlocked));
            Assert.True(stars.AchievementAmount.ToDouble() >= achieved + fiftyTaps.Stars);
            // The star panel shows the usable stars as a double after the empty-star icon.
            Assert.True(game.RunUntil(() => game.Render().Contains($"<star_empty.png> | {app.Sync(() => stars.UsableAmount.ToDouble())}\n")));
        }

        [Fact]
        public void GraduationHiresTheStudentsThePanelShows()
        {
            using var game = Game(app =>
            {
                ReadyToPrestige(app);
                // A supremacy run of ee2400 is worth seven students: five at ee2000 and one for
                // each of the two 200-digit steps above it.
                app.Statistics.PreSupremacyCumulativeFunctionValue = EE(2400);
            });
            var app = game.App;
            game.Tap("<arrow_120_left.png>");
            // The next checkpoint lies 200 digits further, at ee2600.
            Assert.Contains("Next student at $ee2600.0", game.Render());

            // The button label carries the gain; graduation then resets prestige and the
            // variables.
            game.Tap("7dσ");
            game.Tap("Yes");

            Assert.Equal(7.0, app.Students.Amount.ToDouble(), 9);
            Assert.Equal(1, app.Statistics.GraduationCount);
            Assert.True(app.PrestigeCurrency.Prestige.IsZero);
            Assert.Equal(0, app.Variables.VariableList[0].Level);
            Tick(game);
            Assert.Contains("    7σ\n", game.Render());
            // Find returns 0 here because no dσ button is left once the students are hired.
            Assert.Equal(0, game.Screen.Find("dσ"));
        }

        [Fact]
        public void StudentsAreAssignedToResearchesAndComeBackByRefundAndRespec()
        {
            using var game = Game(app => app.Students.Amount = BigNumber.From(25));
            var app = game.App;
            var theories = app.Researches.TheoriesResearch;
            var phi1 = app.Researches.ResearchList[0];
            game.Tap("<arrow_120_left.png>");

            // Of the 25 students, 4 stay usable after the theory research and phi1; refunding phi1
            // alone brings 5 back, so phi1 held 1 and the theory research 20.
            game.Tap("Theory: Recurrence Relations");
            game.Tap("\\varphi_1");
            Assert.Equal(1, theories.Level);
            Assert.True(app.Theories.TheoryList[0].IsUnlocked);
            Assert.Equal(1, phi1.Level);
            Assert.Equal(4.0, app.Students.UsableAmount.ToDouble(), 9);
            Tick(game);
            Assert.Contains("    4σ\n", game.Render());

            game.Tap("<checklist.png>");
            Tick(game);
            game.Tap("<refund.png>");
            Assert.Equal(0, phi1.Level);
            Assert.Equal(5.0, app.Students.UsableAmount.ToDouble(), 9);
            game.Tap("<checklist.png>");

            // Refund all also returns the theory research and relocks the first theory, bringing
            // all 25 back.
            game.Tap("Refund all");
            game.Tap("Yes");
            Assert.Equal(0, theories.Level);
            Assert.False(app.Theories.TheoryList[0].IsUnlocked);
            Assert.Equal(25.0, app.Students.UsableAmount.ToDouble(), 9);
        }

        /// <summary>
        /// The model as App builds it, for the rules alone.
        /// </summary>
        static App Model()
        {
            // Languages are created before the App, since these tests build it without the
            // harness.
            Localization.CreateLanguages();
            return new App();
        }

        [Fact]
        public void NextBGrowsWithTheDigitsOfTheRunAndIsCappedBeforeTheFirstSupremacy()
        {
            using var app = Model();
            var prestige = app.Prestige;
            // A fresh model has no run, so there is no gain of b and prestige is unavailable.
            Assert.True(prestige.GetDeltaB().IsZero);
            Assert.False(prestige.IsAvailable());

            // From b = 10^5 on, the divider is 4,000,000.
            app.Function.B = BigNumber.From(1e5);
            app.Function.CumulativeValue = BigNumber.From(1000).Exp10();
            // Worked: 1000^0.8 ≈ 251.19, and over 4e6 that adds about 6.3e-5 to b.
            Assert.Equal(1e5 + Math.Pow(1000, 0.8) / 4e6, prestige.GetNextB().ToDouble(), 6);

            // At b = 1 the divider is 10^3.75, and before the first supremacy the gain stops at
            // 10^(1/3) times b.
            app.Function.B = BigNumber.One;
            app.Function.CumulativeValue = BigNumber.From(1e9).Exp10();
            // With the cap, the expected gain is 10·10^(1/3) ≈ 21.54.
            Assert.Equal(10 * Math.Pow(10, 1 / 3.0), prestige.GetDeltaB().ToDouble(), 6);
            Assert.True(prestige.IsAvailable());
            app.Statistics.SupremacyCount = 1;
            // After one supremacy the cap is gone: 1e9^0.8 ≈ 1.585e7 over 40·10^3.75 ≈ 224,937
            // gives about 70.5.
            Assert.Equal(Math.Pow(1e9, 0.8) / (40 * Math.Pow(10, 3.75)), prestige.GetDeltaB().ToDouble(), 6);

            // A run that reached the cap may always prestige.
            app.Function.B = BigNumber.From(1e300);
            // With b = 1e300 and the run at Prestige.FirstInfinity, the gain is below b, yet
            // IsAvailable still holds.
            app.Function.CumulativeValue = Prestige.FirstInfinity;
            Assert.True(prestige.GetDeltaB() < app.Function.B);
            Assert.True(prestige.IsAvailable());
        }

        [Fact]
        public void NextMuPsiAndSigmaComeFromTheRunsOfTheirLayers()
        {
            using var app = Model();
            var prestige = app.Prestige;
            app.PrestigeCurrency.Prestige = BigNumber.From(7);
            app.Function.CumulativeValue = BigNumber.From(0.5);
            // The expected 27 is 7 plus 20, the exponent of 1e20; at 0.5 the next mu stays at the
            // 7 held.
            Assert.Equal(7.0, prestige.GetNextMu().ToDouble(), 9);
            app.Function.CumulativeValue = BigNumber.From(1e20);
            Assert.Equal(27.0, prestige.GetNextMu().ToDouble(), 9);

            // psi counts the prestige runs of this supremacy run with the current one.
            Assert.True(prestige.GetDeltaPsi(BigNumber.Ten).IsZero);
            app.Function.CumulativeValue = BigNumber.One;
            app.Statistics.PrePrestigeCumulativeFunctionValue = EE(25);
            // Worked: an ee25 run gives 0.5 psi; at ee50 with 3 psi held, the next is 4.5, a delta
            // of 1.5 and a ratio of 1.5 / 3 = 0.5.
            Assert.Equal(0.5, prestige.GetDeltaPsi().ToDouble(), 6);
            Assert.Equal(0.5, prestige.GetDeltaPsiRatio().ToDouble(), 6);
            app.Statistics.PrePrestigeCumulativeFunctionValue = EE(50);
            app.PrestigeCurrency.Supremacy = BigNumber.From(3);
            Assert.Equal(4.5, prestige.GetNextPsi().ToDouble(), 6);
            Assert.Equal(0.5, prestige.GetDeltaPsiRatio().ToDouble(), 6);

            // Students come from ee2000 on, five there and one more each 200 digits of digits,
            // less those held already, and never fewer than none.
            app.Statistics.PreSupremacyCumulativeFunctionValue = EE(1999);
            Assert.True(prestige.GetDeltaStudents().IsZero);
            app.Students.Amount = BigNumber.From(3);
            app.Statistics.PreSupremacyCumulativeFunctionValue = EE(2250);
            // Worked: at ee2250 the count is 5 + 1 = 6, less 3 held gives 3, and the next
            // checkpoint is ee2400; with 9 held the delta clamps to zero and the next stays 9.
            Assert.Equal(3.0, prestige.GetDeltaStudents().ToDouble(), 9);
            Assert.Equal(6.0, prestige.GetNextStudents().ToDouble(), 9);
            Assert.Equal(EE(2400), prestige.GetNextStudentCheckpoint());
            app.Students.Amount = BigNumber.From(9);
            Assert.True(prestige.GetDeltaStudents().IsZero);
            Assert.Equal(9.0, prestige.GetNextStudents().ToDouble(), 9);
        }

        [Fact]
        public void ResetsThatAreNotAvailableSayWhatTheyNeed()
        {
            using (var game = Game(app => { }))
            {
                game.Tap("<prestige.png>");
                Assert.IsType<GenericPopup>(game.TopContent);
                // With no setup, the prestige message names db and 100%, and the star popup hides
                // its list and says it needs b.
                Assert.Contains(Localization.Format(Localization.Get("PrestigePopupPrestigeCannot"), "db", "100%"), game.Render());
                Back(game);
                game.Tap("<star_empty.png>");
                Assert.False(game.Find<StackLayout>("StarBonusListLayout").IsVisible);
                Assert.Contains(Localization.Format(Localization.Get("StarPopupAtLeast"), "b"), game.Render());
            }

            // psi would grow by about 1, less than the 1.5 the cheapest supremacy upgrade costs;
            // and the run is short of ee2000, so no student is there to hire.
            using (var game = Game(app =>
            {
                ReadyToPrestige(app);
                app.Statistics.PrePrestigeCumulativeFunctionValue = EE(40);
                app.Statistics.PreSupremacyCumulativeFunctionValue = EE(1900);
            }))
            {
                game.Tap("<prestige.png>");
                Assert.True(game.Find<StackLayout>("SupremacyLayout").IsVisible);
                game.Tap("Supremacy");
                Assert.Contains(Localization.Format(Localization.Get("PrestigePopupSupremacyCannot"), "dψ>1.5"), game.Render());
                // No Yes button appears, so the supremacy cannot be confirmed, and the count stays
                // 0.
                Assert.Equal(0, game.Screen.Find("Yes"));
                Back(game);
                Back(game);
                game.Tap("<arrow_120_left.png>");
                // The graduation panel still names the next checkpoint but offers no dσ button.
                Assert.Contains("Next student at", game.Render());
                Assert.Equal(0, game.Screen.Find("dσ"));
                Assert.Equal(0, game.App.Statistics.SupremacyCount);
            }
        }

        [Fact]
        public void TheoryResearchRefundsLockTheirTheoriesAndWaitForTheMultiplier()
        {
            using var app = Model();
            var researches = app.Researches;
            app.Students.Amount = BigNumber.From(100);
            app.Buyer.Buy(researches.TheoriesResearch, 8);
            app.Buyer.Buy(researches.TheoryMultiplierResearch, 1);
            app.Theories.StartTheory(7);
            // Eight theory levels, the multiplier and the started theory 7 leave 35 of the 100
            // students usable, so 65 are held.
            Assert.Equal(35.0, app.Students.UsableAmount.ToDouble(), 9);

            // Refunding one theory level while the multiplier is bought leaves the level at 8.
            app.Buyer.Refund(researches.TheoriesResearch, 1);
            Assert.Equal(8, researches.TheoriesResearch.Level);

            // RefundAll over the whole list clears both researches, locks theory 7, ends the
            // active theory and returns all 100 students, while MaxUnlockedTheories keeps 8.
            app.Buyer.RefundAll(researches.ResearchList);
            Assert.Equal(0, researches.TheoriesResearch.Level + researches.TheoryMultiplierResearch.Level);
            Assert.False(app.Theories.TheoryList[7].IsUnlocked);
            Assert.Null(app.Theories.ActiveTheory);
            Assert.Equal(100.0, app.Students.UsableAmount.ToDouble(), 9);
            Assert.Equal(8, researches.MaxUnlockedTheories);
        }
    }
}
