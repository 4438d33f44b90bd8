/*
 * Builds every game component, wires them to each other, and runs the whole save and load cycle
 * for the game. CreateData constructs the components in dependency order and then calls the Init
 * methods that need the complete set. SaveSession and GetState write each component through a
 * Serializer into Preferences. LoadSession does a full reset, reads the same components back,
 * applies version-gated migrations in BackwardCompatibility, and then refreshes derived state in
 * PostDeserialization. Callers on other threads reach game state through Sync, which runs work on
 * the game thread owned by TimeUpdater.
 */
using ExponentialIdle.Common;
using ExponentialIdle.Controller;
using ExponentialIdle.Expressions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Essentials;

namespace ExponentialIdle
{
   /// <summary>
   /// Encapsulates all app level properties and methods.
   /// </summary>
   public class App : IDisposable
   {
      /// <summary>
      /// Each property is reassigned by CreateData, so a reference obtained before Restart points
      /// to a disposed or stale instance afterwards.
      /// </summary>
      public Session Session { get; private set; }
      public Time Time { get; private set; }
      public Variables Variables { get; private set; }
      public Function Function { get; private set; }
      public Upgrades Upgrades { get; private set; }
      public Rewards Rewards { get; private set; }
      public Statistics Statistics { get; private set; }
      public Minigames Minigames { get; private set; }
      public Stars Stars { get; private set; }
      public Story Story { get; private set; }
      public Students Students { get; private set; }
      public StarBonuses StarBonuses { get; private set; }
      public Achievements Achievements { get; private set; }
      public PrestigeCurrency PrestigeCurrency { get; private set; }
      public Automation Automation { get; private set; }
      public Researches Researches { get; private set; }
      /// <summary>
      /// Unlike the other components, this one has a public setter, so outside code can replace it.
      /// CustomTheories is constructed with whatever instance is current at that point in
      /// CreateData.
      /// </summary>
      public Js.ServiceCreator JsServiceCreator { get; set; }
      public Theories Theories { get; private set; }
      public CustomTheories CustomTheories { get; private set; }
      public Prestige Prestige { get; private set; }
      public FunctionIntegrator FunctionIntegrator { get; private set; }
      public StarManager StarManager { get; private set; }
      public TimeUpdater TimeUpdater { get; private set; }
      public SdkConnection SdkConnection { get; private set; }
      public Buyer Buyer { get; private set; }
      public BuyAmounts BuyAmounts { get; private set; }
      public Options Options { get; private set; }

      /// <summary>
      /// The constructor only builds the component graph. Saved progress is not applied until
      /// LoadSession is called.
      /// </summary>
      public App()
      {
         CreateData();
      }

      /// <summary>
      /// Dispose stops the time updater and SDK connection before CreateData replaces them, so the
      /// old game loop does not keep running beside the new one. The reload passes false, so the
      /// active custom theory is not ignored.
      /// </summary>
      public void Restart()
      {
         Dispose();
         CreateData();
         LoadSession(false);
      }

      /// <summary>
      /// A full reset on the game thread, saved at once; the game then ticks again.
      /// </summary>
      public void ResetAndSave()
      {
         // TimeUpdater is paused for the whole body, so no tick can run between the reset and the
         // save. Start resumes ticking once the reset state is stored.
         Sync(() =>
         {
            TimeUpdater.Pause();
            Prestige.Perform(ResetType.FullReset);
            Session.SessionClosedTime = DateTime.UtcNow;
            SaveSession();
            var serializer = new Serializer();
            serializer.Serialize(CustomTheories.Descriptors);
            TimeUpdater.Start();
         });
      }

