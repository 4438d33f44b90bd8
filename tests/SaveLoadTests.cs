/*
 * Round-trips the App's saved state. One App saves its session, a fresh App loads it, and every
 * serialized entry is compared key by key. An encoded export string is also imported into another
 * App. The constructor points PREFERENCES_FILE at a new temp file and registers AppServices before
 * any App is built. Dispose disposes every App made through NewApp, restores the variable and
 * deletes the file, so tests do not share saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The App as AppUI builds it: languages loaded, the app services registered with the game
    /// services the start hands in, and the preferences kept in a file of the test's own.
    /// </summary>
    public class SaveLoadTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put back whatever value the process had before, including null.
        /// </summary>
        private readonly string _previousPreferencesFile = Environment.GetEnvironmentVariable("PREFERENCES_FILE");
        /// <summary>
        /// A new GUID name for each test instance keeps the saves of one test out of another test's
        /// file.
        /// </summary>
        private readonly string _preferencesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        private readonly List<App> _apps = new List<App>();

        public SaveLoadTests()
        {
            Environment.SetEnvironmentVariable("PREFERENCES_FILE", _preferencesFile);
            Localization.CreateLanguages();
            AppServices.Instance = new AppServices(new EmptyGameServices());
        }

        public void Dispose()
        {
            foreach (var app in _apps)
                app.Dispose();
            Environment.SetEnvironmentVariable("PREFERENCES_FILE", _previousPreferencesFile);
            File.Delete(_preferencesFile);
        }

        private App NewApp()
        {
            var app = new App();
            // Tracked so that Dispose can dispose every App, including the one that does the
            // loading.
            _apps.Add(app);
            return app;
        }

        private static Dictionary<string, string> StateOf(App app)
        {
            // GetState yields JSON of string pairs. LastTimeUtc is removed so the comparison skips
            // it, and every other key must match.
            var state = JsonSerializer.Deserialize<Dictionary<string, string>>(app.GetState());
            state.Remove("LastTimeUtc");
            return state;
        }

        [Fact]
        public void ASaveLoadsBackIntoAFreshApp()
        {
            var app = NewApp();
            app.Function.B = BigNumber.From(3.5);
            app.Function.CumulativeValue = BigNumber.From(1e40);
            app.PrestigeCurrency.Prestige = BigNumber.From(120);
            app.Variables.VariableList[0].BoughtLevel = 7;
            app.Stars.TapAmount = BigNumber.From(12);
            app.Statistics.PrestigeCount = 4;
            app.Students.Amount = BigNumber.From(29);
            app.Function.Value = BigNumber.From(1e100);
            app.Buyer.Buy(app.Upgrades.RegularUpgradeList[0], 2);
            app.Buyer.Buy(app.Researches.TheoriesResearch, 1);
            app.Automation.PrestigeExpression.ExpressionString = "b > 2";
            app.Options.GraphQuality = Options.GraphQualities.High;
            app.Session.CurrentPanel = Session.Panel.Students;
            // Everything set above is written by SaveSession into the preferences file that the
            // next App reads.
            app.SaveSession();

            var loaded = NewApp();
            // A fresh App reports a first launch until LoadSession brings in a saved session.
            Assert.True(loaded.Session.IsFirstLaunch);
            loaded.LoadSession(false);

            Assert.False(loaded.Session.IsFirstLaunch);
            Assert.Equal(7, loaded.Variables.VariableList[0].Level);
            Assert.Equal(120.0, loaded.PrestigeCurrency.Prestige.ToDouble(), 9);
            Assert.Equal("b > 2", loaded.Automation.PrestigeExpression.ExpressionString);
            var saved = StateOf(app);
            var reloaded = StateOf(loaded);
            // Lists each saved key that is missing or changed in the reloaded state as "key: old
            // became new", so a failure names exactly which entries did not survive.
            Assert.Empty(saved.Where(pair => !reloaded.TryGetValue(pair.Key, out var value) || value != pair.Value)
                .Select(pair => pair.Key + ": " + pair.Value + " became " + (reloaded.TryGetValue(pair.Key, out var value) ? value : "nothing")));
        }

        [Fact]
        public void AnExportStringImportsIntoAFreshAppButKeepsItsPurchases()
        {
            var app = NewApp();
            app.Function.B = BigNumber.From(42);
            app.Session.RemoveAdsPurchased = true;
            var exported = app.GetEncodedState();

            var other = NewApp();
            // The padding checks that decoding accepts surrounding whitespace. isExternal marks an
            // import, and the receiving App keeps its own purchase flag unset, as asserted below.
            other.LoadSession(other.GetDecodedState(" " + exported + "\n"), isExternal: true, false);

            Assert.Equal(42.0, other.Function.B.ToDouble(), 9);
            Assert.False(other.Session.RemoveAdsPurchased);
        }
    }
}
