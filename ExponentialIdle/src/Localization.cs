using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Essentials;

namespace ExponentialIdle
{
    /// <summary>
    /// The game's texts. Each language's sentences are a table embedded in this assembly as
    /// Localization/{code}.txt: one "Key=Value" entry a line, sorted by key, the value taken as
    /// written. A key missing from the active language falls back to the default language, then to
    /// the key itself.
    /// </summary>
    public static class Localization
    {
        public enum TimeFormat
        {
            Hours12,
            Hours24
        }

        public enum DateFormat
        {
            DayMonthYear,
            MonthDayYear,
            YearMonthDay
        }

        public class Language
        {
            public string Code { get; }
            public string Name { get; }
            public bool IsRTL { get; }
            public bool IsActive { get; set; } = true;
            public TimeFormat DefaultTimeFormat { get; }
            public DateFormat DefaultDateFormat { get; }
            public Dictionary<string, string> Sentences { get; }

            /// <summary>
            /// Marks that keep a run in the language's own direction (right-to-left mark for a
            /// right-to-left language) or in the other one. Left-to-right languages need neither.
            /// </summary>
            public string DirectionCharacter => IsRTL ? "\u200F" : "";
            public string AntiDirectionCharacter => IsRTL ? "\u200E" : "";

            public Language(string code, string name, bool isRTL, TimeFormat defaultTimeFormat, DateFormat defaultDateFormat)
            {
                Code = code;
                Name = name;
                IsRTL = isRTL;
                DefaultTimeFormat = defaultTimeFormat;
                DefaultDateFormat = defaultDateFormat;
                Sentences = LoadSentences(code);
            }
        }

        /// <summary>
        /// Only the languages that have a table.
        /// </summary>
        public static Dictionary<string, Language> Languages { get; private set; }
        public static Language DefaultLanguage { get; private set; }
        public static Language ActiveLanguage { get; private set; }

        private static TimeFormat _timeFormat;
        private static DateFormat _dateFormat;

        /// <summary>
        /// {n} or {n:format}. Other braces belong to the LaTeX of the templates and stay.
        /// </summary>
        private static readonly Regex _placeholder = new Regex(@"\{\{|\}\}|\{(\d+)(?::([^{}]*))?\}");

        static Localization()
        {
            CreateLanguages();
        }

        public static void CreateLanguages()
        {
            Languages = new Dictionary<string, Language>();
            var english = new Language("en", "English", false, TimeFormat.Hours12, DateFormat.MonthDayYear);
            Languages.Add(english.Code, english);

            // The player's choice is kept on the device, not in a save slot, and holds over launches.
            DefaultLanguage = english;
            ActiveLanguage = Languages.TryGetValue(Preferences.Get("Language", ""), out Language language) ? language : english;
            _timeFormat = Enum.TryParse(Preferences.Get("TimeFormat", ""), out TimeFormat timeFormat) ? timeFormat : ActiveLanguage.DefaultTimeFormat;
            _dateFormat = Enum.TryParse(Preferences.Get("DateFormat", ""), out DateFormat dateFormat) ? dateFormat : ActiveLanguage.DefaultDateFormat;
        }

        /// <summary>
        /// A code without a table leaves the active language as it is.
        /// </summary>
        public static void SetLanguage(string code)
        {
            if (Languages.TryGetValue(code, out Language language))
            {
                ActiveLanguage = language;
                Preferences.Set("Language", code);
            }
        }

        public static string Get(string key)
        {
            if (ActiveLanguage.Sentences.TryGetValue(key, out string sentence) || DefaultLanguage.Sentences.TryGetValue(key, out sentence))
            {
                return sentence;
            }

            return key;
        }

        /// <summary>
        /// Fills {n} with the n-th argument, {n:format} with it formatted, and turns {{ and }} into
        /// single braces, as string.Format does (TheoryRecurrenceRelations builds a template with
        /// them). A placeholder without an argument stays, so that a template can be filled in two
        /// passes; other braces (LaTeX groups) stay as they are.
        /// </summary>
        public static string Format(string template, params object[] args)
        {
            return _placeholder.Replace(template, match =>
            {
                if (match.Value == "{{" || match.Value == "}}")
                {
                    return match.Value.Substring(1);
                }

                if (!int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index >= args.Length)
                {
                    return match.Value;
                }

                object arg = args[index];
                if (match.Groups[2].Success && arg is IFormattable formattable)
                {
                    return formattable.ToString(match.Groups[2].Value, CultureInfo.CurrentCulture);
                }

                return arg?.ToString() ?? "";
            });
        }

        /// <summary>
        /// The count with the key's singular ({key}One) or plural ({key}Other) sentence, such as
        /// "1 star" or "3 stars".
        /// </summary>
        public static string Pluralize(string key, int count)
        {
            return Format(Get(key + (count == 1 ? "One" : "Other")), count);
        }

        public static TimeFormat GetTimeFormat() => _timeFormat;

        public static void SetTimeFormat(TimeFormat timeFormat)
        {
            _timeFormat = timeFormat;
            Preferences.Set("TimeFormat", timeFormat.ToString());
        }

        public static DateFormat GetDateFormat() => _dateFormat;

        public static void SetDateFormat(DateFormat dateFormat)
        {
            _dateFormat = dateFormat;
            Preferences.Set("DateFormat", dateFormat.ToString());
        }

        /// <summary>
        /// Date and time of day in the chosen formats; a UTC time is shown in local time.
        /// </summary>
        public static string FormatTime(DateTime time)
        {
            if (time.Kind == DateTimeKind.Utc)
            {
                time = time.ToLocalTime();
            }

            string date = _dateFormat == DateFormat.DayMonthYear ? "dd/MM/yyyy"
                : _dateFormat == DateFormat.MonthDayYear ? "MM/dd/yyyy"
                : "yyyy-MM-dd";
            string clock = _timeFormat == TimeFormat.Hours12 ? "h:mm tt" : "HH:mm";
            return time.ToString(date + " " + clock, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps a text that may start or end with neutral characters (digits, LaTeX, punctuation)
        /// in the reading direction of a right-to-left language.
        /// </summary>
        public static string AdjustRTL(Language language, string text)
        {
            return language.IsRTL ? language.DirectionCharacter + text + language.DirectionCharacter : text;
        }

        private static Dictionary<string, string> LoadSentences(string code)
        {
            var sentences = new Dictionary<string, string>();
            var assembly = typeof(Localization).Assembly;
            using (var stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.Localization.{code}.txt"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        sentences[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }

            return sentences;
        }
    }
}