      /// <summary>
      /// Construction order matters because constructors take components built earlier; for
      /// example, Upgrades needs Statistics and Stars to exist first. Components that need objects
      /// created later, such as Researches needing Prestige, are completed by the Init calls at the
      /// end.
      /// </summary>
      public void CreateData()
      {
         Session = new Session();
         Time = new Time();
         Function = new Function();
         PrestigeCurrency = new PrestigeCurrency();
         Automation = new Automation();
         Variables = new Variables(Function);
         Stars = new Stars();
         Story = new Story();
         Students = new Students();
         Options = new Options();
         Statistics = new Statistics(Function);
         Upgrades = new Upgrades(Time, Function, Variables, PrestigeCurrency, Stars, Statistics);
         Rewards = new Rewards(Time, Session);
         Minigames = new Minigames();
         Buyer = new Buyer();
         StarBonuses = new StarBonuses(Time, Function, Variables, Stars, Automation, Minigames, Buyer);
         Researches = new Researches();
         JsServiceCreator = new Js.ServiceCreator(this);
         Theories = new Theories();
         CustomTheories = new CustomTheories(JsServiceCreator);
         SdkConnection = new SdkConnection(this);
         Achievements = new Achievements(
            Function,
            Minigames,
            Options,
            Rewards,
            SdkConnection,
            Session,
            Stars,
            Statistics,
            Students,
            Theories,
            CustomTheories,
            Time,
            Variables
         );
         Prestige = new Prestige(
            Achievements,
            Automation,
            Function,
            Minigames,
            Options,
            PrestigeCurrency,
            Researches,
            Rewards,
            Session,
            Stars,
            StarBonuses,
            Statistics,
            Story,
            Students,
            Theories,
            CustomTheories,
            Time,
            Upgrades,
            Variables
         );
         FunctionIntegrator = new FunctionIntegrator(Function, Researches, Statistics, Theories, CustomTheories, Variables);
         StarManager = new StarManager(Stars, Achievements);
         BuyAmounts = new BuyAmounts();
         TimeUpdater = new TimeUpdater(
            Achievements,
            Automation,
            BuyAmounts, 
            Buyer,
            Function, 
            FunctionIntegrator,
            Prestige,
            Rewards,
            Session,
            StarManager,
            Statistics,
            Story, 
            Theories,
            CustomTheories,
            Time, 
            Upgrades, 
            Variables
         );
         // These Init calls run only after every component exists, which breaks the circular
         // references that constructors alone could not resolve.
         Researches.Init(Prestige, Stars, Students, Story, Theories, Time);
         Story.CreateChapters(
            CustomTheories,
            Function, 
            Prestige, 
            Researches,
            Statistics,
            Theories,
            Upgrades,
            Variables);
         // Automation and Session receive the factory method rather than a finished context, so
         // each context they request is built from the components current at that moment.
         Automation.Init(CreateExpressionContext);
         Session.Init(CreateExpressionContext);
         Prestige.Init();
      }

      /// <summary>
      /// Returns a new context on every call, bound to the current component instances and the
      /// given reset type.
      /// </summary>
      public ExpressionContext CreateExpressionContext(ResetType resetType)
      {
         var context = new ExpressionContext();
         context.Init(
            Buyer,
            Function,
            Prestige,
            PrestigeCurrency,
            Researches,
            Statistics,
            Students,
            Theories,
            CustomTheories,
            Time,
            Upgrades,
            Variables,
            resetType
         );
         return context;
      }

      public void LoadSession(bool ignoreActiveCustomTheory)
      {
         // The presence of the "SaveVersion" key marks the older per-key Preferences layout. That
         // data is migrated, all preferences are cleared, and the state is immediately saved again
         // in the single-string format, so this branch runs only once per install.
         if (Preferences.ContainsKey("SaveVersion"))
         {
            Session.IsFirstLaunch = false;
            LoadSession_Pre_1_3_33();
            Preferences.Clear();
            SaveSession();
         }
         else
         {
            // If no state string is stored under the current name, nothing is loaded and the
            // Session keeps its freshly created defaults, including IsFirstLaunch.
            var stateString = Preferences.Get(Serializer.GetCurrentStateName(), "");
            if (!string.IsNullOrEmpty(stateString))
            {
               Session.IsFirstLaunch = false;
               LoadSession(stateString, isExternal: false, ignoreActiveCustomTheory);
            }
         }
      }

      public void Profile(string prefix, Action action)
      {
         var sw = new Stopwatch();
         sw.Start();
         action();
         sw.Stop();
      }

