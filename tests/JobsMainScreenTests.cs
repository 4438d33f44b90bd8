/*
 * Runs the game on the headless phone through GameHarness and checks what a player sees and does
 * on the main screen. This covers the start, sleeping and resuming with the catch-up splash, a
 * clock set back, autosave, the equation, buying, the buy-amount header, the list switches and
 * auto-buy boxes, acceleration, resizing, the panels, automation and infinity. Most tests seed a
 * save, act through taps, drags and presses on the rendered screen, and wait with RunUntil while
 * the game thread advances on its own. Work that must not race that thread runs inside App.Sync.
 * The last tests call TimeUpdater, Buyer and Automation on a bare App to pin the rules behind
 * those jobs with exact numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExponentialIdle.View;
using HeadlessDevice;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The jobs of the main screen, used as a player uses them on the headless phone: the start,
    /// the lifecycle and the clock, the equation, the buyable lists, acceleration, the panels,
    /// automation and infinity.
    /// </summary>
    public class JobsMainScreenTests
    {
        /// <summary>
        /// A balance of 1e36 f, used to make the tested rows buyable.
        /// </summary>
        static readonly BigNumber Rich = BigNumber.From(1e36);

        static BuyableList Variables(GameHarness game) => game.Find<BuyableList>("VariableList");

        static BuyableList Upgrades(GameHarness game) => game.Find<BuyableList>("UpgradeList");

        /// <summary>
        /// The summary is the first rendered line holding " / $"; First throws if no such line is
        /// shown.
        /// </summary>
        static string Summary(GameHarness game) => game.Render().Split('\n').First(line => line.Contains(" / $"));

        /// <summary>
        /// The condition never holds, so RunUntil keeps running the phone's work for the whole
        /// time, and its false result is ignored.
        /// </summary>
        static void Pause(GameHarness game, int milliseconds) => game.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));

        /// <summary>
        /// Saves a game closed at closedTime, which SeedSave would set to now.
        /// </summary>
        static GameHarness ClosedAt(DateTime closedTime, Action<App> setUp = null)
        {
            // Unlike AtMainPage, Start is returned without waiting for the main page; the caller
            // waits for the page it expects. The seeding App is disposed once its state is stored.
            var game = new GameHarness();
            using (var app = new App())
            {
                app.Session.HasAskedToSelectLanguage = true;
                setUp?.Invoke(app);
                app.Session.SessionClosedTime = closedTime;
                Xamarin.Essentials.Preferences.Set(Serializer.GetCurrentStateName(), app.GetState());
            }
            return game.Start();
        }

        /// <summary>
        /// Loads a new App from what the last save stored, to compare with the running game; the
        /// caller disposes it.
        /// </summary>
        static App SavedGame()
        {
            var app = new App();
            app.LoadSession(Serializer.GetState(Serializer.GetCurrentStateName()), false, false);
            return app;
        }

        [Fact]
        public void TheStartedGameRunsAndFGrowsOnTheScreen()
        {
            using var game = GameHarness.AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 1);
            string summary = Summary(game);

            // Both f and the clock must pass 1, and after that the summary line must differ from
            // the one read at the start.
            Assert.True(game.RunUntil(() => game.App.Function.Value > BigNumber.One && game.App.Time.Value > BigNumber.One));
            Assert.True(game.RunUntil(() => Summary(game) != summary));
        }

        [Fact]
        public void TheBackButtonClosesTheTopPopup()
        {
            using var game = GameHarness.AtMainPage();
            game.Tap("<achievements.png>");
            Assert.True(game.RunUntil(() => game.TopPopup != null));

            Assert.True(game.Screen.Back());
            // The popup goes away and the main page stays under it.
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.IsType<MainPage>(game.Page);
        }

        [Fact]
        public void OnResumeTheSplashCatchesUpFasterWhileFastForwardIsHeldAndATapGoesOn()
        {
            using var game = GameHarness.AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 1);
            // Sleeping saves. The closed time is then set an hour back, so the resume has an hour
            // to catch up.
            game.Sleep();
            game.App.Session.SessionClosedTime = DateTime.UtcNow.AddHours(-1);

            // The game lock holds the catch-up at its start while the finger goes on fast-forward.
            game.App.Sync(() =>
            {
                game.UI.SendResume();
                Assert.True(game.RunUntil(() => game.Page is SplashScreen));
                // Pause lets the splash start before the finger goes down. The thread then sleeps
                // 1.1 s, still holding the lock, with fast-forward pressed.
                Pause(game, 100);
                game.Screen.Press(game.Number(game.Find<StackLayout>("FastForwardLayout")));
                System.Threading.Thread.Sleep(1100);
            });
            // Once Sync returns, the catch-up runs, and the last progress text marks its end.
            Assert.True(game.RunUntil(() => game.Find<Label>("ProgressLabel").Text == Localization.Get("SplashScreen4")));
            // The label's text after its first character is the fast-forward factor, read with the
            // invariant culture; holding the button must have raised it to at least 2.
            Assert.True(double.Parse(game.Find<Label>("FastForwardLabel").Text.Substring(1), System.Globalization.CultureInfo.InvariantCulture) >= 2);
            // An hour away gives at least 3600 of time.
            Assert.True(game.App.Time.Value >= BigNumber.From(3600));

            // The splash waits for a tap before the main page returns, and ticks then resume.
            game.Tap(game.Find<StackLayout>("MainLayout"));
            Assert.True(game.RunUntil(() => game.Page is MainPage));
            long resumed = game.App.Statistics.TickCount;
            Assert.True(game.RunUntil(() => game.App.Statistics.TickCount > resumed));
        }

        [Fact]
        public void APopupHiddenByTheSplashComesBackWhenThePhoneIsLeftAndResumedDuringIt()
        {
            using var game = GameHarness.AtMainPage();
            game.Tap("<achievements.png>");
            Assert.True(game.RunUntil(() => game.TopPopup != null));
            game.Sleep();
            game.App.Session.SessionClosedTime = DateTime.UtcNow.AddHours(-1);

            game.App.Sync(() =>
            {
                game.UI.SendResume();
                Assert.True(game.RunUntil(() => game.Page is SplashScreen));
                // Leaving and coming back while the splash is up must not lose the popup the
                // splash hid.
                game.UI.SendSleep();
                game.UI.SendResume();
            });
            Assert.True(game.RunUntil(() => game.Find<Label>("ProgressLabel").Text == Localization.Get("SplashScreen4")));
            game.Tap(game.Find<StackLayout>("MainLayout"));

            // The popup returns visible and takes input again.
            Assert.True(game.RunUntil(() => game.Page is MainPage && game.TopPopup.IsVisible && !game.TopPopup.InputTransparent));
        }

        [Fact]
        public void InTheBackgroundTheGameIsSavedAndPausedAndItGoesOnWhenItComesBack()
        {
            using var game = GameHarness.AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 1);
            // Waits for at least one tick, so the sleep has progress to save.
            Assert.True(game.RunUntil(() => game.App.Statistics.TickCount > 0));

            game.Sleep();
            long ticks = game.App.Statistics.TickCount;
            using (var saved = SavedGame())
                Assert.True(saved.Statistics.TickCount >= ticks - 1 && saved.Session.SessionClosedTime > DateTime.UtcNow.AddSeconds(-5));
            Pause(game, 300);
            // 300 ms asleep add no ticks.
            Assert.Equal(ticks, game.App.Statistics.TickCount);

            game.UI.SendResume();
            // A recent closed time resumes onto the main page, where more than two further ticks
            // must run.
            Assert.True(game.RunUntil(() => game.App.Statistics.TickCount > ticks + 2));
            Assert.IsType<MainPage>(game.Page);
        }

        [Fact]
        public void WithTheClockSetBackTheGameWaitsUntilThePlayerSaysTheyMessedUp()
        {
            // A save closed an hour in the future, as with a phone clock set back.
            using var game = ClosedAt(DateTime.UtcNow.AddHours(1), app => app.Variables.VariableList[0].BoughtLevel = 1);
            Assert.True(game.RunUntil(() => game.Page is BackwardTimePage));
            Pause(game, 200);
            // No tick runs while the backward-time page waits.
            Assert.Equal(0, game.App.Statistics.TickCount);

            // Tapping the text of LockScreen3 is the player's admission.
            game.Tap(Localization.Get("LockScreen3"));

            Assert.True(game.RunUntil(() => game.Page is MainPage));
            Assert.True(game.App.Session.HasGoneBackwardInTime);
            // The closed time is brought back to no later than now, and the flag records what
            // happened.
            Assert.True(game.App.Session.SessionClosedTime <= DateTime.UtcNow);
            Assert.True(game.RunUntil(() => game.App.Statistics.TickCount > 0));
        }

        [Fact]
        public void TheAutosaveTimerSavesTheGameEveryMinute()
        {
            using var game = GameHarness.AtMainPage();
            // The timer is private, so it is read through reflection.
            var timer = (System.Timers.Timer)typeof(AppUI).GetField("_autoSaveTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.UI);
            Assert.True(timer.Enabled);
            // Interval is in milliseconds: 60000 is one minute.
            Assert.Equal(60000, timer.Interval);

            // Tapping the Free row gives x its first level. A 20 ms interval then makes the timer
            // save soon, and each poll loads the stored game until it shows that level.
            game.Tap("Free");
            timer.Interval = 20;
            Assert.True(game.RunUntil(() =>
            {
                using var saved = SavedGame();
                return saved.Variables.VariableList[0].Level == 1;
            }));
        }

        [Fact]
        public void TappingTheEquationPushesTime()
        {
            using var game = GameHarness.AtMainPage(app => app.Variables.VariableList[0].BoughtLevel = 1);
            // The tick count taken here lets the test subtract whatever ticks run between the tap
            // and the second pause.
            game.App.TimeUpdater.Pause();
            var time = game.App.Time.Value;
            long ticks = game.App.Statistics.TickCount;

            game.Tap(game.Find<MainEquation>("MainEquation"));
            game.App.TimeUpdater.Start();

            Assert.True(game.RunUntil(() => game.App.Statistics.EquationTapCount == 1));
            game.App.TimeUpdater.Pause();
            // One tap adds one dt (here 1); each tick a tenth of it.
            double pushed = (game.App.Time.Value - time).ToDouble() - 0.1 * (game.App.Statistics.TickCount - ticks);
            // For example, with five ticks after the tap, time grew by 1.5; taking off 0.5 leaves
            // the 1 of the tap.
            Assert.Equal(1, pushed, 6);
        }

        [Fact]
        public void TappingARowBuysAVariableAndAnUpgradeWithF()
        {
            using var game = GameHarness.AtMainPage(app => app.Function.Value = Rich);
            // Rows read as disabled until a tick prices them against the seeded f.
            Assert.True(game.RunUntil(() => !game.Render().Contains("(disabled)")));

            // The row is found by its rendered formula. The tap buys one level of y.
            game.Tap(@"\(y =z+0\)");
            Assert.Equal(1, game.App.Variables.VariableList[1].Level);
            // The first level of y cost 1.04, so f is Rich / 1.04.
            Assert.Equal((Rich / BigNumber.From(1.04)).ToString(), game.App.Function.Value.ToString());
            // The row then shows level 1 with its formula updated.
            Assert.True(game.RunUntil(() => game.Render().Contains(@"\(y =z+1\) | Level 1")));

            // The up-down arrows switch the list to the upgrades.
            game.Tap("<updownarrows.png>");
            Assert.True(game.RunUntil(() => game.Render().Contains(@"Multiplies the \(y\) term")));
            game.Tap(@"Multiplies the \(y\) term");
            // Exactly one upgrade reached level 1, and its cost of 100 divided f once more.
            Assert.Equal(1, game.App.Upgrades.UpgradeList.Single(u => u.Level == 1).Level);
            Assert.Equal((Rich / BigNumber.From(1.04) / BigNumber.From(100)).ToString(), game.App.Function.Value.ToString());
        }

        [Fact]
        public void TheCostHeaderStepsTheBuyAmountAndMaxBuysAllThatCanBePaid()
        {
            using var game = GameHarness.AtMainPage(app => app.Function.Value = Rich);
            // Each header tap steps the amount, and after max it wraps back to one. header holds
            // the text for the next tap, because the header shows the current amount.
            var amounts = new[] { BuyAmount.Ten, BuyAmount.TwentyFive, BuyAmount.Hundred, BuyAmount.Max, BuyAmount.One, BuyAmount.Ten, BuyAmount.TwentyFive, BuyAmount.Hundred, BuyAmount.Max };
            var headers = new[] { "Cost (x10)", "Cost (x25)", "Cost (x100)", "Cost (max)", "Cost (x1)", "Cost (x10)", "Cost (x25)", "Cost (x100)", "Cost (max)" };

            string header = "Cost (x1)";
            for (int i = 0; i < amounts.Length; i++)
            {
                game.Tap(header);
                header = headers[i];
                Assert.Equal(amounts[i], game.App.BuyAmounts.Variables.Amount);
                Assert.True(game.RunUntil(() => game.Render().Contains(header)));
            }

            // The rows price the new amount at the next tick.
            Assert.True(game.RunUntil(() => !game.Render().Contains("(disabled)")));
            var z = game.App.Variables.VariableList[2];
            // max is taken before the tap, from the balance the tap will pay with; the tap on z
            // must buy exactly that many levels.
            int max = game.App.Buyer.GetMaxBuyableAmount(z);
            Assert.True(max > 1);
            game.Tap(@"\(z =0\)");
            Assert.Equal(max, z.Level);
        }

        [Fact]
        public void TheArrowsSwitchBetweenTheVariablesAndTheUpgrades()
        {
            using var game = GameHarness.AtMainPage(app => app.Function.Value = Rich);
            // Each list has its own SwitchImage; the variables' image is tapped only once it is
            // fully opaque.
            var switchToUpgrades = Variables(game).FindByName<Image>("SwitchImage");
            Assert.True(game.RunUntil(() => switchToUpgrades.Opacity == 1.0));

            game.Tap(switchToUpgrades);
            // Switching hides one list and shows the other.
            Assert.True(game.RunUntil(() => Upgrades(game).IsVisible && !Variables(game).IsVisible));

            game.Tap(Upgrades(game).FindByName<Image>("SwitchImage"));
            Assert.True(game.RunUntil(() => Variables(game).IsVisible && !Upgrades(game).IsVisible));
        }

        [Fact]
        public void BuyAllBuysTheVariablesOnceItsStarBonusIsBought()
        {
            using var game = GameHarness.AtMainPage(app =>
            {
                app.Function.Value = Rich;
                // Star bonus 4 makes the Buy All button appear.
                app.StarBonuses.StarBonusList[4].BoughtLevel = 1;
            });
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("BuyablesBuyAll"))));

            game.Tap(Localization.Get("BuyablesBuyAll"));

            // x gets its one level, while y and z are bought past level 1.
            Assert.Equal(1, game.App.Variables.VariableList[0].Level);
            Assert.True(game.App.Variables.VariableList[1].Level > 1 && game.App.Variables.VariableList[2].Level > 1);
        }

        [Fact]
        public void TheGearShowsTheAutoBuyCheckBoxesAndACheckBoxLeavesItsRowToThePlayer()
        {
            using var game = GameHarness.AtMainPage(app =>
            {
                app.Function.Value = Rich;
                // Star bonus 5 gives the auto-buyer. It starts inactive, so nothing is bought
                // before the checks.
                app.StarBonuses.StarBonusList[5].BoughtLevel = 1;
                app.Automation.VariableAutoBuyer.IsActive = false;
            });
            var rows = Variables(game).FindByName<StackLayout>("BuyableLayout");
            // Three variable rows; the CheckBox in the second row belongs to y.
            Assert.True(game.RunUntil(() => rows.Children.Count == 3));
            var checkBoxY = ((Grid)rows.Children[1]).Children.OfType<CheckBox>().Single();
            Assert.False(checkBoxY.IsVisible);

            // The gear shows the boxes, and y's box shows as checked.
            game.Tap(Variables(game).FindByName<Image>("AutoBuySettings"));
            Assert.True(game.RunUntil(() => checkBoxY.IsVisible && checkBoxY.IsChecked));
            game.Tap(checkBoxY);
            Assert.True(game.RunUntil(() => !checkBoxY.IsChecked));

            // Unchecking clears IsAutoBuyable for y. One automation pass, run under the game lock,
            // then buys z but leaves y at 0.
            Assert.False(game.App.Variables.VariableList[1].IsAutoBuyable);
            game.App.Automation.VariableAutoBuyer.IsActive = true;
            game.App.Sync(game.App.TimeUpdater.DoAutomation);
            Assert.Equal(0, game.App.Variables.VariableList[1].Level);
            Assert.True(game.App.Variables.VariableList[2].Level > 0);
        }

        [Fact]
        public void HoldingAccelerateRaisesTheTimeMultiplierAndLettingGoStopsIt()
        {
            // Star bonus 7 provides the accelerate button.
            using var game = GameHarness.AtMainPage(app => app.StarBonuses.StarBonusList[7].BoughtLevel = 1);
            int accelerate = game.Number(game.Find<Image>("AccelerateButton"));

            // Press holds the finger down until Release. While it is held, the multiplier climbs
            // past 1.2 and the button's label shows it.
            game.Screen.Press(accelerate);
            Assert.True(game.RunUntil(() => game.App.Time.AccelerationMultiplier > BigNumber.From(1.2)));
            Assert.True(game.RunUntil(() => game.Render().Contains(@"<accelerate.png> | \times 1.")));

            game.Screen.Release(accelerate);
            // Release stops acceleration at once, without waiting for a tick.
            Assert.False(game.App.Time.AccelerationActive);
        }

        [Fact]
        public void DraggingTheCurrencyBarResizesTheEquationAreaWithinItsBounds()
        {
            using var game = GameHarness.AtMainPage();
            var frame = game.Find<Grid>("MainEquationFrame");
            // The new size is stored as a share of the page height.
            double page = Application.Current.MainPage.Height;
            double height = frame.Height;
            int bar = game.Number(game.Find<PrestigeCurrencyBar>("CurrencyBar"));

            game.Screen.Drag(bar, 100);
            // For example, a frame 200 high on a page 800 high becomes 300 / 800 = 0.375.
            Assert.Equal((height + 100) / page, game.App.Options.MainEquationFrameSizePercentage, 3);
            Assert.True(game.RunUntil(() => frame.Height > height + 50));

            game.Screen.Drag(bar, -1000);
            // A drag of −1000 is stopped at the lower bound of 0.15.
            Assert.Equal(0.15, game.App.Options.MainEquationFrameSizePercentage, 3);
        }

        [Fact]
        public void TheArrowsMoveToTheStudentsOnceTheirChapterIsUnlocked()
        {
            using var game = GameHarness.AtMainPage(app => app.Story.SuccessfulCareer.IsUnlocked = true);

            // With SuccessfulCareer unlocked, the right arrow leads to the students panel, and the
            // session records the panel and HasSeenStudents.
            game.Tap("<arrow_120_right.png>");

            Assert.True(game.RunUntil(() => game.Find<StudentsPanel>("StudentsPanel").IsVisible));
            Assert.Equal(Session.Panel.Students, game.App.Session.CurrentPanel);
            Assert.True(game.App.Session.HasSeenStudents);

            game.Tap("<arrow_120_left.png>");
            Assert.True(game.RunUntil(() => game.Find<EquationPanel>("EquationPanel").IsVisible));
        }

        [Fact]
        public void TheAutoSwitchStartsTheAutoBuyerAndTheAutomationPassPrestigesAndBuys()
        {
            using var game = GameHarness.AtMainPage(app =>
            {
                app.Function.Value = Rich;
                app.Function.CumulativeValue = BigNumber.From(1e300);
                app.StarBonuses.StarBonusList[5].BoughtLevel = 1;
                app.StarBonuses.AutoPrestigeBonus.BoughtLevel = 1;
                app.Automation.VariableAutoBuyer.IsActive = false;
                app.Automation.PrestigeActive = true;
                app.Session.HasAskedToRate = true;
                app.Story.Preface.IsUnlocked = true;
            });
            // The updater is paused, so only the explicit pass below acts.
            game.App.TimeUpdater.Pause();
            // The toggle row reads [off] while the auto-buyer is inactive.
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("AutoToggleText") + " | [off]")));

            game.Tap(Localization.Get("AutoToggleText"));
            Assert.True(game.App.Automation.VariableAutoBuyer.IsActive);
            // One pass does both: it prestiges, raising b above its starting 0.001, and x then has
            // a level again.
            game.App.Sync(game.App.TimeUpdater.DoAutomation);

            Assert.Equal(1, game.App.Statistics.PrestigeCount);
            Assert.True(game.App.Function.B > BigNumber.From(0.001));
            Assert.True(game.App.Variables.VariableList[0].Level > 0);
        }

        [Fact]
        public void AtInfinityFStopsAndTheOverlaySaysSo()
        {
            using var game = GameHarness.AtMainPage(app =>
            {
                app.Variables.VariableList[0].BoughtLevel = 1;
                // f is set to Prestige.Infinity while x is bought.
                app.Function.Value = app.Prestige.Infinity;
            });

            Assert.True(game.RunUntil(() => game.Find<StackLayout>("InfinityOverlay").IsVisible
                && game.Render().Contains(Localization.Get("MainPageInfinity2"))));
            var time = game.App.Time.Value;
            Pause(game, 300);
            // Time does not move for 300 ms while f sits at infinity.
            Assert.Equal(time.ToString(), game.App.Time.Value.ToString());
        }
        // The rules the jobs rest on, on the App alone.

        [Fact]
        public void ATickGrowsTimeByDtAndFByEToTheDampenedBXDtOnceXIsBought()
        {
            using var app = new App();
            // Without x, a call with 10 ticks and 1 tap grows neither f, time nor the tick count,
            // but the tap is counted.
            app.TimeUpdater.DoTick(10, 1, TickOrigin.Tick);
            Assert.Equal(1, app.Function.Value.ToDouble());
            Assert.True(app.Time.Value.IsZero);
            Assert.Equal(0, app.Statistics.TickCount);
            Assert.Equal(1, app.Statistics.EquationTapCount);

            // x = 0.1 and b = 0.001; one second of dt 1 and two taps of one dt each.
            app.Variables.VariableList[0].BoughtLevel = 1;
            app.TimeUpdater.DoTick(10, 2, TickOrigin.Tick);
            // 10 ticks of 0.1 plus 2 taps of 1 give a time of 3.
            Assert.Equal(3, app.Time.Value.ToDouble(), 9);
            Assert.Equal(10, app.Statistics.TickCount);
            double dilation = 1 / (1 + Math.Exp(-1 / 50.0));
            // ln f = (1 + b·x·t)^dilation − 1, with dilation = 1 / (1 + e^(−1/50)) ≈ 0.505; here
            // 1.0003^0.505 − 1 ≈ 1.5e−4.
            Assert.Equal(Math.Pow(1 + 0.001 * 0.1 * 3, dilation) - 1, Math.Log(app.Function.Value.ToDouble()), 12);

            // Past infinity nothing grows, but taps still count.
            app.Function.Value = app.Prestige.Infinity;
            app.TimeUpdater.DoTick(10, 1, TickOrigin.Tick);
            Assert.Equal(3, app.Time.Value.ToDouble(), 9);
            // 1 + 2 + 1 taps give 4.
            Assert.Equal(4, app.Statistics.EquationTapCount);
        }

        [Fact]
        public void ADtBeyondTheRangeOfADoubleStillCountsOneDtPerDt()
        {
            using var app = new App();
            app.Variables.VariableList[0].BoughtLevel = 1;
            // A dt of 10^400, beyond the range of a double.
            app.Time.Delta = BigNumber.From(400).Exp10();
            app.TimeUpdater.DoTick(10, 0, TickOrigin.Tick);
            app.TimeUpdater.DoTick(10, 0, TickOrigin.Tick);
            // Each call with 10 ticks adds 1 to the elapsed time, 2 in all, whatever the size of
            // dt.
            Assert.Equal(2, app.Statistics.ElapsedTimeSinceLastPrestige, 9);
        }

        [Fact]
        public void BuyingIsAllOrNothingMaxBuysWhatTheBalancePaysAndAFreeLevelComesAlone()
        {
            using var app = new App();
            var x = app.Variables.VariableList[0];
            var y = app.Variables.VariableList[1];
            app.Function.Value = BigNumber.From(1.03);
            // 1.03 is short of y's first cost of 1.04, so nothing is bought and nothing is paid.
            app.Buyer.Buy(y, 1);
            Assert.Equal(0, y.Level);
            Assert.Equal(1.03, app.Function.Value.ToDouble(), 9);

            app.Function.Value = Rich;
            int max = app.Buyer.GetMaxBuyableAmount(y);
            BigNumber cost = app.Buyer.GetCost(y, max);
            // max is the largest count whose total cost fits the balance.
            Assert.True(cost <= Rich && app.Buyer.GetCost(y, max + 1) > Rich);
            app.BuyAmounts.Variables.Amount = BuyAmount.Max;
            // Buying with the Max amount buys exactly that count.
            app.Buyer.Buy(y, app.BuyAmounts.Variables);
            Assert.Equal(max, y.Level);
            // f is a multiplicative currency: a cost divides it.
            Assert.Equal((Rich / cost).ToString(), app.Function.Value.ToString());

            // Asking for 100 levels of x gives it just one.
            app.Buyer.Buy(x, 100);
            Assert.Equal(1, x.Level);
        }

        [Fact]
        public void BuyAllBuysInStepsOfTheBuyAmountAndLeavesOutWhatIsNotAutoBuyable()
        {
            using var app = new App();
            var list = app.Variables.VariableList;
            app.Function.Value = Rich;
            app.BuyAmounts.Variables.Amount = BuyAmount.Ten;
            list[1].IsAutoBuyable = false;

            app.Buyer.BuyAll(list, app.BuyAmounts.Variables);
            // With Ten, x gets its one level, y is skipped as not auto-buyable, and z gets 10.
            Assert.Equal(new[] { 1, 0, 10 }, list.Take(3).Select(v => v.Level));

            // Passing true as the third argument buys y too.
            app.Buyer.BuyAll(list, app.BuyAmounts.Variables, true);
            Assert.Equal(10, list[1].Level);
        }

        [Fact]
        public void AutomationActsOnlyWhenBoughtAndSwitchedOnSupremacyFirstThenPrestigeByItsMode()
        {
            using var app = new App();
            var automation = app.Automation;
            var updater = app.TimeUpdater;
            app.Function.Value = Rich;
            // db/b is about 2.4 at b = 0.001.
            app.Function.CumulativeValue = BigNumber.From(1e300);

            automation.VariableAutoBuyer.IsActive = true;
            automation.PrestigeActive = true;
            // Without the star bonuses, switching automation on does nothing.
            updater.DoAutomation();
            Assert.Equal(0, app.Statistics.PrestigeCount);
            Assert.Equal(0, app.Variables.VariableList[1].Level);

            // The star bonuses 5, 8 and 9 switch on the variable auto-buyer, auto-prestige and
            // auto-supremacy.
            foreach (int bonus in new[] { 5, 8, 9 })
                app.StarBonuses.StarBonusList[bonus].BoughtLevel = 1;
            // Update applies the bought bonuses before the checks.
            app.StarBonuses.Update();
            automation.VariableAutoBuyer.IsActive = false;
            // The default ratio is met by the gain of about 2.4; a ratio of 3 is not.
            Assert.True(updater.WouldAutoPrestige());
            automation.PrestigeRatio = BigNumber.From(3);
            Assert.False(updater.WouldAutoPrestige());
            automation.PrestigeMode = Automation.PrestigeModes.Time;
            // In time mode, 61 seconds of real time since the last prestige is enough.
            app.Statistics.RealElapsedTimeSinceLastPrestige = 61;
            Assert.True(updater.WouldAutoPrestige());
            automation.PrestigeMode = Automation.PrestigeModes.MathExpression;
            automation.PrestigeExpression.ExpressionString = "f < 10";
            // A tick is needed after each new text, so the expression is evaluated against f =
            // 1e36.
            updater.DoTick(1, 0, TickOrigin.Tick);
            Assert.False(updater.WouldAutoPrestige());
            automation.PrestigeExpression.ExpressionString = "f > 10";
            updater.DoTick(1, 0, TickOrigin.Tick);
            Assert.True(updater.WouldAutoPrestige());

            // dpsi = 2^(log10 log10 f / 25 - 1) - 0.5 = 1.5 at f = ee50, above the ratio 1.
            app.Statistics.PrePrestigeCumulativeFunctionValue = BigNumber.From(50).Exp10().Exp10();
            automation.SupremacyActive = true;
            automation.PrestigeMode = Automation.PrestigeModes.Time;
            // With both due, supremacy comes first. It is counted, no prestige follows in the same
            // pass, and x drops to level 0.
            updater.DoAutomation();
            Assert.Equal(1, app.Statistics.SupremacyCount);
            Assert.Equal(0, app.Statistics.PrestigeCount);
            Assert.Equal(0, app.Variables.VariableList[0].Level);

            automation.VariableAutoBuyer.IsActive = true;
            // With the auto-buyer back on, the next pass buys x.
            updater.DoAutomation();
            Assert.Equal(1, app.Variables.VariableList[0].Level);
        }

        [Fact]
        public void CatchUpRunsTheTimeAwayInSlicesOfTheAutomationRateAtMostTenThousandAndFasterWhenAccelerated()
        {
            using var app = new App();
            app.Variables.VariableList[0].BoughtLevel = 1;
            var reports = new List<double>();
            // Records each progress value and asks for no acceleration.
            void Count(double progress, out double acceleration)
            {
                reports.Add(progress);
                acceleration = 1;
            }

            // 100 s at 5 s a slice: a report before, one after each slice and one at the end.
            app.TimeUpdater.CatchUp(DateTime.UtcNow.AddSeconds(-100), Count);
            // 20 slices plus the first and last reports make 22, with one of slack either way.
            Assert.InRange(reports.Count, 21, 23);
            Assert.Equal(0, reports[0]);
            Assert.Equal(1, reports[^1]);
            Assert.Equal(100, app.Time.Value.ToDouble(), 2);
            // Ten ticks a second over 100 s make about 1000.
            Assert.InRange(app.Statistics.TickCount, 999, 1000);

            reports.Clear();
            app.TimeUpdater.CatchUp(DateTime.UtcNow.AddDays(-10), Count);
            // Ten days would take far more than 10000 slices, so the count stops at 10000, plus
            // the reports at the ends.
            Assert.InRange(reports.Count, 10001, 10003);

            reports.Clear();
            var time = app.Time.Value;
            app.TimeUpdater.CatchUp(DateTime.UtcNow.AddSeconds(-100), (double progress, out double acceleration) =>
            {
                reports.Add(progress);
                acceleration = 2;
            });
            // An acceleration of 2 doubles each slice, which halves the reports to about 12, while
            // the time gained is still 100.
            Assert.InRange(reports.Count, 11, 13);
            Assert.Equal(100, (app.Time.Value - time).ToDouble(), 2);

            // A clock set back gives nothing.
            time = app.Time.Value;
            app.TimeUpdater.CatchUp(DateTime.UtcNow.AddHours(1));
            // A closed time an hour in the future adds no time.
            Assert.Equal(time.ToDouble(), app.Time.Value.ToDouble(), 6);
        }
    }
}
