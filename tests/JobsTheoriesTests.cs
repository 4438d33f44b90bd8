/*
 * Tests for the built-in and custom theories that drive a headless game through taps and ticks,
 * then check both the rendered screen and the app's state. AtTheories and AtCustomTheories build
 * the starting state inside GameHarness.AtMainPage, and each test then taps visible text or image
 * names and uses RunUntil to wait for popups or text. Tick pauses the real clock and runs a chosen
 * number of ticks by hand, so amounts after N ticks are exact. Custom theories come either from
 * files served by RepositoryServer through Installed, or from inline scripts through Script. Two
 * tests write new entries into the shared RepositoryServer.Files before they download.
 */
using System;
using System.Linq;
using ExponentialIdle.View;
using Microcharts.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The jobs of the theories and the custom theories, used as a player uses them on the headless
    /// phone: choosing, playing, publishing and the stages of a theory, then the custom theories
    /// through their selector, settings and panel, and the rules they rest on.
    /// </summary>
    public class JobsTheoriesTests
    {
        /// <summary>
        /// 1e31 of a currency, enough for the buy-all and auto-buyer purchases; the auto-buyer
        /// check multiplies it by 1000 to 1e34, so new levels can be bought after buy-all has spent
        /// funds.
        /// </summary>
        static readonly BigNumber Rich = BigNumber.From(1e31);

        /// <summary>
        /// A player with students who has bought theories levels of the theories research and looks
        /// at the theory panel, past its instructions (and every chapter but the last).
        /// </summary>
        static GameHarness AtTheories(int theories, int active = -1, Action<App> setUp = null) =>
            GameHarness.AtMainPage(app =>
            {
                app.Variables.VariableList[0].BoughtLevel = 1;
                app.Students.Amount = BigNumber.From(200);
                // The count of research levels decides which theories are open. AtTheories(2)
                // leaves Linear Algebra locked while Differential Calculus (id 1) is open, and
                // AtTheories(8) followed by a refund of 6 leaves 2 levels, which locks theory 7.
                app.Buyer.Buy(app.Researches.TheoriesResearch, theories);
                // Every chapter except the QED chapter is unlocked; the last-lemma test unlocks
                // that one itself in its setUp.
                foreach (var chapter in app.Story.ChapterList.Where(c => c != app.Story.QEDChapter))
                    chapter.IsUnlocked = true;
                var session = app.Session;
                session.CurrentPanel = Session.Panel.Theory;
                // Chained assignment: the single true on the right is stored in each flag, right
                // to left.
                session.HasSeenTheories = session.HasSeenFirstTheory = session.HasSeenTheoryUpgradePanel = true;
                session.HasSeenSecondTheory = session.HasSeenLastTheory = session.HasSeenPublication = true;
                // The default of -1 starts nothing, so ActiveTheory stays null; any index from 0
                // up is started before setUp runs.
                if (active >= 0)
                    app.Theories.StartTheory(active);
                // Runs last, after StartTheory, so a callback can write to
                // app.Theories.ActiveTheory's currencies and upgrades, as several tests do.
                setUp?.Invoke(app);
            });

        /// <summary>
        /// Stops the game's clock and runs ticks of it, each as the clock runs one.
        /// </summary>
        static void Tick(GameHarness game, int ticks)
        {
            // Pausing first keeps the real timer from adding ticks of its own, so the counts the
            // tests assert (for example 3 after 7 ticks) come only from this loop.
            game.App.TimeUpdater.Pause();
            for (int i = 0; i < ticks; i++)
            {
                // The tick runs on the app's thread through Sync, with the same arguments for
                // every tick.
                game.App.Sync(() => game.App.TimeUpdater.DoTick(1, 0, TickOrigin.Tick));
                // The null check raises TickCompleted only when a handler is attached; RunPending
                // then lets queued work finish before the next tick starts.
                game.App.TimeUpdater.TickCompleted?.Invoke();
                game.RunPending();
            }
        }

        /// <summary>
        /// Depth first: yields the element itself, then the whole subtree of each logical child in
        /// order; a leaf yields only itself.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// A player past the last chapter who looks at the custom theory panel, with these theories
        /// installed (none started).
        /// </summary>
        static GameHarness AtCustomTheories(params CustomTheoryDescriptor[] installed) =>
            GameHarness.AtMainPage(app =>
            {
                app.Variables.VariableList[0].BoughtLevel = 1;
                // Unlike AtTheories, this loop includes the last chapter, because custom theories
                // sit past it.
                foreach (var chapter in app.Story.ChapterList)
                    chapter.IsUnlocked = true;
                app.Session.CurrentPanel = Session.Panel.CustomTheory;
                app.Session.HasSeenCustomTheories = true;
                // Descriptors are added in argument order; with no arguments the selector starts
                // empty, which the download tests depend on.
                foreach (var descriptor in installed)
                    app.CustomTheories.AddOrReplaceDescriptor(descriptor);
                // The installed list is serialized once, after every descriptor has been added.
                new Serializer().Serialize(app.CustomTheories.Descriptors);
            });

        static CustomTheoryDescriptor Installed(string path)
        {
            // Reads the script text that RepositoryServer holds for the path and parses it into a
            // descriptor.
            var descriptor = CustomTheoryDescriptorJsParser.Parse(RepositoryServer.Read(path));
            // The leading slash is dropped because Url already ends in one: "/dev/x.js" becomes
            // Url + "dev/x.js". This matches the address the download tests type.
            descriptor.Url = RepositoryServer.Url + path.Substring(1);
            return descriptor;
        }

        /// <summary>
        /// A theory that acts on the game from buttons over its equation, shows its own popup and
        /// a web image, and has an achievement and a story chapter.
        /// </summary>
        const string Actions =
            "var id = 'actions'; var name = 'Actions'; var permissions = Permissions.PERFORM_GAME_ACTIONS;\n" +
            "var rho = theory.createCurrency(); var a = theory.createUpgrade(0, rho, new FreeCost());\n" +
            "theory.createAchievement(0, 'First a', 'Buy a.', () => a.level > 0);\n" +
            "theory.createStoryChapter(0, 'Begin', 'The script begins.', () => false);\n" +
            "var popup = ui.createPopup({ title: 'Script popup', content: ui.createLabel({ text: 'Made by the script' }) });\n" +
            "var getEquationOverlay = () => ui.createStackLayout({ children: [\n" +
            "  ui.createButton({ text: 'Prestige now', onClicked: () => game.prestige() }),\n" +
            "  ui.createButton({ text: 'Show popup', onClicked: () => popup.show() }),\n" +
            "  ui.createImage({ source: ImageSource.fromUri('http://127.0.0.1/pic.png') }) ] });\n" +
            "var tick = (elapsedTime, multiplier) => rho.value += a.level * elapsedTime;\n";

        /// <summary>
        /// Inline scripts get a URL made of a fixed local prefix, the parsed id and ".js"; the
        /// settings test expects the copy button to put this exact URL on the clipboard.
        /// </summary>
        static CustomTheoryDescriptor Script(string script)
        {
            var descriptor = CustomTheoryDescriptorJsParser.Parse(script);
            // The id comes from the script's own id variable, so 'actions' yields a name ending in
            // "actions.js".
            descriptor.Url = "http://127.0.0.1/" + descriptor.Id + ".js";
            return descriptor;
        }

        /// <summary>
        /// Read on the app's thread; it is null when no custom theory is running, for example after
        /// the delete.
        /// </summary>
        static CustomTheory ActiveCustomTheory(GameHarness game) => game.App.Sync(() => game.App.CustomTheories.ActiveCustomTheory);

        [Fact]
        public void ALockedTheorySaysSoAndAnUnlockedOneIsSwitchedToAfterTheConfirmation()
        {
            using var game = AtTheories(2, active: 0);
            // Tapping the active theory's name, not a selector button, opens the selector.
            game.Tap("Recurrence Relations");
            Assert.True(game.RunUntil(() => game.TopContent is TheorySelectorPopup));

            game.Tap("Linear Algebra");
            Assert.True(game.RunUntil(() => game.TopContent is GenericPopup));
            // With only 2 research levels, Linear Algebra stays locked and shows a message instead
            // of switching.
            Assert.Contains(Localization.Get("TheoryPopupLockedMsg"), game.Render());
            game.Tap(Localization.Get("GenPopupClose"));
            // Closing the locked message returns to the selector, not to the panel.
            Assert.True(game.RunUntil(() => game.TopContent is TheorySelectorPopup));

            game.Tap("Differential Calculus");
            // A confirmation appears because a theory is already running.
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("ChangeTheoryConfirmMsg"))));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            // Differential Calculus has id 1, so the active theory changed from 0.
            Assert.Equal(1, game.App.Theories.ActiveTheory.Id);
            Assert.True(game.RunUntil(() => game.Render().Contains("\\dot{\\rho}=q_1r_1")));
        }

        [Fact]
        public void ATheoryIsPlayedWithItsUpgradesItsPermanentUpgradesBuyAllAndTheAutoBuyer()
        {
            // 200 rho is enough for the first q_1 and q_2 levels.
            using var game = AtTheories(1, active: 0, app => app.Theories.ActiveTheory.CurrencyList[0].Value = BigNumber.From(200));
            var theory = game.App.Theories.ActiveTheory;
            var rho = theory.CurrencyList[0];
            game.Tap("q_1=0");
            game.Tap("q_2=2^{0}");
            // Each tap on an upgrade's equation buys one level, so q_1 goes from 0 to 1.
            Assert.Equal(1, theory.UpgradeList[0].Level);
            var before = rho.Value;
            Tick(game, 10);
            Assert.True(rho.Value > before);

            rho.Value = Rich;
            // This image switches the list to the permanent upgrades, which hides the q_1 row; the
            // wait below confirms the switch.
            game.Tap("<updownarrows.png>");
            Assert.True(game.RunUntil(() => !game.Render().Contains("q_1=")));
            game.Tap("Buy all");
            game.Tap("Upgrade auto-buyer");
            // Both permanent upgrades must be bought before the Buy all button and the Auto toggle
            // exist on the upgrade list.
            Assert.True(theory.BuyAllAvailable && theory.AutoBuyerAvailable);
            game.Tap("<updownarrows.png>");
            Assert.True(game.RunUntil(() => !game.Render().Contains("Upgrade auto-buyer")));
            game.Tap(Localization.Get("BuyablesBuyAll"));
            // Only the first four upgrades are checked; each passes level 10 with 1e31 rho.
            Assert.True(theory.UpgradeList.Take(4).All(u => u.Level > 10));

            game.Tap("Auto");
            Assert.True(theory.AutoBuyerActive);
            // Buy all has spent funds, so more rho is needed for the auto-buyer to afford another
            // level.
            rho.Value = Rich * BigNumber.From(1000);
            int level = theory.UpgradeList[0].Level;
            // DoAutomation is called directly rather than waiting for the paused clock.
            game.App.Sync(game.App.TimeUpdater.DoAutomation);
            Assert.True(theory.UpgradeList[0].Level > level);
        }

        [Fact]
        public void TheGraphsFollowTheTheoryAndThe3DGraphTurnsWhenPannedAndShrinksWhenPinched()
        {
            // q_1 at level 1 makes rho grow, so the chart's line rises over the 30 ticks.
            using var game = AtTheories(8, active: 0, app => app.Theories.ActiveTheory.UpgradeList[0].BoughtLevel = 1);
            var panel = game.Find<TheoryPanel>("TheoryPanel");
            var chart = (Microcharts.LineChart)panel.FindByName<GraphView>("EquationGraph").FindByName<ChartView>("EquationGraph").Chart;
            Tick(game, 30);
            Assert.NotEmpty(chart.Entries);
            Assert.True(chart.Entries.Last().Value > chart.Entries.First().Value);

            // Theory 7 draws the 3D graph; one level of its first upgrade gives the surface
            // something to draw.
            game.App.Sync(() => game.App.Theories.StartTheory(7));
            game.App.Sync(() => game.App.Buyer.Buy(game.App.Theories.ActiveTheory.UpgradeList[0], 1));
            var canvas = panel.FindByName<Graph3DView>("Equation3DGraph").FindByName<SKCanvasView>("Graph3D");
            // Only the horizontal extent is kept: x runs from the first to the last column holding
            // any pixel with nonzero alpha, and y stays 0. If columns 40 to 200 are drawn, Width
            // is 160.
            SKRectI drawn = SKRectI.Empty;
            canvas.PaintSurface += (s, e) =>
            {
                using var image = e.Surface.Snapshot();
                using var bitmap = SKBitmap.FromImage(image);
                // Each column is scanned top to bottom until it finds a visible pixel; a blank
                // canvas leaves xs empty, so drawn becomes Empty.
                var xs = Enumerable.Range(0, bitmap.Width).Where(x => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y).Alpha > 0));
                drawn = xs.Any() ? new SKRectI(xs.First(), 0, xs.Last(), 0) : SKRectI.Empty;
            };
            Tick(game, 30);
            Assert.True(game.RunUntil(() => drawn.Width > 0));
            var wide = drawn;

            var pan = canvas.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
            // Sends 16 pan updates, from 0 to 150 in steps of 10, along x only, so the graph turns
            // about its vertical axis.
            for (int x = 0; x <= 150; x += 10)
                pan.SendPan(canvas, x, 0, 1);
            // The gesture does not repaint by itself here, so a redraw is forced before the
            // comparison.
            canvas.InvalidateSurface();
            Assert.True(game.RunUntil(() => drawn != wide));

            var turned = drawn;
            var pinch = canvas.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
            pinch.SendPinchStarted(canvas, Point.Zero);
            pinch.SendPinch(canvas, 0.5, Point.Zero);
            pinch.SendPinchEnded(canvas);
            canvas.InvalidateSurface();
            // The pinch halves the scale, and the check allows slack up to 0.6: with a turned
            // width of 160, the new width must fall below 96.
            Assert.True(game.RunUntil(() => drawn.Width < turned.Width * 0.6));
        }

        [Fact]
        public void APublicationRestartsTheTheoryWithItsBonusAfterAMilestoneAndTheMultiplierInfo()
        {
            using var game = AtTheories(1, active: 0, app =>
            {
                app.Theories.ActiveTheory.CurrencyList[0].Value = Rich;
                // Owning the first permanent upgrade is what shows the publish button; the
                // publishing rules test checks this.
                app.Theories.ActiveTheory.PermanentUpgradeList[0].BoughtLevel = 1;
            });
            var theory = game.App.Theories.ActiveTheory;
            // One tick lets Tau follow the 1e31 rho before its value is kept for comparison.
            Tick(game, 1);
            var tau = theory.Tau;
            game.Tap(Localization.Get("PublicationPopupPublish"));
            Assert.True(game.RunUntil(() => game.TopContent is PublicationPopup));

            game.Tap("<info.png>");
            Assert.True(game.RunUntil(() => game.TopContent is PublicationMultiplierPopup));
            game.Tap(Localization.Get("GenPopupClose"));
            Assert.True(game.RunUntil(() => game.TopContent is PublicationPopup));
            // Taps the milestone row whose text holds this phrase, raising its first milestone to
            // level 1.
            game.Tap("exponent by");
            Assert.Equal(1, theory.MilestoneUpgradeList[0].Level);

            game.Tap(Localization.Get("PublicationPopupPublish"));
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("PublicationPopupConfirm"))));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            // Publishing records the Tau held before the reset as LastPublication.
            Assert.Equal(tau, theory.LastPublication);
            Assert.True(theory.CurrencyList[0].Value.IsZero);
            // The currency resets to zero, but the milestone level survives the publication.
            Assert.Equal(1, theory.MilestoneUpgradeList[0].Level);
            Assert.True(theory.GetBonus(theory.LastPublication) > BigNumber.One);
        }

        [Fact]
        public void TheLastLemmaOpensTheStageArrowsAndAStageResetClearsItsProgress()
        {
            using var game = AtTheories(9, active: 8, app =>
            {
                app.Story.QEDChapter.IsUnlocked = true;
                var theory = app.Theories.ActiveTheory;
                // Each of six rounds refills rho and proves one lemma, so the theory starts at
                // lemma level 6 with 1e300 rho left over.
                for (int i = 0; i < 6; i++)
                {
                    theory.CurrencyList[0].Value = BigNumber.From("1e300");
                    app.Buyer.Buy(theory.SingularUpgradeList[0], 1);
                }
                theory.CurrencyList[0].Value = BigNumber.From("1e300");
            });
            var theory = game.App.Theories.ActiveTheory;
            var lemma = theory.SingularUpgradeList[0];
            // The seventh lemma is bought from the panel, raising the level to 7.
            game.Tap("Prove lemma 7");
            Assert.Equal(7, lemma.Level);
            Tick(game, 1);

            // The left arrow steps back one stage, and the level follows to 6.
            game.Tap("<arrow_120_left.png>");
            Assert.Equal(6, lemma.Level);
            Tick(game, 10);
            game.Tap("q_1=0");
            // In this stage the only available upgrade at level 1 is the one just bought from its
            // equation; Single throws if there are zero or several.
            var q1 = theory.UpgradeList.Single(u => u.IsAvailable && u.Level == 1);
            Assert.False(theory.CurrencyList[0].Value.IsZero);
            game.Tap(Localization.Get("TheoryPanelResetStage"));
            Assert.True(game.RunUntil(() => game.Render().Contains(theory.GetResetStageMessage())));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            Assert.True(theory.CurrencyList[0].Value.IsZero);
            Assert.Equal(0, q1.Level);
            // A stage reset clears rho and the stage's upgrades but keeps the lemma level.
            Assert.Equal(6, lemma.Level);
        }

        [Fact]
        public void TheCustomTheoryPanelOpensTheSelectorWithTheInstalledTheoriesAndItsInfo()
        {
            using var game = AtCustomTheories(Installed("/v1.4.40/official/linear-growth.js"), Installed("/v1.4.40/community/two-rates.js"));
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheorySelectorPopup));
            // Both installed theories are labelled new because neither has been started yet.
            Assert.True(game.RunUntil(() => game.Render().Contains("Linear Growth | " + Localization.Get("CustomTheoryNew"))));
            Assert.Contains("Two Rates | " + Localization.Get("CustomTheoryNew"), game.Render());

            game.Tap("<info.png>");
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheoryInfoPopup));
        }

        [Fact]
        public void ACustomTheoryStartsFromTheSelectorAndAnotherIsSwitchedToAfterTheConfirmation()
        {
            using var game = AtCustomTheories(Installed("/v1.4.40/official/linear-growth.js"), Installed("/v1.4.40/community/two-rates.js"));
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            // No confirmation is shown because no custom theory is active yet.
            game.Tap("Linear Growth");
            Assert.True(game.RunUntil(() => game.TopPopup == null && game.Render().Contains("a_1=0")));
            var linear = ActiveCustomTheory(game);
            game.Tap("a_1=0");
            Tick(game, 10);
            Assert.True(linear.CurrencyList[0].Value > BigNumber.Zero);

            // Tapping the running theory's name opens the selector again.
            game.Tap("Linear Growth");
            game.Tap("Two Rates");
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("ChangeTheoryConfirmMsg"))));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopPopup == null && game.Render().Contains("b_1=0")));
            Assert.Equal("local_two_rates", ActiveCustomTheory(game).ScriptId);
            // Switching away keeps the earlier theory's state under its id.
            Assert.True(game.App.Sync(() => game.App.CustomTheories.GetStateById("local_linear_growth", out _)));
        }

        [Fact]
        public void AnEquationAreaDrawnByTheScriptHearsTouchesAtTheirPlaceAndTheTheoryAfterItShowsItsEquations()
        {
            var drawn = Script("var id = 'drawn'; var name = 'Drawn'; var rho = theory.createCurrency();\n" +
                "var label = ui.createLabel({ text: 'Drawn by the script', margin: new Thickness(10),\n" +
                "  onTouched: e => label.text = (e.absoluteX > e.x && e.absoluteY > e.y) ? 'Touched in the panel' : 'Touched at the origin' });\n" +
                "var getEquationDelegate = () => label;\n");
            var linear = Installed("/v1.4.40/official/linear-growth.js");
            using var game = AtCustomTheories(drawn, linear);
            game.App.Sync(() => game.App.CustomTheories.StartTheory("drawn"));
            Assert.True(game.RunUntil(() => game.Render().Contains("Drawn by the script")));
            // While the script draws the equation area, the built-in equations grid is hidden.
            Assert.False(game.Find<Grid>("EquationsGrid").IsVisible);
            game.Tap("Drawn by the script");
            Assert.True(game.RunUntil(() => game.Render().Contains("Touched in the panel")));

            // Started directly through the app, so no confirmation popup appears.
            game.App.Sync(() => game.App.CustomTheories.StartTheory(linear.Id));
            Assert.True(game.RunUntil(() => ActiveCustomTheory(game)?.ScriptId == linear.Id && !game.Render().Contains("Touched in the panel")));
            // The grid comes back for a theory that leaves the equation area to the game.
            Assert.True(game.RunUntil(() => game.Find<Grid>("EquationsGrid").IsVisible));
        }

        [Fact]
        public void TheSettingsOfACustomTheoryCopyItsAddressShowItsAchievementsAndChaptersResetAndDeleteIt()
        {
            var actions = Script(Actions);
            using var game = AtCustomTheories(actions);
            game.App.Sync(() => game.App.CustomTheories.StartTheory("actions"));
            Assert.True(game.RunUntil(() => game.Render().Contains("Actions")));
            game.Tap("Actions");
            game.Tap("<settings.png>");
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheorySettingsPopup));

            // The copy button puts the theory's URL on the clipboard; for this script that URL was
            // set by Script.
            game.Tap("<copy.png>");
            Assert.True(game.RunUntil(() => Xamarin.Essentials.Clipboard.GetTextAsync().Result == actions.Url));
            game.Tap(Localization.Get("StatsPopupStatAchiev"));
            Assert.True(game.RunUntil(() => game.Render().Contains("First a")));
            // Back must report that it handled the press and must land on the settings popup
            // again.
            Assert.True(game.Screen.Back() && game.RunUntil(() => game.TopContent is CustomTheorySettingsPopup));
            game.Tap(Localization.Get("StatsPopupStatStory"));
            Assert.True(game.RunUntil(() => game.TopContent is StoryChaptersPopup && game.Render().Contains("Begin")));
            Assert.True(game.Screen.Back() && game.RunUntil(() => game.TopContent is CustomTheorySettingsPopup));

            var theory = ActiveCustomTheory(game);
            // The upgrade has a FreeCost, so this buys level 1 with no currency.
            game.App.Sync(() => game.App.Buyer.Buy(theory.UpgradeList[0], 1));
            game.Tap(Localization.Get("CustomTheoryReset"));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopPopup == null));
            // A reset replaces the running instance with a new one, starting from level 0.
            Assert.NotSame(theory, ActiveCustomTheory(game));
            Assert.Equal(0, ActiveCustomTheory(game).UpgradeList[0].Level);

            game.Tap("Actions");
            game.Tap("<settings.png>");
            // Deleting returns to the selector with nothing active and with no descriptors left.
            game.Tap(Localization.Get("CustomTheoryDelete"));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheorySelectorPopup));
            Assert.Null(ActiveCustomTheory(game));
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("TheoryPanelTapToSelect"))));
            Assert.Empty(game.App.Sync(() => game.App.CustomTheories.Descriptors));
            // The saved descriptor list is stored under the state name followed by
            // "CustomTheoryDescriptors"; the default "" is returned when the key is absent.
            Assert.DoesNotContain("actions", Xamarin.Essentials.Preferences.Get(Serializer.GetCurrentStateName() + "CustomTheoryDescriptors", ""));
        }

        [Fact]
        public void AScriptAllowedGameActionsPrestigesFromItsButtonAndShowsItsPopupAndAWebImage()
        {
            using var game = AtCustomTheories();
            // Puts the script on the shared server so the add popup can download it from this
            // path.
            RepositoryServer.Files["/dev/actions.js"] = Actions;
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            game.Tap("<add.png>");
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheoryAddPopup));
            // Types the full address into the entry that Number returns for the URL field.
            game.Screen.Type(game.Number(game.Find<Entry>("TheoryUrlEntry")), RepositoryServer.Url + "dev/actions.js");
            game.Tap(Localization.Get("CustomTheoryAddDownload"));
            // The script asks for PERFORM_GAME_ACTIONS, so the player must accept a permission
            // prompt before it is installed.
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("CustomTheoryDownloadPermPGA"))));
            game.Tap(Localization.Get("GenPopupYes"));
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("CustomTheoryAddSuccess"))));
            game.Tap(Localization.Get("GenPopupClose"));

            game.Tap("Actions");
            Assert.True(game.RunUntil(() => game.TopPopup == null && game.Render().Contains("Prestige now")));
            // No error in the script context means the overlay and the popup were built without a
            // failure.
            Assert.Null(ActiveCustomTheory(game).Services.Context.Error);
            long prestiges = game.App.Statistics.PrestigeCount;
            game.Tap("Prestige now");
            // The button's game.prestige() call should raise the prestige count by exactly one.
            Assert.True(game.RunUntil(() => game.App.Statistics.PrestigeCount == prestiges + 1));
            game.Tap("Show popup");
            Assert.True(game.RunUntil(() => game.Render().Contains("Made by the script")));
        }

        [Fact]
        public void TheSelectorNamesTheNextTheoryToResearchOnlyAndARefundLocksAndStopsTheActiveOne()
        {
            // Eight research levels with theory 7 active: the selector lists the opened theories
            // plus the next one to research.
            using var game = AtTheories(8, active: 7);
            game.Tap("Chaos Theory");
            Assert.True(game.RunUntil(() => game.TopContent is TheorySelectorPopup));
            // A theory two steps past the research level is not shown at all.
            Assert.DoesNotContain("Convergence Test", game.Render());
            Assert.True(game.Screen.Back() && game.RunUntil(() => game.TopPopup == null));

            var app = game.App;
            // Refunding 6 of the 8 levels leaves 2, which locks theory 7; the refund also stops
            // it, so ActiveTheory becomes null.
            app.Sync(() => app.Buyer.Refund(app.Researches.TheoriesResearch, 6));
            Assert.Null(app.Theories.ActiveTheory);
            // The rendered screen is the failure message, so a failed wait shows what was on
            // screen.
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("TheoryPanelTapToSelect"))), game.Render());
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            Assert.True(game.RunUntil(() => game.TopContent is TheorySelectorPopup));
            Assert.Contains("Chaos Theory", game.Render());
            // Chaos Theory is still listed, but a theory past the remaining research levels only
            // shows the locked message.
            game.Tap("Polynomials");
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("TheoryPopupLockedMsg"))));
            Assert.Null(app.Theories.ActiveTheory);
        }

        [Fact]
        public void PublishingNeedsItsUpgradeAndATauAboveTheLastPublication()
        {
            using var game = AtTheories(1, active: 0, app => app.Theories.ActiveTheory.CurrencyList[0].Value = Rich);
            var theory = game.App.Theories.ActiveTheory;
            Tick(game, 1);
            // Without the first permanent upgrade, no publish button is rendered, even with 1e31
            // rho.
            Assert.DoesNotContain(Localization.Get("PublicationPopupPublish"), game.Render());

            game.App.Sync(() => game.App.Buyer.Buy(theory.PermanentUpgradeList[0], 1));
            Tick(game, 1);
            // Publishing directly sets LastPublication to the current Tau, so the next publish
            // needs a higher Tau.
            game.App.Sync(game.App.Theories.PublishActiveTheory);
            var last = theory.LastPublication;
            Tick(game, 1);
            game.Tap(Localization.Get("PublicationPopupPublish"));
            Assert.True(game.RunUntil(() => game.TopContent is PublicationPopup));
            // With Tau not yet above the last publication, this tap does nothing: the popup stays
            // open and LastPublication is unchanged.
            game.Tap(Localization.Get("PublicationPopupPublish"));
            game.RunPending();
            Assert.IsType<PublicationPopup>(game.TopContent);
            Assert.Equal(last, theory.LastPublication);
        }

        [Fact]
        public void ATheoryAskingForGameActionsIsNotInstalledWhenThePlayerRefuses()
        {
            using var game = AtCustomTheories();
            RepositoryServer.Files["/dev/refused.js"] = Actions;
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            game.Tap("<add.png>");
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheoryAddPopup));
            game.Screen.Type(game.Number(game.Find<Entry>("TheoryUrlEntry")), RepositoryServer.Url + "dev/refused.js");
            game.Tap(Localization.Get("CustomTheoryAddDownload"));
            Assert.True(game.RunUntil(() => game.Render().Contains(Localization.Get("CustomTheoryDownloadPermPGA"))));
            // Refusing the permission goes back to the add popup and installs nothing.
            game.Tap(Localization.Get("GenPopupNo"));
            Assert.True(game.RunUntil(() => game.TopContent is CustomTheoryAddPopup));
            Assert.Empty(game.App.Sync(() => game.App.CustomTheories.Descriptors));
        }

        [Fact]
        public void AFailingScriptShowsItsErrorAndStaysInertWithItsLastGoodStateSaved()
        {
            using var game = AtCustomTheories(Script(
                "var id = 'failing'; var name = 'Failing'; var rho = theory.createCurrency();\n" +
                "var tick = (elapsedTime, multiplier) => { rho.value += 1; if (rho.value > 2) missing.value = 1; };\n"));
            game.Tap(Localization.Get("TheoryPanelTapToSelect"));
            game.Tap("Failing");
            Assert.True(game.RunUntil(() => game.TopPopup == null && ActiveCustomTheory(game) != null));
            var theory = ActiveCustomTheory(game);
            Tick(game, 2);
            // The state committed here holds rho = 2.
            game.App.Sync(game.App.CustomTheories.CommitActiveTheoryState);
            // The third tick fails, leaving rho at 3, and the theory stays inert after that, so
            // the remaining four ticks add nothing.
            Tick(game, 5);
            Assert.Equal(3, theory.CurrencyList[0].Value.ToDouble());

            // The warning image opens the script's error message.
            game.Tap("<warning.png>");
            Assert.True(game.RunUntil(() => game.Render().Contains("missing is not defined")));
            // Sleep saves the game, and a new App loads that saved state: it holds the committed
            // 2, not the 3 reached before the failure.
            game.Sleep();
            using var saved = new App();
            saved.LoadSession(Serializer.GetState(Serializer.GetCurrentStateName()), false, false);
            Assert.Equal(2, saved.CustomTheories.ActiveCustomTheory.CurrencyList[0].Value.ToDouble());
        }
    }
}