      /// <summary>
      /// Loading overwrites a fully reset game. Any value missing from the state string therefore
      /// stays at its reset default instead of keeping progress from before the load.
      /// </summary>
      public void LoadSession(string stateString, bool isExternal, bool ignoreActiveCustomTheory)
      {
         Culture.SetThreadDefaultCulture();
         var serializer = new Serializer(stateString, isExternal);
         // Stays 1 unless DeserializeSaveVersion overwrites it, and it drives every version
         // threshold in BackwardCompatibility.
         var previousSaveVersion = 1;
         Prestige.Perform(ResetType.FullReset);
         serializer.DeserializeSaveVersion(ref previousSaveVersion);
         // For example, a save written at version 120 and loaded by a build with VersionNumber 138
         // sets HasVersionChanged to true.
         Session.HasVersionChanged = !(previousSaveVersion == _saveVersion);
         // Components are read in the same sequence GetState writes them. The exception is the
         // custom theory descriptors, which are read into a list and applied before CustomTheories
         // itself is deserialized.
         serializer.Deserialize(Achievements);
         serializer.Deserialize(Automation);
         serializer.Deserialize(BuyAmounts);
         serializer.Deserialize(Function);
         serializer.Deserialize(Minigames);
         serializer.Deserialize(Options);
         serializer.Deserialize(Prestige);
         serializer.Deserialize(PrestigeCurrency);
         serializer.Deserialize(Researches);
         serializer.Deserialize(Rewards);
         serializer.Deserialize(SdkConnection);
         serializer.Deserialize(Session);
         serializer.Deserialize(Stars);
         serializer.Deserialize(StarBonuses);
         serializer.Deserialize(Statistics);
         serializer.Deserialize(Story);
         serializer.Deserialize(Students);
         serializer.Deserialize(Theories);
         var customTheoryDescriptors = new List<CustomTheoryDescriptor>();
         serializer.Deserialize(ref customTheoryDescriptors);
         CustomTheories.SetDescriptors(customTheoryDescriptors);
         // The flag is forced on only while custom theories are restored. Afterwards the earlier
         // value is put back instead of being set to false, so a load during an offline-progress
         // calculation keeps that state.
         var wasCalculatingOfflineProgress = Session.IsCalculatingOfflineProgress;
         Session.IsCalculatingOfflineProgress = true;
         serializer.Deserialize(CustomTheories, ignoreActiveCustomTheory);
         Session.IsCalculatingOfflineProgress = wasCalculatingOfflineProgress;
         serializer.Deserialize(Time);
         serializer.Deserialize(Upgrades);
         serializer.Deserialize(Variables);
         BackwardCompatibility(serializer, previousSaveVersion);
         PostDeserialization();
      }

