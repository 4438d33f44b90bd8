/*
 * Converts the game's model objects to and from a flat dictionary of named entries, with each
 * value stored as its own JSON text, and keeps save-slot bookkeeping in device preferences. Saving
 * calls one Serialize overload per model; each feeds the generic Serialize<T> writer into State,
 * and GetStateString then turns State into a single JSON string. Loading builds a Serializer from
 * such a string and calls the matching Deserialize overloads. These look up each key through
 * Deserialize<T> and change a property only when its key is present. Older key names are read too,
 * and the isExternal flag skips device-bound settings on load. Custom theory descriptors bypass
 * State and go straight to preferences, and two static fields carry the active custom theory id
 * from one load to the next save.
 */
using ExponentialIdle.Controller;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace ExponentialIdle
{
    public class Serializer
    {
        /// <summary>
        /// Maps each key to the JSON text of one value, so a value is encoded once here and again
        /// when GetStateString serializes the whole dictionary. The default constructor starts
        /// empty for saving; the string constructor replaces it with a loaded save.
        /// </summary>
        public Dictionary<string, string> State { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Static and public, so one setting covers every Serializer instance. While true,
        /// Deserialize(CustomTheories) only records the saved active custom theory id in
        /// _activeCTId, and Serialize(CustomTheories) writes that recorded id back instead of the
        /// running theory's id.
        /// </summary>
        public static bool _keepActiveCT = false;
        /// <summary>
        /// Filled only by Deserialize(CustomTheories) while _keepActiveCT is set. It is static so
        /// that a load done by one instance reaches the save done by another. It keeps its last
        /// value until the next such load.
        /// </summary>
        private static string _activeCTId = "";

        /// <summary>
        /// Set only through the string constructor. When true, the Deserialize overloads skip the
        /// device-bound keys: most options, rewards, the SDK connection, the session's purchase and
        /// prompt flags, and the installation time.
        /// </summary>
        private bool _isExternal = false;
        /// <summary>
        /// Receives the old single theory buy amount from the "BuyAmountsTheoryUpgradesAmount" key.
        /// It stays -1 when that key is absent from the loaded state.
        /// </summary>
        private int _backwardCompatTheoryBuyAmount = -1;

        /// <summary>
        /// Lets the old combined "OptionsMinigameColorMode" value be read. System.Text.Json stores
        /// enums as their numbers by default, so member order decides which stored number maps to
        /// which member.
        /// </summary>
        enum CompatMinigameColorMode
        {
            Monochrome,
            Grayscale
        }

        public Serializer() { }

        /// <summary>
        /// Expects the JSON object text produced by GetStateString, meaning string keys with string
        /// values. Malformed text makes JsonSerializer throw, so no Serializer is created.
        /// </summary>
        public Serializer(string stateString, bool isExternal)
        {
            State = JsonSerializer.Deserialize<Dictionary<string, string>>(stateString);
            _isExternal = isExternal;
        }

        /// <summary>
        /// The result is the string that the two-argument constructor accepts, so the two calls
        /// round-trip every entry added through Serialize&lt;T&gt;.
        /// </summary>
        public string GetStateString()
        {
            return JsonSerializer.Serialize<Dictionary<string, string>>(State);
        }

        /// <summary>
        /// Falls back to "MainState" both when the preference is missing and when reading
        /// preferences throws. Callers therefore always get a usable slot name.
        /// </summary>
        public static string GetCurrentStateName()
        {
            // The slot name is also the prefix of the custom theory descriptors key, so changing
            // it switches which descriptor list is read and written.
            try
            {
                return Preferences.Get("CurrentStateName", "MainState");
            }
            catch (Exception)
            {
                return "MainState";
            }
        }

        public static void SetCurrentStateName(string name)
        {
            Preferences.Set("CurrentStateName", name);
        }

        /// <summary>
        /// Turns a 1-based slot number into its stored name. For example, 3 gives "SaveState2",
        /// while 0, 6 or any other number outside 1 to 5 falls back to "MainState".
        /// </summary>
        public static string GetStateName(int stateIndex)
        {
            switch (stateIndex)
            {
                case 1: return "MainState";
                case 2: return "SaveState1";
                case 3: return "SaveState2";
                case 4: return "SaveState3";
                case 5: return "SaveState4";
                default: return "MainState";
            }
        }

        public static bool StateExists(string stateName)
        {
            // Checks only that the preference key exists; it does not check whether the stored
            // text is a loadable state.
            return Preferences.ContainsKey(stateName);
        }

        public static string GetState(string stateName)
        {
            // Returns an empty string for a missing slot, which callers can test before passing
            // the text to the constructor.
            return Preferences.Get(stateName, "");
        }

        /* Public serialization functions */

        public void SerializeVersion(int version)
        {
            // Stored under "SaveVersion" and read back by DeserializeSaveVersion, which leaves the
            // caller's value unchanged when the key is absent.
            Serialize("SaveVersion", version);
        }

        /// <summary>
        /// Writes one key pair per achievement, built from its Id. For example, Id 12 becomes
        /// "AchievementUnlocked12" and "AchievementDateUnlockedUtc12". Only the Utc date key is
        /// written; the older local-time key is only ever read.
        /// </summary>
        public void Serialize(Achievements achievements)
        {
            Serialize("AchievementsHiddenCategoryIds", achievements.HiddenCategories);
            foreach (var achievement in achievements.AchievementList)
            {
                var id = achievement.Id.ToString();
                Serialize("AchievementUnlocked" + id, achievement.IsUnlocked);
                Serialize("AchievementDateUnlockedUtc" + id, achievement.DateUnlocked);
            }
        }

        /// <summary>
        /// Both automation expression contexts go through Serialize(string, ExpressionContext), so
        /// each one expands into several keys that start with the given prefix rather than filling
        /// a single entry.
        /// </summary>
        public void Serialize(Automation automation)
        {
            Serialize("AutomationBuyAllButton", automation.BuyAllButton);

            Serialize("AutomationVariablesEnable", automation.VariableAutoBuyer.IsEnabled);
            Serialize("AutomationVariablesActive", automation.VariableAutoBuyer.IsActive);
            Serialize("AutomationUpgradesEnable", automation.UpgradeAutoBuyer.IsEnabled);
            Serialize("AutomationUpgradesActive", automation.UpgradeAutoBuyer.IsActive);

            Serialize("AutomationPrestigeEnable", automation.PrestigeEnable);
            Serialize("AutomationPrestigeActive", automation.PrestigeActive);
            Serialize("AutomationPrestigeMode", automation.PrestigeMode);
            Serialize("AutomationPrestigeRatio", automation.PrestigeRatio);
            Serialize("AutomationPrestigeRatioString", automation.PrestigeRatioString);
            Serialize("AutomationPrestigeTime", automation.PrestigeTime);
            Serialize("AutomationPrestigeExpressionString", automation.PrestigeExpression.ExpressionString);
            // Overload resolution prefers the non-generic Serialize(string, ExpressionContext)
            // over Serialize<T> here because the argument type matches exactly. The context is
            // then dereferenced, so it has to be an ExpressionContext.
            Serialize("AutomationPreContext", automation.PrestigeExpression.Context as ExpressionContext);

            Serialize("AutomationSupremacyEnable", automation.SupremacyEnable);
            Serialize("AutomationSupremacyActive", automation.SupremacyActive);
            Serialize("AutomationSupremacyMode", automation.SupremacyMode);
            Serialize("AutomationSupremacyRatio", automation.SupremacyRatio);
            Serialize("AutomationSupremacyRatioString", automation.SupremacyRatioString);
            Serialize("AutomationSupremacyExpressionString", automation.SupremacyExpression.ExpressionString);
            Serialize("AutomationSupContext", automation.SupremacyExpression.Context as ExpressionContext);

            Serialize("AutomationRate", automation.Rate);
        }

        /// <summary>
        /// Stores only the Amount of each of the four global buy-amount settings; theory buy
        /// amounts live inside each theory record instead.
        /// </summary>
        public void Serialize(BuyAmounts buyAmounts)
        {
            Serialize("BuyAmountsVariablesAmount", buyAmounts.Variables.Amount);
            Serialize("BuyAmountsUpgradesAmount", buyAmounts.Upgrades.Amount);
            Serialize("BuyAmountsStarBonusesAmount", buyAmounts.StarBonuses.Amount);
            Serialize("BuyAmountsResearchesAmount", buyAmounts.Researches.Amount);
        }

        /// <summary>
        /// Stores Time and PreviousTime directly and stores each of the four integer-keyed
        /// BigNumber dictionaries as one string dictionary. With the prefix "AutomationPreContext",
        /// the keys are "AutomationPreContextTime", "AutomationPreContextTimers" and so on.
        /// Deserialize(string, ExpressionContext) reads the same names.
        /// </summary>
        public void Serialize(string prefix, ExpressionContext expressionContext)
        {
            void serialize(string name, Dictionary<int, BigNumber> dictionary)
            {
                var serializableDictionary = new Dictionary<string, string>();
                foreach (var pair in dictionary)
                {
                    // Integer keys become their decimal text and each BigNumber becomes its own
                    // JSON text, so the stored entry ends up encoded twice more by the outer
                    // writes. The loader reverses this with int.Parse and a per-value
                    // JsonSerializer.Deserialize.
                    serializableDictionary[pair.Key.ToString()] = JsonSerializer.Serialize(pair.Value);
                }
                Serialize(name, serializableDictionary);
            }
            Serialize(prefix + "Time", expressionContext.Time);
            Serialize(prefix + "PreviousTime", expressionContext.PreviousTime);
            serialize(prefix + "PreviousTokenValues", expressionContext.PreviousTokenValues);
            serialize(prefix + "Timers", expressionContext.Timers);
            serialize(prefix + "SmoothTimes", expressionContext.SmoothTimes);
            serialize(prefix + "SmoothPreviousValues", expressionContext.SmoothPreviousValues);
        }

        /// <summary>
        /// Writes one value per layer, named by index from 0. Three layers give
        /// "FunctionLayerValue0" to "FunctionLayerValue2". On load, only indices below the current
        /// layer count are read.
        /// </summary>
        public void Serialize(Function function)
        {
            Serialize("FunctionValue", function.Value);
            Serialize("FunctionCumulativeValue", function.CumulativeValue);
            Serialize("FunctionB", function.B);
            Serialize("FunctionActiveLayerCount", function.ActiveLayerCount);
            for (int i = 0; i < function.Layers.Count; ++i)
            {
                Serialize("FunctionLayerValue" + i.ToString(), function.Layers[i].Value);
            }
        }

        public void Serialize(Minigames minigames)
        {
            Serialize("MinigamesFifteenAvailable", minigames.Fifteen.IsAvailable);
            // The V2 keys hold dictionaries of BestTime objects. Older saves held plain numbers
            // under the keys without "V2", which Deserialize(Minigames) converts.
            Serialize("MinigamesFifteenBestTimesV2", minigames.Fifteen.BestTimes);
            Serialize("MinigamesTorusAvailable", minigames.Torus.IsAvailable);
            Serialize("MinigamesTorusBestTimesV2", minigames.Torus.BestTimes);
            Serialize("MinigamesArrowAvailable", minigames.Arrow.IsAvailable);
            Serialize("MinigamesArrowBestTimesV2", minigames.Arrow.BestTimes);
        }

        /// <summary>
        /// All options are written, but an external load restores only the offline progress mode,
        /// so the other options here stay local to the device that made the save.
        /// </summary>
        public void Serialize(Options options)
        {
            Serialize("OptionsIsSoundEnabled", options.IsSoundEnabled);
            Serialize("OptionsIsMusicEnabled", options.IsMusicEnabled);
            Serialize("OptionsTheme", options.Theme);
            Serialize("OptionsGraphQuality", options.GraphQuality);
            Serialize("OptionsAchievementSortingMode", options.AchievementSortingMode);
            Serialize("OptionsFifteenGameColorMode", options.FifteenGameColorMode);
            Serialize("OptionsFifteenGameHoverMode", options.FifteenGameHoverMode);
            Serialize("OptionsFifteenGameAnimationMode", options.FifteenGameAnimationMode);
            Serialize("OptionsFifteenGameRestartMode", options.FifteenGameRestartMode);
            Serialize("OptionsTorusGameColorMode", options.TorusGameColorMode);
            Serialize("OptionsTorusFreeControlMode", options.TorusFreeControlMode);
            Serialize("OptionsTorusGameAnimationMode", options.TorusGameAnimationMode);
            Serialize("OptionsTorusGameRestartMode", options.TorusGameRestartMode);
            Serialize("OptionsArrowGameColorMode", options.ArrowGameColorMode);
            Serialize("OptionsArrowGameDisplayMode", options.ArrowGameDisplayMode);
            Serialize("OptionsArrowGameAnimationMode", options.ArrowGameAnimationMode);
            Serialize("OptionsArrowGameRestartMode", options.ArrowGameRestartMode);
            Serialize("OptionsAccelerationButtonPlacement", options.AccelerationButtonPlacement);
            Serialize("OptionsOfflineProgressMode", options.OfflineProgressMode);
            Serialize("OptionsUISize", options.UISize);
            Serialize("OptionsMainEquationFrameSizePercentage", options.MainEquationFrameSizePercentage);
            Serialize("OptionsTheoryEquationFrameSizePercentage", options.TheoryEquationFrameSizePercentage);
        }

        public void Serialize(Prestige prestige)
        {
            Serialize("PrestigeInfinity", prestige.Infinity);
        }

        public void Serialize(PrestigeCurrency prestigeCurrency)
        {
            Serialize("PrestigeCurrencyPrestige", prestigeCurrency.Prestige);
            Serialize("PrestigeCurrencySupremacy", prestigeCurrency.Supremacy);
        }

        /// <summary>
        /// Research levels are keyed by research Id, as in "ResearchBoughtLevel5", so a research
        /// with no saved key keeps its current level on load.
        /// </summary>
        public void Serialize(Researches researches)
        {
            Serialize("ResearchesMaxUnlockedTheories", researches.MaxUnlockedTheories);
            foreach (var research in researches.ResearchList)
            {
                var id = research.Id.ToString();
                Serialize("ResearchBoughtLevel" + id, research.BoughtLevel);
            }
        }

        public void Serialize(Rewards rewards)
        {
            // EndTime is read back as a nullable DateTime, so a null value written here clears the
            // end time again on load.
            Serialize("RewardsEndtimeUtc", rewards.EndTime);
        }

        public void Serialize(SdkConnection sdkConnection)
        {
            Serialize("SdkConnectionIP", sdkConnection.IpAddress);
            Serialize("SdkConnectionPort", sdkConnection.Port);
        }

        /// <summary>
        /// Each session field maps to one key. The prestige and supremacy test expressions store
        /// their text and their expanded contexts separately, under the "SessionPreTestContext" and
        /// "SessionSupTestContext" prefixes.
        /// </summary>
        public void Serialize(Session session)
        {
            Serialize("SessionHasAskedToRate", session.HasAskedToRate);
            Serialize("SessionHasAskedToSelectLanguage", session.HasAskedToSelectLanguage);
            Serialize("SessionHasGoneBackwardInTime", session.HasGoneBackwardInTime);
            Serialize("SessionEdited", session.Edited);
            Serialize("SessionSessionClosedTimeUtc", session.SessionClosedTime);
            Serialize("SessionRemoveAdsPurchased", session.RemoveAdsPurchased);
            Serialize("SessionRemoveAdsActive", session.RemoveAdsActive);
            Serialize("SessionRemoveAdsLocalizedPrice", session.RemoveAdsLocalizedPrice);
            Serialize("SessionDonate1Purchased", session.Donate1Purchased);
            Serialize("SessionDonate2Purchased", session.Donate2Purchased);
            Serialize("SessionDonate3Purchased", session.Donate3Purchased);
            Serialize("SessionDonate1LocalizedPrice", session.Donate1LocalizedPrice);
            Serialize("SessionDonate2LocalizedPrice", session.Donate2LocalizedPrice);
            Serialize("SessionDonate3LocalizedPrice", session.Donate3LocalizedPrice);
            Serialize("SessionPrestigeTestExpressionString", session.PrestigeTestExpression.ExpressionString);
            Serialize("SessionSupremacyTestExpressionString", session.SupremacyTestExpression.ExpressionString);
            Serialize("SessionPreTestContext", session.PrestigeTestExpression.Context as ExpressionContext);
            Serialize("SessionSupTestContext", session.SupremacyTestExpression.Context as ExpressionContext);
            Serialize("SessionHasSeenStudents", session.HasSeenStudents);
            Serialize("SessionHasSeenTheories", session.HasSeenTheories);
            Serialize("SessionHasSeenCustomTheories", session.HasSeenCustomTheories);
            Serialize("SessionHasSeenFirstTheory", session.HasSeenFirstTheory);
            Serialize("SessionHasSeenTheoryUpgradePanel", session.HasSeenTheoryUpgradePanel);
            Serialize("SessionHasSeenSecondTheory", session.HasSeenSecondTheory);
            Serialize("SessionHasSeenLastTheory", session.HasSeenLastTheory);
            Serialize("SessionHasSeenPublication", session.HasSeenPublication);
            Serialize("SessionPanel", session.CurrentPanel);
            Serialize("SessionGameId", session.GameId);
        }

        public void Serialize(Stars stars)
        {
            // The "2" suffix marks the BigNumber form of these amounts. Keys without it hold older
            // long values, which Deserialize(Stars) still converts.
            Serialize("StarsTapAmount2", stars.TapAmount);
            Serialize("StarsTickAmount2", stars.TickAmount);
            Serialize("StarsMinigameAmount2", stars.MinigameAmount);
            Serialize("StarsUsedAmount2", stars.UsedAmount);
            Serialize("StarsPermanentUsedAmount2", stars.PermanentUsedAmount);
        }

        public void Serialize(StarBonuses starBonuses)
        {
            // Each bonus is written from its Level under "StarBonusLevel" plus its Id.
            foreach (var starBonus in starBonuses.StarBonusList)
            {
                var id = starBonus.Id.ToString();
                Serialize("StarBonusLevel" + id, starBonus.Level);
            }
        }

        public void Serialize(Statistics statistics)
        {
            Serialize("StatisticsEquationTapCount", statistics.EquationTapCount);
            Serialize("StatisticsTickCount", statistics.TickCount);
            Serialize("StatisticsElapsedTimeSinceLastPrestige", statistics.ElapsedTimeSinceLastPrestige);
            Serialize("StatisticsRealElapsedTimeSinceLastPrestige", statistics.RealElapsedTimeSinceLastPrestige);
            Serialize("StatisticsRealElapsedTimeSinceLastSupremacy", statistics.RealElapsedTimeSinceLastSupremacy);
            Serialize("StatisticsRealElapsedTimeSinceLastGraduation", statistics.RealElapsedTimeSinceLastGraduation);
            Serialize("StatisticsDurationOfLastPrestige", statistics.DurationOfLastPrestige);
            Serialize("StatisticsDurationOfLastSupremacy", statistics.DurationOfLastSupremacy);
            Serialize("StatisticsPrestigeCount", statistics.PrestigeCount);
            Serialize("StatisticsSupremacyCount", statistics.SupremacyCount);
            Serialize("StatisticsGraduationCount", statistics.GraduationCount);
            Serialize("StatisticsMaxBaseDt", statistics.MaxBaseDt);
            Serialize("StatisticsPreviousB", statistics.PreviousB);
            Serialize("StatisticsPreGraduationCumulativeFunctionValue", statistics.PreGraduationCumulativeFunctionValue);
            Serialize("StatisticsPreSupremacyCumulativeFunctionValue", statistics.PreSupremacyCumulativeFunctionValue);
            Serialize("StatisticsPrePrestigeCumulativeFunctionValue", statistics.PrePrestigeCumulativeFunctionValue);
            Serialize("StatisticsAdWatchedCount", statistics.AdWatchedCount);
            Serialize("StatisticsRealElapsedOnlineTime", statistics.RealElapsedOnlineTime);
            Serialize("StatisticsRealElapsedGameTime", statistics.RealElapsedGameTime);
            Serialize("StatisticsInstallationTimeUtc", statistics.InstallationTime);
        }

        public void Serialize(Story story)
        {
            foreach (var storyChapter in story.ChapterList)
            {
                var id = storyChapter.Id.ToString();
                Serialize("StoryChapterUnlocked" + id, storyChapter.IsUnlocked);
            }
        }

        public void Serialize(Students students)
        {
            Serialize("StudentsAmount", students.Amount);
            Serialize("StudentsUsedAmount", students.UsedAmount);
        }

        /// <summary>
        /// Each theory is saved under its own key through Serialize(Theory). The active theory id
        /// is written only when a theory is running, so a save without one gives the loader nothing
        /// to start.
        /// </summary>
        public void Serialize(Theories theories)
        {
            foreach (var theory in theories.TheoryList)
            {
                Serialize(theory);
            }
            var activeTheory = theories.ActiveTheory;
            if (activeTheory != null)
            {
                Serialize("TheoriesActiveTheoryId", activeTheory.Id);
            }
        }

        public void Serialize(Theory theory)
        {
            // Resolves to the static overload with the out parameter, which builds the compact
            // record text.
            Serialize(theory, out string serialization);
            var id = theory.Id.ToString();
            Serialize("Theory" + id, serialization);
        }

        /// <summary>
        /// Packs one theory into a single string of sections. Each section starts with a one-letter
        /// tag and ends with ';'. List sections end each item with '|' and separate item fields
        /// with spaces. For example, an unlocked theory whose only upgrade has id 0 at level 3 and
        /// is auto-buyable starts "L1;C...;U0 3 1|;". The reader splits on ';' and '|', so the text
        /// written into any section must not contain those characters.
        /// </summary>
        public static void Serialize(Theory theory, out string serialization)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append('L');
            stringBuilder.Append(theory.IsUnlocked ? '1' : '0');
            stringBuilder.Append(';');
            stringBuilder.Append('C');
            for (int i = 0; i < theory.CurrencyList.Count; ++i)
            {
                // Each currency is written in list order with ToString(5). The loader assigns
                // values back by position, so the CurrencyList order must stay stable between save
                // and load.
                stringBuilder.Append(theory.CurrencyList[i].Value.ToString(5) + "|");
            }
            stringBuilder.Append(';');
            stringBuilder.Append('U');
            foreach (var buyable in theory.UpgradeList)
            {
                // Upgrades are matched by Id on load, not by position. Adding or reordering
                // upgrades therefore keeps old levels attached to the right upgrade.
                stringBuilder.Append(buyable.Id);
                stringBuilder.Append(' ');
                stringBuilder.Append(buyable.BoughtLevel);
                stringBuilder.Append(' ');
                // Only the U section has this third field. The loader treats it as optional, so
                // records without it keep the current auto-buy flag.
                stringBuilder.Append(buyable.IsAutoBuyable ? 1 : 0);
                stringBuilder.Append('|');
            }
            stringBuilder.Append(";");
            stringBuilder.Append('P');
            foreach (var buyable in theory.PermanentUpgradeList)
            {
                stringBuilder.Append(buyable.Id);
                stringBuilder.Append(' ');
                stringBuilder.Append(buyable.BoughtLevel);
                stringBuilder.Append('|');
            }
            stringBuilder.Append(';');
            stringBuilder.Append('I');
            foreach (var buyable in theory.MilestoneUpgradeList)
            {
                stringBuilder.Append(buyable.Id);
                stringBuilder.Append(' ');
                stringBuilder.Append(buyable.BoughtLevel);
                stringBuilder.Append('|');
            }
            stringBuilder.Append(';');
            stringBuilder.Append('Y');
            foreach (var buyable in theory.SingularUpgradeList)
            {
                stringBuilder.Append(buyable.Id);
                stringBuilder.Append(' ');
                stringBuilder.Append(buyable.BoughtLevel);
                stringBuilder.Append('|');
            }
            stringBuilder.Append(';');
            stringBuilder.Append('T');
            // Tau and LastPublication are written with the parameterless ToString and read back
            // with BigNumber.From, so these two must round-trip through each other.
            stringBuilder.Append(theory.Tau.ToString());
            stringBuilder.Append(';');
            stringBuilder.Append('A');
            stringBuilder.Append(theory.AutoBuyerActive ? '1' : '0');
            stringBuilder.Append(';');
            stringBuilder.Append('M');
            stringBuilder.Append(theory.TotalMilestoneDone);
            stringBuilder.Append(';');
            stringBuilder.Append('B');
            stringBuilder.Append(theory.LastPublication.ToString());
            stringBuilder.Append(';');
            stringBuilder.Append('S');
            // The internal state is opaque text owned by the theory. The loader hands back
            // everything after 'S' up to the next ';', so a ';' inside it would truncate it.
            stringBuilder.Append(theory.GetInternalState());
            stringBuilder.Append(';');
            stringBuilder.Append('O');
            // Two amounts separated by '|': the regular upgrades buy amount first, then the
            // permanent upgrades buy amount. The loader applies whichever of the two is present.
            stringBuilder.Append(theory.UpgradesBuyAmount.Amount);
            stringBuilder.Append('|');
            stringBuilder.Append(theory.PermanentUpgradesBuyAmount.Amount);
            stringBuilder.Append(';');
            serialization = stringBuilder.ToString();
        }

        public void Serialize(CustomTheories customTheories)
        {
            // Called before States is read, so the saved list includes whatever this call records
            // for the theory currently running.
            customTheories.CommitActiveTheoryState();
            Serialize("CustomTheoryStates", customTheories.States);
            // The held id replaces the running theory's id, so a load made while the flag is set
            // does not change which custom theory the next save marks as active.
            if (_keepActiveCT)
            {
                Serialize("CustomTheoriesActiveTheoryId", _activeCTId); // The active id remains the one already kept previously
            }
            else if (customTheories.ActiveTheory is CustomTheory activeTheory)
            {
                Serialize("CustomTheoriesActiveTheoryId", activeTheory.ScriptId);
            }
        }

        /// <summary>
        /// Writes straight to preferences under the current slot name plus
        /// "CustomTheoryDescriptors", so descriptors never enter State or GetStateString. Each
        /// descriptor becomes a JSON string dictionary, and the list of those strings is serialized
        /// again.
        /// </summary>
        public void Serialize(List<CustomTheoryDescriptor> descriptors)
        {
            var ser = new List<string>();
            foreach (CustomTheoryDescriptor descriptor in descriptors)
            {
                var d = new Dictionary<string, string>();
                d["url"] = descriptor.Url;
                d["id"] = descriptor.Id;
                d["name"] = descriptor.Name;
                d["description"] = descriptor.Description;
                d["authors"] = descriptor.Authors;
                d["script"] = descriptor.Script;
                // Version and ReleaseOrder are stored as text. The loader falls back to 1 when
                // that text does not parse as an integer.
                d["version"] = descriptor.Version.ToString();
                d["releaseOrder"] = descriptor.ReleaseOrder.ToString();
                d["permissions"] = descriptor.Permissions;

                ser.Add(JsonSerializer.Serialize(d));
            }
            Preferences.Set(GetCurrentStateName() + "CustomTheoryDescriptors", JsonSerializer.Serialize(ser));
        }

        public void Serialize(Time time)
        {
            Serialize("TimeValue", time.Value);
            Serialize("TimeDelta", time.Delta);
            Serialize("TimeFreeDelta", time.FreeDelta);
            Serialize("TimeDeltaMultiplier", time.DeltaMultiplier);
            Serialize("TimeAccelerationEnabled", time.AccelerationEnabled);
        }

        public void Serialize(Upgrades upgrades)
        {
            foreach (var upgrade in upgrades.UpgradeList)
            {
                var id = upgrade.Id.ToString();
                Serialize("UpgradeLevel" + id, upgrade.Level);
                Serialize("UpgradePower" + id, upgrade.Power);
                Serialize("UpgradeIsAutoBuyable" + id, upgrade.IsAutoBuyable);
            }
        }

        public void Serialize(Variables variables)
        {
            foreach (var variable in variables.VariableList)
            {
                var id = variable.Id.ToString();
                Serialize("VariableLevel" + id, variable.BoughtLevel);
                Serialize("VariableFreeLevel" + id, variable.FreeLevel);
                Serialize("VariableFactor" + id, variable.Factor);
                Serialize("VariableExponent" + id, variable.Exponent);
                Serialize("VariableIsAvailable" + id, variable.IsAvailable);
                Serialize("VariableIsAutoBuyable" + id, variable.IsAutoBuyable);
            }
        }

        public void SerializeLastTime()
        {
            // Records the save moment in UTC, so the stored value does not depend on the device's
            // time zone.
            Serialize("LastTimeUtc", DateTime.UtcNow);
        }

        /// <summary>
        /// Overwrites any earlier value under the same name, so calling a Serialize overload twice
        /// keeps only the latest values.
        /// </summary>
        public void Serialize<T>(string name, T value)
        {
            State[name] = JsonSerializer.Serialize(value);
        }

        /* Public deserialization functions */

        public void DeserializeSaveVersion(ref int version)
        {
            // A ref parameter cannot be captured by a lambda, so the value goes through a local
            // copy. The caller's version stays unchanged when "SaveVersion" is missing.
            var localVersion = version;
            Deserialize<int>("SaveVersion", v => localVersion = v);
            version = localVersion;
        }

        public void Deserialize(Achievements achievements)
        {
            // A missing key leaves the hidden categories as they were, not emptied.
            Deserialize<HashSet<int>>("AchievementsHiddenCategoryIds", v => achievements.HiddenCategories = v);
            foreach (var achievement in achievements.AchievementList)
            {
                var id = achievement.Id.ToString();
                Deserialize<bool>("AchievementUnlocked" + id, v => achievement.IsUnlocked = v);
                // The older key held a local time, which is converted to UTC. The Utc key is read
                // right after it, so when both exist, the Utc value wins.
                Deserialize<DateTime>("AchievementDateUnlocked" + id, v => achievement.DateUnlocked = v.ToUniversalTime());
                Deserialize<DateTime>("AchievementDateUnlockedUtc" + id, v => achievement.DateUnlocked = v);
            }
        }

        public void Deserialize(Automation automation)
        {
            Deserialize<bool>("AutomationBuyAllButton", v => automation.BuyAllButton = v);

            Deserialize<bool>("AutomationVariablesEnable", v => automation.VariableAutoBuyer.IsEnabled = v);
            Deserialize<bool>("AutomationVariablesActive", v => automation.VariableAutoBuyer.IsActive = v);
            Deserialize<bool>("AutomationUpgradesEnable", v => automation.UpgradeAutoBuyer.IsEnabled = v);
            Deserialize<bool>("AutomationUpgradesActive", v => automation.UpgradeAutoBuyer.IsActive = v);

            Deserialize<bool>("AutomationPrestigeEnable", v => automation.PrestigeEnable = v);
            Deserialize<bool>("AutomationPrestigeActive", v => automation.PrestigeActive = v);
            Deserialize<Automation.PrestigeModes>("AutomationPrestigeMode", v => automation.PrestigeMode = v);
            Deserialize<BigNumber>("AutomationPrestigeRatio", v => automation.PrestigeRatio = v);
            // Deserialize<T> returns false when the key is absent. An older save without the ratio
            // string then gets one built from the ratio loaded on the line above, which is why the
            // ratio has to be read first.
            if (!Deserialize<string>("AutomationPrestigeRatioString", v => automation.PrestigeRatioString = v))
            {
                automation.PrestigeRatioString = automation.PrestigeRatio.ToString();
            }
            Deserialize<long>("AutomationPrestigeTime", v => automation.PrestigeTime = v);
            Deserialize<string>("AutomationPrestigeExpressionString", v => automation.PrestigeExpression.ExpressionString = v);
            // Restores the prestige context from the same prefixed keys that Serialize wrote. This
            // happens after the expression text is set, so the restored context values are the
            // last assignment here.
            Deserialize("AutomationPreContext", automation.PrestigeExpression.Context as ExpressionContext);

            Deserialize<bool>("AutomationSupremacyEnable", v => automation.SupremacyEnable = v);
            Deserialize<bool>("AutomationSupremacyActive", v => automation.SupremacyActive = v);
            Deserialize<Automation.SupremacyModes>("AutomationSupremacyMode", v => automation.SupremacyMode = v);
            Deserialize<BigNumber>("AutomationSupremacyRatio", v => automation.SupremacyRatio = v);
            Deserialize<string>("AutomationSupremacyRatioString", v => automation.SupremacyRatioString = v);
            Deserialize<string>("AutomationSupremacyExpressionString", v => automation.SupremacyExpression.ExpressionString = v);
            Deserialize("AutomationSupContext", automation.SupremacyExpression.Context as ExpressionContext);

            Deserialize<int>("AutomationRate", v => automation.Rate = v);
        }

        public void Deserialize(BuyAmounts buyAmounts)
        {
            Deserialize<int>("BuyAmountsVariablesAmount", v => buyAmounts.Variables.Amount = v);
            Deserialize<int>("BuyAmountsUpgradesAmount", v => buyAmounts.Upgrades.Amount = v);
            Deserialize<int>("BuyAmountsStarBonusesAmount", v => buyAmounts.StarBonuses.Amount = v);
            Deserialize<int>("BuyAmountsResearchesAmount", v => buyAmounts.Researches.Amount = v);
            // Kept in a field instead of being applied, because in older saves this one value
            // stood for every theory's upgrade buy amount.
            Deserialize<int>("BuyAmountsTheoryUpgradesAmount", v => _backwardCompatTheoryBuyAmount = v); // Backward compat
        }

        /// <summary>
        /// Reads the keys written by Serialize(string, ExpressionContext) under the same prefix.
        /// Time and PreviousTime change only when present, but each of the four dictionaries is
        /// always replaced, and with an empty one when its key is missing.
        /// </summary>
        public void Deserialize(string prefix, ExpressionContext expressionContext)
        {
            Dictionary<int, BigNumber> deserialize(string name)
            {
                var dictionary = new Dictionary<int, BigNumber>();
                Deserialize<Dictionary<string, string>>(name, v =>
                {
                    foreach (var pair in v)
                    {
                        // Each stored key must be an integer in text form, because int.Parse
                        // throws otherwise and stops the rest of the load.
                        dictionary[int.Parse(pair.Key)] = JsonSerializer.Deserialize<BigNumber>(pair.Value);
                    }
                });
                return dictionary;
            }
            Deserialize<BigNumber>(prefix + "Time", v => expressionContext.Time = v);
            Deserialize<BigNumber>(prefix + "PreviousTime", v => expressionContext.PreviousTime = v);
            expressionContext.PreviousTokenValues = deserialize(prefix + "PreviousTokenValues");
            expressionContext.Timers = deserialize(prefix + "Timers");
            expressionContext.SmoothTimes = deserialize(prefix + "SmoothTimes");
            expressionContext.SmoothPreviousValues = deserialize(prefix + "SmoothPreviousValues");
        }

        public void Deserialize(Function function)
        {
            Deserialize<BigNumber>("FunctionValue", v => function.Value = v);
            Deserialize<BigNumber>("FunctionCumulativeValue", v => function.CumulativeValue = v);
            Deserialize<BigNumber>("FunctionB", v => function.B = v);
            Deserialize<int>("FunctionActiveLayerCount", v => function.ActiveLayerCount = v);
            for (int i = 0; i < function.Layers.Count; ++i)
            {
                // The lambda captures the loop variable, but Deserialize<T> calls it before
                // returning, so it still sees the current index. Saved layers at or beyond
                // Layers.Count are ignored.
                Deserialize<BigNumber>("FunctionLayerValue" + i.ToString(), v => function.Layers[i].Value = v);
            }
        }

        public void Deserialize(Minigames minigames)
        {
            Deserialize<bool>("MinigamesFifteenAvailable", v => minigames.Fifteen.IsAvailable = v);
            Deserialize<Dictionary<string, Minigame.BestTime>>("MinigamesFifteenBestTimesV2", v => minigames.Fifteen.BestTimes = v);
            Deserialize<bool>("MinigamesTorusAvailable", v => minigames.Torus.IsAvailable = v);
            Deserialize<Dictionary<string, Minigame.BestTime>>("MinigamesTorusBestTimesV2", v => minigames.Torus.BestTimes = v);
            Deserialize<bool>("MinigamesArrowAvailable", v => minigames.Arrow.IsAvailable = v);
            Deserialize<Dictionary<string, Minigame.BestTime>>("MinigamesArrowBestTimesV2", v => minigames.Arrow.BestTimes = v);
            // An older key name for the torus availability. It is read after the current torus
            // key, so it overrides that value when both are present.
            Deserialize<bool>("MinigamesMobiusAvailable", v => minigames.Torus.IsAvailable = v);
            // Older best times were plain numbers. Each one is wrapped in a BestTime and merged
            // into the dictionary loaded from the V2 key, replacing entries that share a name; the
            // arrow game has no such older key.
            Deserialize<Dictionary<string, double>>("MinigamesFifteenBestTimes", v =>
            {
                foreach (var pair in v)
                {
                    minigames.Fifteen.BestTimes[pair.Key] = new Minigame.BestTime() {Time = pair.Value};
                }
            });
            Deserialize<Dictionary<string, double>>("MinigamesTorusBestTimes", v =>
            {
                foreach (var pair in v)
                {
                    minigames.Torus.BestTimes[pair.Key] = new Minigame.BestTime() {Time = pair.Value};
                }
            });
        }

        public void Deserialize(Options options)
        {
            // An external save keeps the device's own options. Only the offline progress mode,
            // read after this block, is taken from the loaded state in both cases.
            if (!_isExternal)
            {
                Deserialize<bool>("OptionsIsSoundEnabled", v => options.IsSoundEnabled = v);
                Deserialize<bool>("OptionsIsMusicEnabled", v => options.IsMusicEnabled = v);
                Deserialize<string>("OptionsTheme", v => options.Theme = v);
                Deserialize<Options.GraphQualities>("OptionsGraphQuality", v => options.GraphQuality = v);
                Deserialize<Options.AchievementSortingModes>("OptionsAchievementSortingMode", v => options.AchievementSortingMode = v);
                Deserialize<Options.FifteenGameColorModes>("OptionsFifteenGameColorMode", v => options.FifteenGameColorMode = v);
                Deserialize<Options.PuzzleHoverControlModes>("OptionsFifteenGameHoverMode", v => options.FifteenGameHoverMode = v);
                Deserialize<Options.PuzzleAnimationModes>("OptionsFifteenGameAnimationMode", v => options.FifteenGameAnimationMode = v);
                Deserialize<Options.PuzzleRestartModes>("OptionsFifteenGameRestartMode", v => options.FifteenGameRestartMode = v);
                Deserialize<Options.TorusGameColorModes>("OptionsTorusGameColorMode", v => options.TorusGameColorMode = v);
                Deserialize<Options.PuzzleFreeControlModes>("OptionsTorusFreeControlMode", v => options.TorusFreeControlMode = v);
                Deserialize<Options.PuzzleAnimationModes>("OptionsTorusGameAnimationMode", v => options.TorusGameAnimationMode = v);
                Deserialize<Options.PuzzleRestartModes>("OptionsTorusGameRestartMode", v => options.TorusGameRestartMode = v);
                Deserialize<Options.ArrowGameColorModes>("OptionsArrowGameColorMode", v => options.ArrowGameColorMode = v);
                Deserialize<Options.ArrowGameDisplayModes>("OptionsArrowGameDisplayMode", v => options.ArrowGameDisplayMode = v);
                Deserialize<Options.PuzzleAnimationModes>("OptionsArrowGameAnimationMode", v => options.ArrowGameAnimationMode = v);
                Deserialize<Options.PuzzleRestartModes>("OptionsArrowGameRestartMode", v => options.ArrowGameRestartMode = v);
                Deserialize<Options.AccelerationButtonPlacements>("OptionsAccelerationButtonPlacement", v => options.AccelerationButtonPlacement = v);
                Deserialize<Options.UISizes>("OptionsUISize", v => options.UISize = v);
                Deserialize<double>("OptionsMainEquationFrameSizePercentage", v => options.MainEquationFrameSizePercentage = v);
                Deserialize<double>("OptionsTheoryEquationFrameSizePercentage", v => options.TheoryEquationFrameSizePercentage = v);

                /* Backward compatibility */
                Deserialize<CompatMinigameColorMode>("OptionsMinigameColorMode", v =>
                {
                    if (v == CompatMinigameColorMode.Monochrome)
                    {
                        options.FifteenGameColorMode = Options.FifteenGameColorModes.Monochrome;
                        options.TorusGameColorMode = Options.TorusGameColorModes.Monochrome;
                    }
                    else
                    {
                        options.FifteenGameColorMode = Options.FifteenGameColorModes.Grayscale;
                        options.TorusGameColorMode = Options.TorusGameColorModes.Grayscale;
                    }
                });
                // The unprefixed older sound keys are read after the current ones, so they
                // override them when both are present.
                Deserialize<bool>("IsSoundEnabled", v => options.IsSoundEnabled = v);
                Deserialize<bool>("IsMusicEnabled", v => options.IsMusicEnabled = v);
            }
            Deserialize<Options.OfflineProgressModes>("OptionsOfflineProgressMode", v => options.OfflineProgressMode = v);
        }

        public void Deserialize(Prestige prestige)
        {
            Deserialize<BigNumber>("PrestigeInfinity", v => prestige.Infinity = v);
        }

        public void Deserialize(PrestigeCurrency prestigeCurrency)
        {
            Deserialize<BigNumber>("PrestigeCurrencyPrestige", v => prestigeCurrency.Prestige = v);
            Deserialize<BigNumber>("PrestigeCurrencySupremacy", v => prestigeCurrency.Supremacy = v);
        }

        public void Deserialize(Researches researches)
        {
            Deserialize<int>("ResearchesMaxUnlockedTheories", v => researches.MaxUnlockedTheories = v);
            foreach (var research in researches.ResearchList)
            {
                var id = research.Id.ToString();
                Deserialize<int>("ResearchBoughtLevel" + id, v => research.BoughtLevel = v);
            }
        }

        public void Deserialize(Rewards rewards)
        {
            if (!_isExternal)
            {
                // The older key stored a local time, converted here to UTC while keeping null. The
                // Utc key read next replaces it when present.
                Deserialize<DateTime?>("RewardsEndtime", v => rewards.EndTime = v?.ToUniversalTime()); // BACKWARD COMPAT
                Deserialize<DateTime?>("RewardsEndtimeUtc", v => rewards.EndTime = v);
            }
        }

        public void Deserialize(SdkConnection sdkConnection)
        {
            if (!_isExternal)
            {
                // The SDK IP and port are device-bound, so an external load keeps the values
                // already set.
                Deserialize<string>("SdkConnectionIP", v => sdkConnection.IpAddress = v);
                Deserialize<int>("SdkConnectionPort", v => sdkConnection.Port = v);
            }
        }

        public void Deserialize(Session session)
        {
            // Purchases, prices and prompt flags belong to this device, so an external load leaves
            // them untouched.
            if (!_isExternal)
            {
                Deserialize<bool>("SessionHasAskedToRate", v => session.HasAskedToRate = v);
                Deserialize<bool>("SessionHasAskedToSelectLanguage", v => session.HasAskedToSelectLanguage = v);
                Deserialize<bool>("SessionHasGoneBackwardInTime", v => session.HasGoneBackwardInTime = v);
                Deserialize<bool>("SessionRemoveAdsPurchased", v => session.RemoveAdsPurchased = v);
                Deserialize<bool>("SessionRemoveAdsActive", v => session.RemoveAdsActive = v);
                Deserialize<string>("SessionRemoveAdsLocalizedPrice", v => session.RemoveAdsLocalizedPrice = v);
                Deserialize<bool>("SessionDonate1Purchased", v => session.Donate1Purchased = v);
                Deserialize<bool>("SessionDonate2Purchased", v => session.Donate2Purchased = v);
                Deserialize<bool>("SessionDonate3Purchased", v => session.Donate3Purchased = v);
                Deserialize<string>("SessionDonate1LocalizedPrice", v => session.Donate1LocalizedPrice = v);
                Deserialize<string>("SessionDonate2LocalizedPrice", v => session.Donate2LocalizedPrice = v);
                Deserialize<string>("SessionDonate3LocalizedPrice", v => session.Donate3LocalizedPrice = v);
            }


            // The older local-time key is converted to UTC first, and the Utc key read next
            // overrides it when both exist. Unlike the block above, this is read for external
            // saves too.
            Deserialize<DateTime>("SessionSessionClosedTime", v => session.SessionClosedTime = v.ToUniversalTime()); // BACKWARD COMPAT
            Deserialize<DateTime>("SessionSessionClosedTimeUtc", v => session.SessionClosedTime = v);

            Deserialize<string>("SessionPrestigeTestExpressionString", v => session.PrestigeTestExpression.ExpressionString = v);
            Deserialize<string>("SessionSupremacyTestExpressionString", v => session.SupremacyTestExpression.ExpressionString = v);
            // Restores each test expression's context after its text has been set above, from the
            // same prefixes Serialize(Session) used.
            Deserialize("SessionPreTestContext", session.PrestigeTestExpression.Context as ExpressionContext);
            Deserialize("SessionSupTestContext", session.SupremacyTestExpression.Context as ExpressionContext);
            Deserialize<bool>("SessionEdited", v => session.Edited = v);
            Deserialize<bool>("SessionHasSeenStudents", v => session.HasSeenStudents = v);
            Deserialize<bool>("SessionHasSeenTheories", v => session.HasSeenTheories = v);
            Deserialize<bool>("SessionHasSeenCustomTheories", v => session.HasSeenCustomTheories = v);
            Deserialize<bool>("SessionHasSeenFirstTheory", v => session.HasSeenFirstTheory = v);
            Deserialize<bool>("SessionHasSeenTheoryUpgradePanel", v => session.HasSeenTheoryUpgradePanel = v);
            Deserialize<bool>("SessionHasSeenSecondTheory", v => session.HasSeenSecondTheory = v);
            Deserialize<bool>("SessionHasSeenLastTheory", v => session.HasSeenLastTheory = v);
            Deserialize<bool>("SessionHasSeenPublication", v => session.HasSeenPublication = v);
            Deserialize<Session.Panel>("SessionPanel", v => session.CurrentPanel = v);
            Deserialize<string>("SessionGameId", v => session.GameId = v);

            // This older key is read last, so when it is present it replaces the prestige test
            // expression text set above.
            Deserialize<string>("SessionMathExpressionTestString", v => session.PrestigeTestExpression.ExpressionString = v); // BACKWARD COMPAT
        }

        public void Deserialize(Stars stars)
        {
            // The current BigNumber keys are read first. The older long keys below then override
            // them when present, converted through BigNumber.From.
            Deserialize<BigNumber>("StarsTapAmount2", v => stars.TapAmount = v);
            Deserialize<BigNumber>("StarsTickAmount2", v => stars.TickAmount = v);
            Deserialize<BigNumber>("StarsMinigameAmount2", v => stars.MinigameAmount = v);
            Deserialize<BigNumber>("StarsUsedAmount2", v => stars.UsedAmount = v);
            Deserialize<BigNumber>("StarsPermanentUsedAmount2", v => stars.PermanentUsedAmount = v);

            /* Backward compatibility */
            Deserialize<long>("StarsTapAmount", v => stars.TapAmount = BigNumber.From(v));
            Deserialize<long>("StarsTickAmount", v => stars.TickAmount = BigNumber.From(v));
            Deserialize<long>("StarsMinigameAmount", v => stars.MinigameAmount = BigNumber.From(v));
            Deserialize<long>("StarsUsedAmount", v => stars.UsedAmount = BigNumber.From(v));
            Deserialize<long>("StarsPermanentUsedAmount", v => stars.PermanentUsedAmount = BigNumber.From(v));
        }

        public void Deserialize(StarBonuses starBonuses)
        {
            foreach (var starBonus in starBonuses.StarBonusList)
            {
                var id = starBonus.Id.ToString();
                // Each bonus is restored from "StarBonusLevel" plus its Id and is left unchanged
                // when the key is missing.
                Deserialize<int>("StarBonusLevel" + id, v => starBonus.BoughtLevel = v);
            }
        }

        public void Deserialize(Statistics statistics)
        {
            Deserialize<long>("StatisticsEquationTapCount", v => statistics.EquationTapCount = v);
            Deserialize<long>("StatisticsTickCount", v => statistics.TickCount = v);
            Deserialize<double>("StatisticsElapsedTimeSinceLastPrestige", v => statistics.ElapsedTimeSinceLastPrestige = v);
            Deserialize<double>("StatisticsRealElapsedTimeSinceLastPrestige", v => statistics.RealElapsedTimeSinceLastPrestige = v);
            Deserialize<double>("StatisticsRealElapsedTimeSinceLastSupremacy", v => statistics.RealElapsedTimeSinceLastSupremacy = v);
            Deserialize<double>("StatisticsRealElapsedTimeSinceLastGraduation", v => statistics.RealElapsedTimeSinceLastGraduation = v);
            Deserialize<double>("StatisticsDurationOfLastPrestige", v => statistics.DurationOfLastPrestige = v);
            Deserialize<double>("StatisticsDurationOfLastSupremacy", v => statistics.DurationOfLastSupremacy = v);
            Deserialize<long>("StatisticsPrestigeCount", v => statistics.PrestigeCount = v);
            Deserialize<long>("StatisticsSupremacyCount", v => statistics.SupremacyCount = v);
            Deserialize<long>("StatisticsGraduationCount", v => statistics.GraduationCount = v);
            Deserialize<BigNumber>("StatisticsMaxBaseDt", v => statistics.MaxBaseDt = v);
            Deserialize<BigNumber>("StatisticsPreviousB", v => statistics.PreviousB = v);
            Deserialize<BigNumber>("StatisticsPreGraduationCumulativeFunctionValue", v => statistics.PreGraduationCumulativeFunctionValue = v);
            // The older name for the pre-supremacy cumulative value. It is read before the current
            // key so that the current one wins when both exist.
            Deserialize<BigNumber>("StatisticsLastCumulativeFunctionValue", v => statistics.PreSupremacyCumulativeFunctionValue = v); /* BACKWARD COMPAT */
            Deserialize<BigNumber>("StatisticsPreSupremacyCumulativeFunctionValue", v => statistics.PreSupremacyCumulativeFunctionValue = v);
            Deserialize<BigNumber>("StatisticsPrePrestigeCumulativeFunctionValue", v => statistics.PrePrestigeCumulativeFunctionValue = v);
            Deserialize<long>("StatisticsAdWatchedCount", v => statistics.AdWatchedCount = v);
            // The older long key fills the same online time as the double key that follows, which
            // overrides it when present.
            Deserialize<long>("StatisticsLastPlayTime", v => statistics.RealElapsedOnlineTime = v); /* BACKWARD COMPAT */
            Deserialize<double>("StatisticsRealElapsedOnlineTime", v => statistics.RealElapsedOnlineTime = v);
            // The older key stored the start moment, turned here into seconds elapsed until now. A
            // start one hour ago gives 3600. The current key read next replaces that estimate when
            // present.
            Deserialize<DateTime>("StatisticsGameStartTime", v => statistics.RealElapsedGameTime = (DateTime.UtcNow - v.ToUniversalTime()).TotalSeconds); /* BACKWARD COMPAT */
            Deserialize<double>("StatisticsRealElapsedGameTime", v => statistics.RealElapsedGameTime = v);
            // The installation time stays the device's own when the state is external.
            if (!_isExternal)
            {
                /* BACKWARD COMPAT */
                Deserialize<DateTime>("StatisticsInstallationTime", v => statistics.InstallationTime = v.ToUniversalTime());
                Deserialize<DateTime>("StatisticsInstallationTimeUtc", v => statistics.InstallationTime = v);
            }
        }

        public void Deserialize(Story story)
        {
            foreach (var storyChapter in story.ChapterList)
            {
                var id = storyChapter.Id.ToString();
                Deserialize<bool>("StoryChapterUnlocked" + id, v => storyChapter.IsUnlocked = v);
            }
        }

        public void Deserialize(Students students)
        {
            Deserialize<BigNumber>("StudentsAmount", v => students.Amount = v);
            Deserialize<BigNumber>("StudentsUsedAmount", v => students.UsedAmount = v);
        }

        /// <summary>
        /// Every theory is restored before StartTheory runs, so the theory being started already
        /// has its saved levels and currencies. StartTheory is not called when no active id was
        /// saved.
        /// </summary>
        public void Deserialize(Theories theories)
        {
            foreach (var theory in theories.TheoryList)
            {
                Deserialize(theory);
            }
            Deserialize<int>("TheoriesActiveTheoryId", id => theories.StartTheory(id));
        }

        public void Deserialize(Theory theory)
        {
            var id = theory.Id.ToString();
            // Resolves to the static parser. A theory with no saved record keeps its current
            // values.
            Deserialize<string>("Theory" + id, v => Deserialize(theory, v));
        }

        /// <summary>
        /// Reads the record built by the static Serialize(Theory, out string). Sections may come in
        /// any order, empty sections are dropped by the split, tags not listed below are ignored,
        /// and a missing section leaves that part of the theory unchanged. A number that does not
        /// parse makes int.Parse throw.
        /// </summary>
        public static void Deserialize(Theory theory, string serialization)
        {
            var valueStrings = serialization.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var valueChars in valueStrings)
            {
                if (valueChars[0] == 'L')
                {
                    // Only the exact character '1' unlocks; any other character after 'L' locks
                    // the theory.
                    theory.IsUnlocked = valueChars[1] == '1';
                }
                else if (valueChars[0] == 'C')
                {
                    var currencyStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // Restores currencies by position and stops at the shorter of the two lists.
                    // Three saved values with two currencies present set the first two and ignore
                    // the third.
                    for (int i = 0; i < theory.CurrencyList.Count && i < currencyStrings.Length; ++i)
                    {
                        theory.CurrencyList[i].Value = BigNumber.From(currencyStrings[i]);
                    }
                }
                else if (valueChars[0] == 'U')
                {
                    var upgradeStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var upgradeString in upgradeStrings)
                    {
                        // Split with no arguments splits on whitespace. "4 12 1" gives id 4, level
                        // 12 and auto-buy on.
                        var args = upgradeString.Split();
                        var id = int.Parse(args[0]);
                        var upgrade = theory.GetUpgradeById(id);
                        // Saved ids with no matching upgrade are skipped, so records that list
                        // removed upgrades still load.
                        if (upgrade != null)
                        {
                            upgrade.BoughtLevel = int.Parse(args[1]);
                            if (args.Length > 2)
                            {
                                // When the third field is absent, as in a record from before it
                                // existed, the upgrade's current auto-buy flag is kept.
                                upgrade.IsAutoBuyable = args[2] == "1" ? true : false;
                            }
                        }
                    }
                }
                else if (valueChars[0] == 'P')
                {
                    var upgradeStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var upgradeString in upgradeStrings)
                    {
                        var args = upgradeString.Split();
                        var id = int.Parse(args[0]);
                        // Permanent upgrades are matched by Id the same way and have no auto-buy
                        // field.
                        var upgrade = theory.GetPermanentUpgradeById(id);
                        if (upgrade != null)
                        {
                            upgrade.BoughtLevel = int.Parse(args[1]);
                        }
                    }
                }
                else if (valueChars[0] == 'I')
                {
                    var upgradeStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var upgradeString in upgradeStrings)
                    {
                        var args = upgradeString.Split();
                        var id = int.Parse(args[0]);
                        // Milestone upgrades are matched by Id; unknown ids are skipped.
                        var upgrade = theory.GetMilestoneUpgradeById(id);
                        if (upgrade != null)
                        {
                            upgrade.BoughtLevel = int.Parse(args[1]);
                        }
                    }
                }
                else if (valueChars[0] == 'Y')
                {
                    var upgradeStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var upgradeString in upgradeStrings)
                    {
                        var args = upgradeString.Split();
                        var id = int.Parse(args[0]);
                        // Singular upgrades are matched by Id; unknown ids are skipped.
                        var upgrade = theory.GetSingularUpgradeById(id);
                        if (upgrade != null)
                        {
                            upgrade.BoughtLevel = int.Parse(args[1]);
                        }
                    }
                }
                else if (valueChars[0] == 'O')
                {
                    var boughtAmountStrings = valueChars.Substring(1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // "O5|" sets only the regular amount, while "O5|10" also sets the permanent
                    // amount to 10.
                    if (boughtAmountStrings.Length > 0)
                    {
                        theory.UpgradesBuyAmount.Amount = int.Parse(boughtAmountStrings[0]);
                    }
                    if (boughtAmountStrings.Length > 1)
                    {
                        theory.PermanentUpgradesBuyAmount.Amount = int.Parse(boughtAmountStrings[1]);
                    }
                }
                else if (valueChars[0] == 'T')
                {
                    theory.Tau = BigNumber.From(valueChars.Substring(1));
                }
                else if (valueChars[0] == 'A')
                {
                    theory.AutoBuyerActive = valueChars[1] == '1';
                }
                else if (valueChars[0] == 'M')
                {
                    theory.TotalMilestoneDone = int.Parse(valueChars.Substring(1));
                }
                else if (valueChars[0] == 'B')
                {
                    theory.LastPublication = BigNumber.From(valueChars.Substring(1));
                }
                else if (valueChars[0] == 'S')
                {
                    // The theory receives the raw text after the tag, exactly as its
                    // GetInternalState produced it, minus any part after a ';'.
                    theory.SetInternalState(valueChars.Substring(1));
                }
            }
        }

        public void Deserialize(CustomTheories customTheories, bool ignoreActiveCustomTheory)
        {
            // Replaces the stored states only when the key exists. The filtering below then runs
            // over whatever States holds, loaded or not.
            Deserialize<List<CustomTheoryState>>("CustomTheoryStates", s => customTheories.SetStates(s));

            // Do not keep states of theories that are in the repository (safety and conformity)
            var idsToRemove = new List<string>();
            // The ids to drop are collected first and removed in a second loop, so States is not
            // changed while it is being enumerated.
            foreach (var state in customTheories.States)
            {
                if (customTheories.GetDescriptorById(state.Id, out CustomTheoryDescriptor installedDescriptor))
                {
                    // A state is dropped only when its own saved URL is outside the repository
                    // while the installed descriptor with the same id comes from it. States whose
                    // id has no installed descriptor are kept.
                    if (!CustomTheoryRepository.IsFromRepository(state.Url) &&
                            CustomTheoryRepository.IsFromRepository(installedDescriptor.Url))
                    {
                        idsToRemove.Add(state.Id);
                    }
                }
            }
            foreach (var id in idsToRemove)
            {
                customTheories.RemoveState(id);
            }

            // With ignoreActiveCustomTheory set, the saved active id is neither started nor
            // recorded, so _activeCTId keeps its earlier value.
            if (!ignoreActiveCustomTheory)
            {
                // While _keepActiveCT is set, the loaded id is only remembered for the next save.
                // Otherwise the loaded theory is started.
                Deserialize<string>("CustomTheoriesActiveTheoryId", id =>
                {
                    if (_keepActiveCT)
                    {
                        _activeCTId = id; // Keep it, because we ignore it here to preserve the currently active theory
                    }
                    else
                    {
                        customTheories.StartTheory(id);
                    }
                });
            }
        }

        /// <summary>
        /// Appends the descriptors stored for the current slot to the given list without clearing
        /// it. A failed preference read is treated like an empty entry, and then nothing is added.
        /// </summary>
        public void Deserialize(ref List<CustomTheoryDescriptor> descriptors)
        {
            var serStringList = "";
            try
            {
                serStringList = Preferences.Get(GetCurrentStateName() + "CustomTheoryDescriptors", "");
            }
            catch (Exception)
            {
            }
            if (serStringList.Length > 0)
            {
                // The outer text is a JSON list of strings, each of them a JSON dictionary, which
                // mirrors the two-level encoding of Serialize(List<CustomTheoryDescriptor>).
                var serDescriptors = JsonSerializer.Deserialize<List<string>>(serStringList);
                foreach (string serDescriptor in serDescriptors)
                {
                    var d = JsonSerializer.Deserialize<Dictionary<string, string>>(serDescriptor);
                    var descriptor = new CustomTheoryDescriptor();
                    if (d.TryGetValue("url", out string url))
                    {
                        descriptor.Url = url;
                    }
                    if (d.TryGetValue("id", out string id))
                    {
                        descriptor.Id = id;
                    }
                    if (d.TryGetValue("name", out string name))
                    {
                        descriptor.Name = name;
                    }
                    if (d.TryGetValue("description", out string description))
                    {
                        descriptor.Description = description;
                    }
                    if (d.TryGetValue("authors", out string authors))
                    {
                        descriptor.Authors = authors;
                    }
                    if (d.TryGetValue("script", out string script))
                    {
                        descriptor.Script = script;
                    }
                    if (d.TryGetValue("version", out string version))
                    {
                        // A non-numeric version becomes 1. An absent key leaves whatever Version a
                        // new descriptor starts with.
                        descriptor.Version = int.TryParse(version, out int iVersion) ? iVersion : 1;
                    }
                    if (d.TryGetValue("releaseOrder", out string releaseOrder))
                    {
                        // Same rule as the version: text that does not parse gives 1.
                        descriptor.ReleaseOrder = int.TryParse(releaseOrder, out int i) ? i : 1;
                    }
                    if (d.TryGetValue("permissions", out string permissions))
                    {
                        descriptor.Permissions = permissions;
                    }
                    // Entries without a url, an id or a script are skipped. Name, description,
                    // authors and permissions are optional.
                    if (descriptor.Url != null && descriptor.Id != null && descriptor.Script != null)
                    {
                        descriptors.Add(descriptor);
                    }
                }
            }
        }

        public void Deserialize(Time time)
        {
            // Each time field keeps its current value when its key is absent.
            Deserialize<BigNumber>("TimeValue", v => time.Value = v);
            Deserialize<BigNumber>("TimeDelta", v => time.Delta = v);
            Deserialize<BigNumber>("TimeFreeDelta", v => time.FreeDelta = v);
            Deserialize<BigNumber>("TimeDeltaMultiplier", v => time.DeltaMultiplier = v);
            Deserialize<bool>("TimeAccelerationEnabled", v => time.AccelerationEnabled = v);
        }

        public void Deserialize(Upgrades upgrades)
        {
            foreach (var upgrade in upgrades.UpgradeList)
            {
                var id = upgrade.Id.ToString();
                // Upgrades are written from Level but read into BoughtLevel, keyed as
                // "UpgradeLevel" plus the Id.
                Deserialize<int>("UpgradeLevel" + id, v => upgrade.BoughtLevel = v);
                Deserialize<BigNumber>("UpgradePower" + id, v => upgrade.Power = v);
                Deserialize<bool>("UpgradeIsAutoBuyable" + id, v => upgrade.IsAutoBuyable = v);
            }
        }

        public void Deserialize(Variables variables)
        {
            // Each variable's bought and free levels, factor, exponent and flags are restored by
            // Id. Missing keys leave the current values.
            foreach (var variable in variables.VariableList)
            {
                var id = variable.Id.ToString();
                Deserialize<int>("VariableLevel" + id, v => variable.BoughtLevel = v);
                Deserialize<int>("VariableFreeLevel" + id, v => variable.FreeLevel = v);
                Deserialize<BigNumber>("VariableFactor" + id, v => variable.Factor = v);
                Deserialize<BigNumber>("VariableExponent" + id, v => variable.Exponent = v);
                Deserialize<bool>("VariableIsAvailable" + id, v => variable.IsAvailable = v);
                Deserialize<bool>("VariableIsAutoBuyable" + id, v => variable.IsAutoBuyable = v);
            }
        }

        /// <summary>
        /// Every load step goes through here. An absent key returns false and leaves the target
        /// untouched, which is why, among reads of the same property, the last present key wins.
        /// The setter runs before this returns. Stored text that does not fit T makes
        /// JsonSerializer throw.
        /// </summary>
        public bool Deserialize<T>(string name, Action<T> setter)
        {
            if (State.ContainsKey(name))
            {
                setter.Invoke(JsonSerializer.Deserialize<T>(State[name]));
                return true;
            }
            return false;
        }
    }
}
