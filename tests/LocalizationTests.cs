/*
 * Checks the localization helpers against fixed inputs and checks that the English table has every
 * key the app's sources refer to. The time-format test stores its choices in preferences and
 * clears them before and after, so every run starts from the defaults. The key test reads the
 * source tree as plain text and matches keys with regular expressions. It then compares the keys
 * it needs with the sentences of the loaded default language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void FormatFillsIndexedPlaceholdersAndKeepsLatexBraces()
        {
            // {0} and {1:00} are filled as in string.Format, giving x and 07. {5} has no argument
            // and stays as written, and the single braces of the LaTeX arguments are kept.
            Assert.Equal(@"\frac{a}{b} x 07 {5}", Localization.Format(@"\frac{a}{b} {0} {1:00} {5}", "x", 7));
            // TheoryLocalization fills its templates in two passes.
            Assert.Equal(@"\(\uparrow\: \)\(b_1\) by \(2\)", new TheoryLocalization().GetUpgradeIncCustomDesc("b_1", "2"));
            // Doubled braces are escapes, as in string.Format (TheoryRecurrenceRelations' tickspeed).
            Assert.Equal(@"\text{t }q\text{ = }3", Localization.Format(@"\text{{t }}q\text{{ = }}{0}", 3));
        }

        [Fact]
        public void PluralizePicksTheFormByCount()
        {
            // The count is written before the word, and it picks the singular or plural form.
            Assert.Equal("1 star", Localization.Pluralize("Star", 1));
            Assert.Equal("0 stars", Localization.Pluralize("Star", 0));
        }

        [Fact]
        public void FormatTimeFollowsTheChosenFormats()
        {
            var time = new DateTime(2024, 3, 7, 15, 5, 0, DateTimeKind.Unspecified);
            // forget clears both stored choices and rebuilds the languages, so nothing an earlier
            // run stored affects this one.
            void forget()
            {
                Xamarin.Essentials.Preferences.Remove("TimeFormat");
                Xamarin.Essentials.Preferences.Remove("DateFormat");
                Localization.CreateLanguages();
            }
            try
            {
                forget();
                // With nothing stored, the default is month/day/year with a 12-hour clock.
                Assert.Equal("03/07/2024 3:05 PM", Localization.FormatTime(time));
                Localization.SetTimeFormat(Localization.TimeFormat.Hours24);
                Localization.SetDateFormat(Localization.DateFormat.DayMonthYear);
                Assert.Equal("07/03/2024 15:05", Localization.FormatTime(time));
                Localization.SetDateFormat(Localization.DateFormat.YearMonthDay);
                // The choice holds over the next start.
                Localization.CreateLanguages();
                Assert.Equal("2024-03-07 15:05", Localization.FormatTime(time));
            }
            finally
            {
                // Clearing in finally keeps a failed assertion from leaving the chosen formats in
                // place for later tests.
                forget();
            }
        }

        /// <summary>
        /// Reads every file under ExponentialIdle/src, built or not: literal keys of Get and
        /// Pluralize, the text resources of the XAML, and the toggles' computed Enum{prefix}{value}.
        /// </summary>
        [Fact]
        public void EveryKeyTheSourcesNameIsInTheTable()
        {
            // Walks up from the test output folder to the folder that holds the solution file,
            // where the app's sources are.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ExponentialIdle.sln")))
                dir = Path.GetDirectoryName(dir);
            string src = Path.Combine(dir, "ExponentialIdle", "src");
            // The files of each kind are joined into one text, so each pattern runs once over the
            // whole tree.
            string cs = string.Join("\n", Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
            string xaml = string.Join("\n", Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories).Select(File.ReadAllText));
            // Every pattern captures the key in group 1, and all returns those captures in match
            // order.
            IEnumerable<string> all(string text, string pattern) => Regex.Matches(text, pattern).Select(m => m.Groups[1].Value);

            // The embedded table is the file, sorted by key with no key twice.
            var keys = File.ReadAllLines(Path.Combine(src, "Localization", "en.txt")).Select(l => l.Substring(0, l.IndexOf('='))).ToList();
            // The sorted, distinct list equals the file's order only when the lines are already
            // sorted and no key appears twice.
            Assert.Equal(keys.OrderBy(k => k, StringComparer.Ordinal).Distinct(), keys);
            // The loaded language must hold as many entries as the file has lines, so no line is
            // dropped or merged while loading.
            Assert.Equal(keys.Count, Localization.DefaultLanguage.Sentences.Count);

            // The arguments of Get are matched with a balancing group, so nested calls stay inside
            // the match. A quoted word counts as a key only when no + joins it to its neighbours.
            var needed = new List<string>();
            // A literal joined with + is part of a computed key, listed below.
            foreach (string args in all(cs, @"Localization\.Get\s*\(((?>[^()]+|\((?<d>)|\)(?<-d>))*)\)"))
                needed.AddRange(all(args, @"(?<!\+\s*)""(\w+)""(?!\s*\+)"));
            // A pluralized key needs both its One and its Other form in the table.
            foreach (string key in all(cs, @"Localization\.Pluralize\s*\(\s*""(\w+)"""))
                needed.AddRange(new[] { key + "One", key + "Other" });
            // Resources that an x:Key in XAML or a code assignment to Resources["…"] defines are
            // not table keys. The (?!=) keeps == comparisons out.
            var defined = all(xaml, @"x:Key=""(\w+)""").Concat(all(cs, @"Resources\s*\[\s*""(\w+)""\s*\]\s*=(?!=)")).ToHashSet();
            // Only references to resources that nothing defines are looked up in the table.
            needed.AddRange(all(xaml, @"\{(?:Static|Dynamic)Resource\s+(\w+)\s*\}").Concat(all(cs, @"GetApplicationResource\(""(\w+)""\)")).Where(k => !defined.Contains(k)));

            // ToggleControl shows Localization.Get("Enum" + prefix + value) for the values it cycles.
            var onOff = new[] { "Off", "On" };
            // Maps each toggle prefix to the values it cycles. Most lists come from enums, so
            // adding an enum member requires its Enum key.
            var toggles = new Dictionary<string, IEnumerable<string>>
            {
                ["TimeFormat"] = Enum.GetNames(typeof(Localization.TimeFormat)),
                ["DateFormat"] = Enum.GetNames(typeof(Localization.DateFormat)),
                ["Music"] = onOff,
                ["Sound"] = onOff,
                ["PermAd"] = onOff,
                // Automation.PrestigeModes and SupremacyModes.
                ["AutoPrestMode"] = new[] { "Ratio", "Time", "MathExpression" },
                ["Sorting"] = Enum.GetNames(typeof(Options.AchievementSortingModes)),
                ["Puzzle"] = Enum.GetNames(typeof(Options.FifteenGameColorModes)).Concat(Enum.GetNames(typeof(Options.TorusGameColorModes))).Concat(Enum.GetNames(typeof(Options.ArrowGameColorModes))),
                ["Hover"] = Enum.GetNames(typeof(Options.PuzzleHoverControlModes)),
                ["FreeControl"] = Enum.GetNames(typeof(Options.PuzzleFreeControlModes)),
                ["Animation"] = Enum.GetNames(typeof(Options.PuzzleAnimationModes)),
                ["Restart"] = Enum.GetNames(typeof(Options.PuzzleRestartModes)),
                ["ArrowGameDisplayMode"] = Enum.GetNames(typeof(Options.ArrowGameDisplayModes)),
                ["Theme"] = Options.Themes,
                ["GraphQuality"] = Enum.GetNames(typeof(Options.GraphQualities)),
                ["AccelPos"] = Enum.GetNames(typeof(Options.AccelerationButtonPlacements)),
                ["OffProg"] = Enum.GetNames(typeof(Options.OfflineProgressModes)),
                ["UISize"] = Enum.GetNames(typeof(Options.UISizes)),
            };
            // Finds the prefix given to each Init(app, title, prefix) call, so a toggle missing
            // from the map fails here instead of going unchecked.
            var unlisted = all(cs, @"\.Init(?:<[^>]+>)?\(\s*_?app\s*,\s*(?:Localization\.Get\(\s*""\w+""\s*\)|"""")\s*,\s*""(\w+)""").Where(prefix => !toggles.ContainsKey(prefix)).ToList();
            Assert.Empty(unlisted);
            needed.AddRange(toggles.SelectMany(t => t.Value.Select(value => "Enum" + t.Key + value)));

            // Duplicates are dropped so each missing key is reported once.
            var missing = needed.Where(key => !Localization.DefaultLanguage.Sentences.ContainsKey(key)).Distinct().ToList();
            Assert.Empty(missing);
        }
    }
}