      /// <summary>
      /// Each block runs when the save is older than its version threshold, and the blocks are in
      /// ascending order, so an old save passes through every later step. For example, a version-40
      /// save skips the first block but runs the blocks for 43, 50, 53 and onward.
      /// </summary>
      void BackwardCompatibility(Serializer serializer, int previousSaveVersion)
      {
         if (previousSaveVersion < 35
            && Statistics.SupremacyCount > 0)
         {
            Story.TryUnlock();
         }

         if (previousSaveVersion < 43)
         {
            // Log10 twice gives the double exponent. An Infinity of about 10^10^1000 (log-log
            // within 1 of 1000) becomes 10^10^2000, and one near 10^10^10000 becomes 10^10^20000.
            if (Math.Abs(Prestige.Infinity.Log10().Log10().ToDouble() - 1000) < 1)
            {
               Prestige.Infinity = BigNumber.From(2000).Exp10().Exp10();
            }
            else if (Math.Abs(Prestige.Infinity.Log10().Log10().ToDouble() - 10000) < 1)
            {
               Prestige.Infinity = BigNumber.From(20000).Exp10().Exp10();
            }
            Story.TryUnlock();
         }

         if (previousSaveVersion < 50)
         {
            Stars.PermanentUsedAmount = BigNumber.Zero;
         }

         if (previousSaveVersion < 53)
         {
            // Clamps Rate into the range 625 to 5000. For example, 100 becomes 625, 8000 becomes
            // 5000, and 1000 is unchanged.
            Automation.Rate = Math.Max(625, Math.Min(Automation.Rate, 5000));
         }

         if (previousSaveVersion < 62)
         {
            // Compares double exponents as a ratio. When Infinity's log-log is within 1% of
            // SecondInfinity's, Infinity is snapped to SecondInfinity exactly; the same check then
            // applies to ThirdInfinity.
            if (((Prestige.Infinity.Log10().Log10() / Prestige.SecondInfinity.Log10().Log10()) - BigNumber.One).Abs() < BigNumber.From(0.01))
            {
               Prestige.Infinity = Prestige.SecondInfinity;
            }
            if (((Prestige.Infinity.Log10().Log10() / Prestige.ThirdInfinity.Log10().Log10()) - BigNumber.One).Abs() < BigNumber.From(0.01))
            {
               Prestige.Infinity = Prestige.ThirdInfinity;
            }
            // A lifetime value already beyond SecondInfinity moves Infinity to ThirdInfinity
            // regardless of the two ratio checks above.
            if (Statistics.LifetimeCumulativeFunctionValue > Prestige.SecondInfinity)
            {
               Prestige.Infinity = Prestige.ThirdInfinity;
            }
         }

         if (previousSaveVersion < 74)
         {
            // Caps the variable bonus at level 16. For example, Level 18 gives tooMany 2, and
            // BoughtLevel drops by 2. The spent star total is then rebuilt from scratch by summing
            // GetCost(0) through GetCost(Level-1) for every star bonus.
            var tooMany = StarBonuses.VariableBonus.Level - 16;
            if (tooMany > 0)
            {
               StarBonuses.VariableBonus.BoughtLevel -= tooMany;
               var usedStarAmount = BigNumber.Zero;
               foreach (var starBonus in StarBonuses.StarBonusList)
               {
                  for (var i = 0; i < starBonus.Level; i++)
                  {
                     usedStarAmount += starBonus.CostModel.GetCost(i);
                  }
               }
               Stars.UsedAmount = usedStarAmount;
            }
         }

         if (previousSaveVersion < 86)
         {
            // Best times below 50 are removed from the Fifteen and Torus minigames only.
            const long timeLimit = 50;
            var minigames = new List<Minigame>
            {
               Minigames.Fifteen,
               Minigames.Torus,
            };
            foreach (var minigame in minigames)
            {
               // Keys are collected first and removed in a second loop, because removing entries
               // inside the foreach would invalidate the enumerator.
               var keysToRemove = new List<string>();
               foreach (var entry in minigame.BestTimes)
               {
                  if (entry.Value.Time < timeLimit)
                  {
                     keysToRemove.Add(entry.Key);
                  }
               }
               foreach (var key in keysToRemove)
               {
                  minigame.BestTimes.Remove(key);
               }
            }
         }

         if (previousSaveVersion < 96)
         {
            Story.SuccessfulCareer.IsUnlocked = false;
         }

         if (previousSaveVersion < 100)
         {
            // This is an exact equality test, so only an Infinity of exactly 10^10^20000 is moved
            // to ThirdInfinity.
            if (Prestige.Infinity == BigNumber.From(20000).Exp10().Exp10())
            {
               Prestige.Infinity = Prestige.ThirdInfinity;
            }
         }

         if (previousSaveVersion < 108)
         {
            // BoughtLevel is capped at MaxLevel, and the exponent of every variable from index 6
            // onward is reset to one. The first six variables are left unchanged.
            Upgrades.HigherVariablesExponentUpgrade.BoughtLevel = Math.Min(
               Upgrades.HigherVariablesExponentUpgrade.BoughtLevel,
               Upgrades.HigherVariablesExponentUpgrade.MaxLevel);
            for (int i = 6; i < Variables.VariableList.Count; i++)
            {
               Variables.VariableList[i].Exponent = BigNumber.One;
            }
         }

         if (previousSaveVersion < 126)
         {
            var theory = Theories.TheoryConvergenceTest;
            theory.FixC63();
            var id = theory.Id.ToString();
            // Re-reads the raw stored string for this theory. Sections are split on ';' with empty
            // ones dropped, so str1[0] always exists. A section starting with 'P' is split on '|',
            // and each entry is split on whitespace. For example, "Pa 3" sets the first singular
            // upgrade's BoughtLevel to 3. When several entries match, the last one wins, and
            // int.Parse throws on a non-integer token.
            serializer.Deserialize<string>(nameof(Theory) + id, value =>
            {
               var strs1 = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
               foreach (var str1 in strs1)
               {
                  switch (str1[0])
                  {
                     case 'P':
                        {
                           var strs2 = str1.Substring(1).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                           foreach (var str2 in strs2)
                           {
                              var strs = str2.Split(Array.Empty<char>());
                              if (strs.Length >= 2 && theory.SingularUpgradeList.Count > 0)
                              {
                                 theory.SingularUpgradeList[0].BoughtLevel = int.Parse(strs[1]);
                              }
                           }
                        }
                        break;
                  }
               }
               // Runs once after the whole string is applied, so availability reflects the final
               // BoughtLevel.
               theory.ForceUpdateAvailability();
            });
         }

         // Sets IsAutoBuyable to true on every upgrade in the list.
         void resetAutobuyerSettings(List<Buyable> upgrades)
         {
            foreach (var upgrade in upgrades)
            {
               upgrade.IsAutoBuyable = true;
            }
         }

         if (previousSaveVersion < 128)
         {
            // The active theory is stopped before all custom theories are removed, so none is left
            // running without a definition.
            CustomTheories.StopActiveTheory();
            CustomTheories.RemoveAllTheories();
         }

         if (previousSaveVersion < 138)
         {
            // Accumulates the research cost of theories 0 through i. For example, with costs 10
            // and 20 and 25 students, theory 0 (total 10) is untouched, but theory 1 (total 30 is
            // greater than 25) has autobuy re-enabled on all four of its upgrade lists.
            var totalCost = BigNumber.Zero;
            for (int i = 0; i < Theories.TheoryList.Count; i++)
            {
               var theory = Theories.TheoryList[i];

               totalCost += Researches.TheoriesResearch.CostModel.GetCost(i);
               if (Students.Amount < totalCost)
               {
                  resetAutobuyerSettings(theory.UpgradeList);
                  resetAutobuyerSettings(theory.PermanentUpgradeList);
                  resetAutobuyerSettings(theory.MilestoneUpgradeList);
                  resetAutobuyerSettings(theory.SingularUpgradeList);
               }
            }
         }
      }

      /// <summary>
      /// Called after both a normal load and the legacy migration. It lets components recompute
      /// derived state and records the loaded star, prestige and supremacy totals as the session's
      /// baseline for later comparisons.
      /// </summary>
      void PostDeserialization()
      {
         Achievements.PostDeserialization();
         Upgrades.PostDeserialization();
         Researches.PostDeserialization();
         StarManager.PostDeserialization();
         StarBonuses.PostDeserialization();
         Session.PreviousStarAmount = Stars.Amount;
         Session.PreviousPrestigeCount = Statistics.PrestigeCount;
         Session.PreviousSupremacyCount = Statistics.SupremacyCount;
      }

      /// <summary>
      /// SessionClosedTime never moves backwards. If the clock reads earlier than the stored time,
      /// the stored time is kept.
      /// </summary>
      public void SaveSession()
      {
         Culture.SetThreadDefaultCulture();
         var currentTime = DateTime.UtcNow;
         Session.SessionClosedTime = currentTime > Session.SessionClosedTime ? currentTime : Session.SessionClosedTime;
         Session.PreviousStarAmount = Stars.Amount;
         Session.PreviousPrestigeCount = Statistics.PrestigeCount;
         Session.PreviousSupremacyCount = Statistics.SupremacyCount;
         Session.IsFirstLaunch = false;
         // The state is written under the current state name that LoadSession reads, and then a
         // leaderboard score is submitted on every save.
         var state = GetState();
         Preferences.Set(Serializer.GetCurrentStateName(), state);
         SubmitScoreToLeaderboard();
      }

      public string GetEncodedState()
      {
         return Encryption.Crypt(GetState(), true);
      }

      /// <summary>
      /// Only spaces and line breaks at the ends are trimmed before decrypting, which tolerates
      /// pasted text with trailing newlines. Inner whitespace is kept.
      /// </summary>
      public string GetDecodedState(string encodedState)
      {
         char[] charsToTrim = { ' ', '\n', '\r' };
         return Encryption.Decrypt(encodedState.Trim(charsToTrim));
      }

      public string GetState()
      {
         var serializer = new Serializer();
         // The version goes first and matches DeserializeSaveVersion, which LoadSession calls
         // before reading any component.
         serializer.SerializeVersion(_saveVersion);
         serializer.Serialize(Achievements);
         serializer.Serialize(Automation);
         serializer.Serialize(BuyAmounts);
         serializer.Serialize(Function);
         serializer.Serialize(Minigames);
         serializer.Serialize(Options);
         serializer.Serialize(Prestige);
         serializer.Serialize(PrestigeCurrency);
         serializer.Serialize(Researches);
         serializer.Serialize(Rewards);
         serializer.Serialize(SdkConnection);
         serializer.Serialize(Session);
         serializer.Serialize(Stars);
         serializer.Serialize(StarBonuses);
         serializer.Serialize(Statistics);
         serializer.Serialize(Story);
         serializer.Serialize(Students);
         serializer.Serialize(Theories);
         serializer.Serialize(CustomTheories);
         serializer.Serialize(Time);
         serializer.Serialize(Upgrades);
         serializer.Serialize(Variables);
         serializer.SerializeLastTime();
         return serializer.GetStateString();
      }

      /// <summary>
      /// Both overloads hand the work to TimeUpdater, so the action or function runs in step with
      /// the game thread rather than concurrently with a tick.
      /// </summary>
      public void Sync(Action action)
      {
         TimeUpdater.SynchronizeWithGameThread(action);
      }

      public T Sync<T>(Func<T> function)
      {
         return TimeUpdater.SynchronizeWithGameThread(function);
      }

      public void AntiSync(Action action)
      {
         TimeUpdater.AntiSynchronizeWithGameThread(action);
      }

      public void SubmitScoreToLeaderboard()
      {
         // Edited sessions never submit a score.
         if (Session.Edited) { return; }

         var lifetimeCumulativeFunctionValue = Statistics.LifetimeCumulativeFunctionValue;
         // The score is the double exponent of the lifetime value. For example, 10^10^100 scores
         // 100, and any value at most 10 scores 0. NaN, infinity, or a score of 125000 or more is
         // not submitted, and a negative score is sent as 0.
         var score = lifetimeCumulativeFunctionValue <= BigNumber.Ten ? 0 : lifetimeCumulativeFunctionValue.Log10().Log10().ToDouble();
         if (!double.IsNaN(score) && !double.IsInfinity(score) && score < 125000)
         {
            AppServices.Instance.GameServices.SubmitScore(score > 0 ? score : 0, this);
         }
      }

      void LoadSession_Pre_1_3_33()
      {
         // Prefers the "v2" key over the plain key and converts either legacy number to the
         // current BigNumber through its string form. It returns false without calling the setter
         // when neither key exists.
         bool deserializeBigNumber(string name, Action<BigNumber> setter)
         {
            string value;
            if (Preferences.ContainsKey(name + "v2"))
            {
               value = System.Text.Json.JsonSerializer.Deserialize<ExponentialIdle.Compat.V2.BigNumber>(Preferences.Get(name + "v2", "")).ToString(4);
            }
            else if (Preferences.ContainsKey(name))
            {
               value = System.Text.Json.JsonSerializer.Deserialize<ExponentialIdle.Compat.V1.BigNumber>(Preferences.Get(name, "")).ToString(4);
            }
            else
            {
               return false;
            }
            setter(BigNumber.From(value));
            return true;
         };

         Session.HasVersionChanged = true;

         if (Preferences.ContainsKey("SessionHasAskedToRate"))
         {
            // Every legacy field is read only if its key exists, so a missing key leaves the value
            // from the preceding full reset.
            Session.HasAskedToRate = System.Text.Json.JsonSerializer.Deserialize<bool>(Preferences.Get("SessionHasAskedToRate", ""));
         }
         if (Preferences.ContainsKey("SessionSessionClosedTime"))
         {
            Session.SessionClosedTime = System.Text.Json.JsonSerializer.Deserialize<DateTime>(Preferences.Get("SessionSessionClosedTime", ""));
         }
         deserializeBigNumber("FunctionCumulativeValue", value =>
         {
            Function.CumulativeValue = value;
         });
         deserializeBigNumber("FunctionB", value =>
         {
            Function.B = value;
         });
         if (Preferences.ContainsKey("RewardsEndtime"))
         {
            Rewards.EndTime = System.Text.Json.JsonSerializer.Deserialize<DateTime?>(Preferences.Get("RewardsEndtime", ""));
         }
         foreach (var achievement in Achievements.AchievementList)
         {
            var id = "AchievementUnlocked" + achievement.Id;
            if (Preferences.ContainsKey(id))
            {
               achievement.IsUnlocked = System.Text.Json.JsonSerializer.Deserialize<bool>(Preferences.Get(id, ""));
            }
         }
         if (Preferences.ContainsKey("StatisticsEquationTapCount"))
         {
            Statistics.EquationTapCount = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsEquationTapCount", ""));
         }
         if (Preferences.ContainsKey("StatisticsTickCount"))
         {
            Statistics.TickCount = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsTickCount", ""));
         }
         else
         {
            // With no stored tick count, the tap count is used as the tick count.
            Statistics.TickCount = Statistics.EquationTapCount;
         }
         if (Preferences.ContainsKey("StatisticsPrestigeCount"))
         {
            Statistics.PrestigeCount = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsPrestigeCount", ""));
         }
         if (Preferences.ContainsKey("StatisticsSupremacyCount"))
         {
            Statistics.SupremacyCount = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsSupremacyCount", ""));
         }
         deserializeBigNumber("StatisticsLastCumulativeFunctionValue", value =>
         {
            Statistics.PreSupremacyCumulativeFunctionValue = value;
         });
         if (Preferences.ContainsKey("StatisticsAdWatchedCount"))
         {
            Statistics.AdWatchedCount = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsAdWatchedCount", ""));
         }
         if (Preferences.ContainsKey("StatisticsLastPlayTime"))
         {
            Statistics.RealElapsedOnlineTime = System.Text.Json.JsonSerializer.Deserialize<long>(Preferences.Get("StatisticsLastPlayTime", ""));
         }
         if (Preferences.ContainsKey("IsSoundEnabled"))
         {
            Options.IsSoundEnabled = System.Text.Json.JsonSerializer.Deserialize<bool>(Preferences.Get("IsSoundEnabled", ""));
         }
         if (Preferences.ContainsKey("IsMusicEnabled"))
         {
            Options.IsMusicEnabled = System.Text.Json.JsonSerializer.Deserialize<bool>(Preferences.Get("IsMusicEnabled", ""));
         }
         // B, tap amount and lifetime value are captured before the resets below, which would
         // otherwise discard them.
         var functionB = Function.B;
         var starTapAmount = Stars.TapAmount;
         var lifetimeCumulativeFunctionValue = Statistics.LifetimeCumulativeFunctionValue;
         Function.Reset(ResetType.FullReset);
         Session.PreviousStarAmount = BigNumber.Zero;
         Stars.Reset(ResetType.FullReset);
         StarBonuses.Reset(ResetType.FullReset);
         Time.Reset(ResetType.FullReset);
         Upgrades.Reset(ResetType.FullReset);
         Variables.Reset(ResetType.FullReset);
         // B is capped at 10^140 and the lifetime value at 10^10^200. The lifetime value's double
         // exponent is then divided by 0.8. For example, 10^10^80 becomes 10^10^100, and this
         // scaled value sets both prestige currencies.
         var b = functionB.Min(BigNumber.From(140).Exp10());
         var cappedLifetimeValue = lifetimeCumulativeFunctionValue.Min(BigNumber.From(200).Exp10().Exp10());
         var scaledLifetimeValue = (cappedLifetimeValue.Log10().Log10() / BigNumber.From(0.8)).Exp10().Exp10();
         Function.B = b;
         PrestigeCurrency.Prestige = Prestige.GetNextMu(scaledLifetimeValue);
         PrestigeCurrency.Supremacy = Prestige.GetNextPsi(scaledLifetimeValue);
         // Uses the uncapped lifetime value. With a log-log of 0, the formula gives 1.25 * 386.216
         // = 482.77, which is truncated to 482, and the result is never below 100.
         var lifetimeLogLog = lifetimeCumulativeFunctionValue.Log10().Log10().ToDouble();
         var lifetimeLogLogSquared = lifetimeLogLog * lifetimeLogLog;
         Stars.TickAmount = BigNumber.From((long)Math.Max(100, 1.25 * (0.137134 * lifetimeLogLogSquared - 5.4661 * lifetimeLogLog + 386.216)));
         Stars.TapAmount = starTapAmount;
         Rewards.Update();
         Achievements.TryUnlock();
         Story.TryUnlock();
         PostDeserialization();
      }

      /// <summary>
      /// Only the time updater and SDK connection are released. The other components are simply
      /// replaced by the next CreateData.
      /// </summary>
      public void Dispose()
      {
         TimeUpdater.Dispose();
         SdkConnection.Dispose();
      }

      /// <summary>
      /// The current app version number is written into every save and compared with the saved
      /// version on load.
      /// </summary>
      int _saveVersion = AppVersion.VersionNumber;
   }
}
