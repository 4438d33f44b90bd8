/*
 * Builds a fixed catalogue of achievements, each pairing an unlock condition with an optional
 * progress fraction, and checks the whole catalogue on demand. The constructor captures the game's
 * model objects in lambdas, so each condition reads current state whenever TryUnlock runs.
 * TryUnlock walks the list and raises AchievementUnlocked for every achievement whose own
 * TryUnlock reports true. It then refreshes the equation-tap snapshot that the two tap-burst
 * achievements measure against. PostDeserialization and Reset resynchronise that snapshot, and a
 * full reset also clears the boolean flags behind the secret achievements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExponentialIdle.Controller;

namespace ExponentialIdle
{
    /// <summary>
    /// Holds the achievement list and the state its conditions share. Ids are unique keys checked
    /// in Add, but the list keeps registration order, not id order. So id 90 comes before id 0, ids
    /// 62 to 68 follow id 14, and category 9 is registered before category 4.
    /// </summary>
    public class Achievements
    {
        /// <summary>
        /// Filled by Add during construction. TryUnlock, GetUnlockedCount and Reset iterate it in
        /// this order, and it includes the achievements that are marked inactive after
        /// registration.
        /// </summary>
        public List<Achievement> AchievementList = new List<Achievement>();
        public HashSet<int> HiddenCategories = new HashSet<int>();
        /// <summary>
        /// Invoked once per achievement during a TryUnlock pass, when that achievement's own
        /// TryUnlock returns true. With no subscriber, the null-conditional call does nothing.
        /// </summary>
        public Action<Achievement> AchievementUnlocked;

        // Flags
        public bool FlagWhyAreYouDoingThis { get; set; }
        /// <summary>
        /// In this class, each flag is read only by the condition of one secret achievement, and a
        /// full reset sets it back to false. Setting a flag to true has its effect on the next
        /// TryUnlock pass, not at the moment it is set.
        /// </summary>
        public bool FlagAutoPrestigeRatioLessThanOne { get; set; }
        public bool FlagOpenPrivacyPolicy { get; set; }
        public bool FlagOpenPrefaceAfterDoctoralThesis { get; set; }
        public bool FlagOneHandedPuzzler { get; set; }
        public bool FlagHoldNotTap { get; set; }
        public bool FlagInitialRelease { get; set; }
        public bool FlagThisIsSparta { get; set; }
        public bool FlagHesitation { get; set; }
        public bool FlagTopSecret { get; set; }

        // Internal
        private long _lastEquationTapCount;
        /// <summary>
        /// Kept so TryUnlock and PostDeserialization can read the live tap count outside the
        /// constructor. The tap-count field above holds the count seen at the end of the last
        /// TryUnlock pass, and achievements 22 and 23 measure taps against it.
        /// </summary>
        private Statistics _statistics;
        /// <summary>
        /// Ids already passed to Add. The set is used only to detect a repeated id while the
        /// catalogue is being built.
        /// </summary>
        private HashSet<int> _ids = new HashSet<int>();

        /// <summary>
        /// Registers every achievement. The local helpers turn raw counters into progress fractions
        /// that are capped at 1. Conditions and helpers keep references to the objects passed here,
        /// so they see changes made to those instances but would not see a replacement instance.
        /// </summary>
        public Achievements(Function function, Minigames minigames, Options options, Rewards rewards, SdkConnection sdkConnection, Session session, Stars stars, Statistics statistics, Students students, Theories theories, CustomTheories customTheories, Time time, Variables variables)
        {
            // Progress on a log scale: the value's log10 is capped at the target's log10 and then
            // divided by it. For example, a value of 1e2 against the target e3 gives min(2, 3) / 3
            // ≈ 0.667. Any value at or past 1e3 gives exactly 1.
            Func<BigNumber, double> calcTargetProgress = (target) =>
            {
                var targetLog10 = target.Log10();
                return (function.Value.Log10().Min(targetLog10) / targetLog10).ToDouble();
            };

            // Progress on a double-log scale, used for the tower targets. For ee7 = 10^(10^7),
            // log10 gives 1e7 and a second log10 gives 7. A value of 10^(10^5) has a log-log of 5,
            // so its progress is 5 / 7 ≈ 0.714.
            Func<BigNumber, double> calcLogLogTargetProgress = (target) =>
            {
                // A value of exactly one has a log10 of zero, and the log10 of zero is not finite.
                // So 0 is returned before the second log is taken.
                if (function.Value == BigNumber.One)
                {
                    return 0;
                }

                // The target's log-log is clamped at zero. For these targets it is already
                // positive, so the clamp changes nothing here.
                var targetLog10 = target.Log10().Log10().Max(BigNumber.Zero);
                // Any value below 10 has a log10 under 1, which makes its log-log negative. The
                // Max with zero lifts that to 0, so progress never goes below 0. The Min then caps
                // it at the target, so progress never exceeds 1.
                return (function.Value.Log10().Log10().Max(BigNumber.Zero).Min(targetLog10) / targetLog10).ToDouble();
            };

            // True once the variable at index 1 or the one at index 2 has at least one level.
            // Progress is the sum of both levels capped at 1, so with whole levels it jumps
            // straight from 0 to 1.
            Func<bool> canNextFunctionUpgradeBeBought = () => variables.VariableList[1].Level >= 1 || variables.VariableList[2].Level >= 1;
            Func<double> nextFunctionUpgradeProgress = () => Math.Min(variables.VariableList[1].Level + variables.VariableList[2].Level, 1);
            // Casting the target to double avoids integer division. For example, 25 taps toward a
            // target of 50 gives 0.5 rather than 0.
            Func<long, double> calcTapProgress = (target) => Math.Min(statistics.EquationTapCount / (double)target, 1);
            // Adds ticks to equation taps, matching the conditions of achievements 20 and 21,
            // which sum both counters.
            Func<long, double> calcTapTickProgress = (target) => Math.Min((statistics.EquationTapCount + statistics.TickCount) / (double)target, 1);

            _statistics = statistics;
            // The snapshot starts at the current count. The first TryUnlock pass therefore
            // measures taps made since construction, not since zero.
            _lastEquationTapCount = statistics.EquationTapCount;

            // Money Related
            var ten = BigNumber.From(10);
            // e3, e6 and e12 are plain powers of ten: 10^3, 10^6 and 10^12.
            var e3 = BigNumber.From(3).Exp10();
            var e6 = BigNumber.From(6).Exp10();
            var e12 = BigNumber.From(12).Exp10();
            // ee4 through ee195 are ten raised to a power of ten. For example, From(1e4).Exp10()
            // is 10^10000, and ee7 is 10^(10^7).
            var ee4 = BigNumber.From(1e4).Exp10();
            var ee7 = BigNumber.From(1e7).Exp10();
            var ee10 = BigNumber.From(1e10).Exp10();
            var ee25 = BigNumber.From(1e25).Exp10();
            var ee50 = BigNumber.From(1e50).Exp10();
            var ee75 = BigNumber.From(1e75).Exp10();
            var ee100 = BigNumber.From(1e100).Exp10();
            var ee125 = BigNumber.From(1e125).Exp10();
            var ee150 = BigNumber.From(1e150).Exp10();
            var ee175 = BigNumber.From(1e175).Exp10();
            var ee195 = BigNumber.From(1e195).Exp10();
            // From 300 upward, the exponent is built from an integer with a first Exp10, then
            // raised again. So ee300 is 10^(10^300), the same form of value as the targets above.
            var ee300 = BigNumber.From(300).Exp10().Exp10();
            var ee500 = BigNumber.From(500).Exp10().Exp10();
            var ee666 = BigNumber.From(666).Exp10().Exp10();
            var ee777 = BigNumber.From(777).Exp10().Exp10();
            var ee911 = BigNumber.From(911).Exp10().Exp10();
            var ee1000 = BigNumber.From(1000).Exp10().Exp10();
            var ee2000 = BigNumber.From(2000).Exp10().Exp10();
            var ee5000 = BigNumber.From(5000).Exp10().Exp10();
            var ee10000 = BigNumber.From(10000).Exp10().Exp10();
            var ee15000 = BigNumber.From(15000).Exp10().Exp10();
            var ee20000 = BigNumber.From(20000).Exp10().Exp10();
            // Category id 0. Entries up to ee4 use single-log progress, and entries from ee7 on
            // use double-log progress.
            var catMoney = new AchievementCategory(0, Localization.Get("AchievementCatMoney"));
            Add(90, catMoney, Localization.Get("AchievementTitle90"), Localization.Get("AchievementDesc90"), 1, () => canNextFunctionUpgradeBeBought(), nextFunctionUpgradeProgress);
            Add(0, catMoney, Localization.Get("AchievementTitle0"), Localization.Get("AchievementDesc0"), 1, () => function.Value >= ten, () => calcTargetProgress(ten));
            Add(1, catMoney, Localization.Get("AchievementTitle1"), Localization.Get("AchievementDesc1"), 1, () => function.Value >= e3, () => calcTargetProgress(e3));
            Add(2, catMoney, Localization.Get("AchievementTitle2"), Localization.Get("AchievementDesc2"), 1, () => function.Value >= e6, () => calcTargetProgress(e6));
            Add(3, catMoney, Localization.Get("AchievementTitle3"), Localization.Get("AchievementDesc3"), 1, () => function.Value >= e12, () => calcTargetProgress(e12));
            Add(4, catMoney, Localization.Get("AchievementTitle4"), Localization.Get("AchievementDesc4"), 1, () => function.Value >= ee4, () => calcTargetProgress(ee4));
            // From here on, the description is one shared format string filled with the target's
            // text. That text is display only, while the condition compares against the BigNumber
            // built above, so the two must be changed together.
            Add(5, catMoney, Localization.Get("AchievementTitle5"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee7"), 1, () => function.Value >= ee7, () => calcLogLogTargetProgress(ee7));
            Add(6, catMoney, Localization.Get("AchievementTitle6"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee10"), 1, () => function.Value >= ee10, () => calcLogLogTargetProgress(ee10));
            Add(7, catMoney, Localization.Get("AchievementTitle7"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee25"), 1, () => function.Value >= ee25, () => calcLogLogTargetProgress(ee25));
            Add(8, catMoney, Localization.Get("AchievementTitle8"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee50"), 5, () => function.Value >= ee50, () => calcLogLogTargetProgress(ee50));
            Add(9, catMoney, Localization.Get("AchievementTitle9"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee75"), 2, () => function.Value >= ee75, () => calcLogLogTargetProgress(ee75));
            Add(10, catMoney, Localization.Get("AchievementTitle10"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee100"), 3, () => function.Value >= ee100, () => calcLogLogTargetProgress(ee100));
            Add(11, catMoney, Localization.Get("AchievementTitle11"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee125"), 4, () => function.Value >= ee125, () => calcLogLogTargetProgress(ee125));
            Add(12, catMoney, Localization.Get("AchievementTitle12"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee150"), 2, () => function.Value >= ee150, () => calcLogLogTargetProgress(ee150));
            Add(13, catMoney, Localization.Get("AchievementTitle13"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee175"), 3, () => function.Value >= ee175, () => calcLogLogTargetProgress(ee175));
            Add(14, catMoney, Localization.Get("AchievementTitle14"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee195"), 5, () => function.Value >= ee195, () => calcLogLogTargetProgress(ee195));
            Add(62, catMoney, Localization.Get("AchievementTitle62"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee300"), 10, () => function.Value >= ee300, () => calcLogLogTargetProgress(ee300));
            Add(63, catMoney, Localization.Get("AchievementTitle63"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee500"), 10, () => function.Value >= ee500, () => calcLogLogTargetProgress(ee500));
            Add(64, catMoney, Localization.Get("AchievementTitle64"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee666"), 10, () => function.Value >= ee666, () => calcLogLogTargetProgress(ee666));
            Add(65, catMoney, Localization.Get("AchievementTitle65"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee777"), 10, () => function.Value >= ee777, () => calcLogLogTargetProgress(ee777));
            Add(66, catMoney, Localization.Get("AchievementTitle66"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee911"), 10, () => function.Value >= ee911, () => calcLogLogTargetProgress(ee911));
            Add(67, catMoney, Localization.Get("AchievementTitle67"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee1000"), 10, () => function.Value >= ee1000, () => calcLogLogTargetProgress(ee1000));
            Add(68, catMoney, Localization.Get("AchievementTitle68"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee2000"), 10, () => function.Value >= ee2000, () => calcLogLogTargetProgress(ee2000));
            // Ids 101 to 104 continue this category after ids used by other categories. Ids must
            // stay unique across every category, or Add breaks into the debugger.
            Add(101, catMoney, Localization.Get("AchievementTitle101"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee5000"), 10000, () => function.Value >= ee5000, () => calcLogLogTargetProgress(ee5000));
            Add(102, catMoney, Localization.Get("AchievementTitle102"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee10000"), 10000, () => function.Value >= ee10000, () => calcLogLogTargetProgress(ee10000));
            Add(103, catMoney, Localization.Get("AchievementTitle103"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee15000"), 10000, () => function.Value >= ee15000, () => calcLogLogTargetProgress(ee15000));
            Add(104, catMoney, Localization.Get("AchievementTitle104"), Localization.Format(Localization.Get("AchievementDescMoney"), "ee20000"), 10000, () => function.Value >= ee20000, () => calcLogLogTargetProgress(ee20000));

            // Taps Related
            var catTap = new AchievementCategory(1, Localization.Get("AchievementCatTap"));
            // Category id 1. Achievements 15 to 19 count equation taps alone.
            Add(15, catTap, Localization.Get("AchievementTitle15"), Localization.Get("AchievementDesc15"), 1, () => statistics.EquationTapCount >= 1, () => calcTapProgress(1));
            Add(16, catTap, Localization.Get("AchievementTitle16"), Localization.Get("AchievementDesc16"), 1, () => statistics.EquationTapCount >= 50, () => calcTapProgress(50));
            Add(17, catTap, Localization.Get("AchievementTitle17"), Localization.Get("AchievementDesc17"), 1, () => statistics.EquationTapCount >= 250, () => calcTapProgress(250));
            Add(18, catTap, Localization.Get("AchievementTitle18"), Localization.Get("AchievementDesc18"), 1, () => statistics.EquationTapCount >= 1000, () => calcTapProgress(1000));
            Add(19, catTap, Localization.Get("AchievementTitle19"), Localization.Get("AchievementDesc19"), 2, () => statistics.EquationTapCount >= 10000, () => calcTapProgress(10000));
            // Achievements 20 and 21 count taps plus ticks. For example, 60000 taps and 40000
            // ticks together reach the 100000 target.
            Add(20, catTap, Localization.Get("AchievementTitle20"), Localization.Get("AchievementDesc20"), 3, () => statistics.EquationTapCount + statistics.TickCount >= 100000, () => calcTapTickProgress(100000));
            Add(21, catTap, Localization.Get("AchievementTitle21"), Localization.Get("AchievementDesc21"), 5, () => statistics.EquationTapCount + statistics.TickCount >= 1000000, () => calcTapTickProgress(1000000));
            // Achievements 22 and 23 count taps made since the previous TryUnlock pass. With a
            // snapshot of 100 and a current count of 112, the difference of 12 unlocks 22 but not
            // 23. Progress is fixed at 0 because the window restarts every pass.
            Add(22, catTap, Localization.Get("AchievementTitle22"), Localization.Get("AchievementDesc22"), 1, () => statistics.EquationTapCount - _lastEquationTapCount >= 10, () => 0);
            Add(23, catTap, Localization.Get("AchievementTitle23"), Localization.Get("AchievementDesc23"), 2, () => statistics.EquationTapCount - _lastEquationTapCount >= 25, () => 0);

            // Prestige Related
            Func<int, double> calcPrestigeProgress = (target) => Math.Min(statistics.PrestigeCount / (double)target, 1);
            // Category id 2. Progress is PrestigeCount over the target, so 5 of 10 gives 0.5,
            // capped at 1 once the count passes the target.
            var catPrestige = new AchievementCategory(2, Localization.Get("AchievementCatPrestige"));
            Add(24, catPrestige, Localization.Get("AchievementTitle24"), Localization.Get("AchievementDesc24"), 1, () => statistics.PrestigeCount >= 1, () => calcPrestigeProgress(1));
            Add(25, catPrestige, Localization.Get("AchievementTitle25"), Localization.Get("AchievementDesc25"), 1, () => statistics.PrestigeCount >= 2, () => calcPrestigeProgress(2));
            Add(26, catPrestige, Localization.Get("AchievementTitle26"), Localization.Get("AchievementDesc26"), 1, () => statistics.PrestigeCount >= 10, () => calcPrestigeProgress(10));
            Add(27, catPrestige, Localization.Get("AchievementTitle27"), Localization.Get("AchievementDesc27"), 3, () => statistics.PrestigeCount >= 25, () => calcPrestigeProgress(25));
            Add(28, catPrestige, Localization.Get("AchievementTitle28"), Localization.Get("AchievementDesc28"), 1, () => statistics.PrestigeCount >= 50, () => calcPrestigeProgress(50));
            Add(29, catPrestige, Localization.Get("AchievementTitle29"), Localization.Get("AchievementDesc29"), 3, () => statistics.PrestigeCount >= 75, () => calcPrestigeProgress(75));
            Add(30, catPrestige, Localization.Get("AchievementTitle30"), Localization.Get("AchievementDesc30"), 5, () => statistics.PrestigeCount >= 100, () => calcPrestigeProgress(100));
            Add(69, catPrestige, Localization.Get("AchievementTitle69"), Localization.Get("AchievementDesc69"), 5, () => statistics.PrestigeCount >= 250, () => calcPrestigeProgress(250));

            // Supremacy Related
            Func<int, double> calcSupremacyProgress = (target) => Math.Min(statistics.SupremacyCount / (double)target, 1);
            // Category id 3, using the same count-over-target progress as prestige, applied to
            // SupremacyCount.
            var catSupremacy = new AchievementCategory(3, Localization.Get("AchievementCatSupremacy"));
            Add(55, catSupremacy, Localization.Get("AchievementTitle55"), Localization.Get("AchievementDesc55"), 10, () => statistics.SupremacyCount >= 1, () => calcSupremacyProgress(1));
            Add(56, catSupremacy, Localization.Get("AchievementTitle56"), Localization.Get("AchievementDesc56"), 20, () => statistics.SupremacyCount >= 2, () => calcSupremacyProgress(2));
            Add(57, catSupremacy, Localization.Get("AchievementTitle57"), Localization.Get("AchievementDesc57"), 100, () => statistics.SupremacyCount >= 5, () => calcSupremacyProgress(5));
            Add(76, catSupremacy, Localization.Get("AchievementTitle76"), Localization.Get("AchievementDesc76"), 100, () => statistics.SupremacyCount >= 10, () => calcSupremacyProgress(10));
            Add(77, catSupremacy, Localization.Get("AchievementTitle77"), Localization.Get("AchievementDesc77"), 100, () => statistics.SupremacyCount >= 25, () => calcSupremacyProgress(25));

            // Students Related
            Func<int, double> calcStudentProgress = (target) => Math.Min(students.Amount.ToDouble() / target, 1);
            // Student thresholds are BigNumbers for the conditions. Progress converts the amount
            // to double before dividing, so 10 students toward 25 gives 0.4.
            var student1 = BigNumber.From(1);
            var student25 = BigNumber.From(25);
            var student50 = BigNumber.From(50);
            var student75 = BigNumber.From(75);
            var student100 = BigNumber.From(100);
            // Category ids are not registered in numeric order: 9 and 10 here come before 11 and
            // 12, and those come before 4 to 8 further down.
            var catStudents = new AchievementCategory(9, Localization.Get("AchievementCatStudents"));
            Add(91, catStudents, Localization.Get("AchievementTitle91"), Localization.Get("AchievementDesc91"), 5000, () => students.Amount >= student1, () => calcStudentProgress(1));
            Add(92, catStudents, Localization.Get("AchievementTitle92"), Localization.Get("AchievementDesc92"), 10000, () => students.Amount >= student25, () => calcStudentProgress(25));
            Add(93, catStudents, Localization.Get("AchievementTitle93"), Localization.Get("AchievementDesc93"), 250000, () => students.Amount >= student50, () => calcStudentProgress(50));
            Add(94, catStudents, Localization.Get("AchievementTitle94"), Localization.Get("AchievementDesc94"), 500000, () => students.Amount >= student75, () => calcStudentProgress(75));
            Add(95, catStudents, Localization.Get("AchievementTitle95"), Localization.Get("AchievementDesc95"), 1000000, () => students.Amount >= student100, () => calcStudentProgress(100));

            // Graduation Related
            Func<int, double> calcGraduationProgress = (target) => Math.Min(statistics.GraduationCount / (double)target, 1);
            // Category id 10. Progress is GraduationCount over the target, for example 1 of 2
            // gives 0.5.
            var catGraduation = new AchievementCategory(10, Localization.Get("AchievementCatGraduation"));
            Add(96, catGraduation, Localization.Get("AchievementTitle96"), Localization.Get("AchievementDesc96"), 5000, () => statistics.GraduationCount >= 1, () => calcGraduationProgress(1));
            Add(97, catGraduation, Localization.Get("AchievementTitle97"), Localization.Get("AchievementDesc97"), 10000, () => statistics.GraduationCount >= 2, () => calcGraduationProgress(2));
            Add(98, catGraduation, Localization.Get("AchievementTitle98"), Localization.Get("AchievementDesc98"), 25000, () => statistics.GraduationCount >= 5, () => calcGraduationProgress(5));
            Add(99, catGraduation, Localization.Get("AchievementTitle99"), Localization.Get("AchievementDesc99"), 50000, () => statistics.GraduationCount >= 10, () => calcGraduationProgress(10));
            Add(100, catGraduation, Localization.Get("AchievementTitle100"), Localization.Get("AchievementDesc100"), 100000, () => statistics.GraduationCount >= 20, () => calcGraduationProgress(20));

            // Theory Related
            var catTheories = new AchievementCategory(11, Localization.Get("AchievementCatTheories"));
            // Each of ids 105 to 112 unlocks while the active theory has the matching id, 0 to 7.
            // A null active theory fails the check through the short-circuiting &&, and progress
            // stays 0.
            Add(105, catTheories, Localization.Get("AchievementTitle105"), Localization.Get("AchievementDesc105"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 0, () => 0);
            Add(106, catTheories, Localization.Get("AchievementTitle106"), Localization.Get("AchievementDesc106"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 1, () => 0);
            Add(107, catTheories, Localization.Get("AchievementTitle107"), Localization.Get("AchievementDesc107"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 2, () => 0);
            Add(108, catTheories, Localization.Get("AchievementTitle108"), Localization.Get("AchievementDesc108"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 3, () => 0);
            Add(109, catTheories, Localization.Get("AchievementTitle109"), Localization.Get("AchievementDesc109"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 4, () => 0);
            Add(110, catTheories, Localization.Get("AchievementTitle110"), Localization.Get("AchievementDesc110"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 5, () => 0);
            Add(111, catTheories, Localization.Get("AchievementTitle111"), Localization.Get("AchievementDesc111"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 6, () => 0);
            Add(112, catTheories, Localization.Get("AchievementTitle112"), Localization.Get("AchievementDesc112"), 100000, () => theories.ActiveTheory != null && theories.ActiveTheory.Id == 7, () => 0);

            // Custom Theory Related
            var e10 = BigNumber.From(10).Exp10();
            // e10, e25 and e50 are plain powers of ten, used here as tau targets.
            var e25 = BigNumber.From(25).Exp10();
            var e50 = BigNumber.From(50).Exp10();
            // Tau progress is 0 unless the active custom theory is official. Otherwise it is log10
            // of tau, with tau floored at one so the log is at least 0, divided by the target
            // exponent. For example, tau 1e5 toward target 10 gives 0.5.
            Func<double, double> calcCustomTheoryTauTarget = (target) =>
            {
                // The null-conditional with ?? false treats a missing custom theory the same as an
                // unofficial one.
                if (!(customTheories.ActiveCustomTheory?.IsOfficial ?? false))
                {
                    return 0;
                }

                return Math.Min(customTheories.ActiveTheory.Tau.Max(BigNumber.One).Log10().ToDouble() / target, 1);
            };
            // Category id 12 takes its title from the custom theory popup key, not from an
            // achievement category key.
            var catCustomTheory = new AchievementCategory(12, Localization.Get("CustomTheoryPopupTitle"));
            // Achievement 124 unlocks simply by having an official custom theory active, and it
            // has no progress.
            Add(124, catCustomTheory, Localization.Get("AchievementTitle124"), Localization.Get("AchievementDesc124"), 1000000, () => customTheories.ActiveCustomTheory?.IsOfficial ?? false, () => 0);
            // The && reads tau only once the theory is confirmed official. Achievements 125 to 127
            // share the description key AchievementDesc125 and differ only in the text filled into
            // it.
            Add(125, catCustomTheory, Localization.Get("AchievementTitle125"), Localization.Format(Localization.Get("AchievementDesc125"), "1e10τ"), 1000000, () => (customTheories.ActiveCustomTheory?.IsOfficial ?? false) && customTheories.ActiveTheory.Tau >= e10, () => calcCustomTheoryTauTarget(10));
            Add(126, catCustomTheory, Localization.Get("AchievementTitle126"), Localization.Format(Localization.Get("AchievementDesc125"), "1e25τ"), 1000000, () => (customTheories.ActiveCustomTheory?.IsOfficial ?? false) && customTheories.ActiveTheory.Tau >= e25, () => calcCustomTheoryTauTarget(25));
            Add(127, catCustomTheory, Localization.Get("AchievementTitle127"), Localization.Format(Localization.Get("AchievementDesc125"), "1e50τ"), 1000000, () => (customTheories.ActiveCustomTheory?.IsOfficial ?? false) && customTheories.ActiveTheory.Tau >= e50, () => calcCustomTheoryTauTarget(50));

            // Reward Related
            Func<int, double> calcAdWatchedTarget = (target) => Math.Min(statistics.AdWatchedCount / (double)target, 1);
            // Stack progress is the stack count over the target, so 1 of 2 gives 0.5.
            Func<int, double> calcStackCountTarget = (target) => Math.Min(rewards.GetStackCount() / (double)target, 1);
            var catRewards = new AchievementCategory(4, Localization.Get("AchievementCatRewards"));
            // Buying ad removal satisfies every reward condition at once, whatever the counters
            // show.
            Add(31, catRewards, Localization.Get("AchievementTitle31"), Localization.Get("AchievementDesc31"), 1, () => statistics.AdWatchedCount >= 1 || session.RemoveAdsPurchased, () => calcAdWatchedTarget(1));
            Add(32, catRewards, Localization.Get("AchievementTitle32"), Localization.Get("AchievementDesc32"), 1, () => statistics.AdWatchedCount >= 5 || session.RemoveAdsPurchased, () => calcAdWatchedTarget(5));
            // Achievements 33 to 36 and 39 use literal text and no progress function. The returned
            // Achievement is marked inactive right after registration, but these still hold their
            // ids and stay in the list.
            Add(33, catRewards, "Thanks For The Support", "Get your 10th reward.", 1, () => statistics.AdWatchedCount >= 10 || session.RemoveAdsPurchased, null).IsActive = false;
            Add(34, catRewards, "Infomercials", "Get your 20th reward.", 2, () => statistics.AdWatchedCount >= 20 || session.RemoveAdsPurchased, null).IsActive = false;
            Add(35, catRewards, "Ceremony", "Get your 75th reward.", 3, () => statistics.AdWatchedCount >= 75 || session.RemoveAdsPurchased, null).IsActive = false;
            Add(36, catRewards, "Nobel Prize", "Get your 100th reward.", 5, () => statistics.AdWatchedCount >= 100 || session.RemoveAdsPurchased, null).IsActive = false;
            // Achievements 37 and 38 read the current stack count from rewards, not a statistics
            // counter.
            Add(37, catRewards, Localization.Get("AchievementTitle37"), Localization.Get("AchievementDesc37"), 1, () => rewards.GetStackCount() >= 2 || session.RemoveAdsPurchased, () => calcStackCountTarget(2));
            Add(38, catRewards, Localization.Get("AchievementTitle38"), Localization.Get("AchievementDesc38"), 2, () => rewards.GetStackCount() >= 5 || session.RemoveAdsPurchased, () => calcStackCountTarget(5));
            Add(39, catRewards, "Merry Christmas", "Stack 10 Rewards.", 3, () => rewards.GetStackCount() >= 10 || session.RemoveAdsPurchased, null).IsActive = false;

            // Play Time Related
            Func<int, double> calcPlayTimeTarget = (target) => Math.Min(statistics.RealElapsedOnlineTime / target, 1);
            // Category id 5. Progress divides online time by the target and caps it at 1, so the
            // thresholds below must match the condition values.
            var catPlayTime = new AchievementCategory(5, Localization.Get("AchievementCatPlayTime"));
            Add(40, catPlayTime, Localization.Get("AchievementTitle40"), Localization.Get("AchievementDesc40"), 1, () => statistics.RealElapsedOnlineTime >= 600, () => calcPlayTimeTarget(600));
            Add(41, catPlayTime, Localization.Get("AchievementTitle41"), Localization.Get("AchievementDesc41"), 1, () => statistics.RealElapsedOnlineTime >= 1800, () => calcPlayTimeTarget(1800));
            Add(42, catPlayTime, Localization.Get("AchievementTitle42"), Localization.Get("AchievementDesc42"), 2, () => statistics.RealElapsedOnlineTime >= 3600, () => calcPlayTimeTarget(3600));
            Add(43, catPlayTime, Localization.Get("AchievementTitle43"), Localization.Get("AchievementDesc43"), 1, () => statistics.RealElapsedOnlineTime >= 7200, () => calcPlayTimeTarget(7200));
            Add(44, catPlayTime, Localization.Get("AchievementTitle44"), Localization.Get("AchievementDesc44"), 1, () => statistics.RealElapsedOnlineTime >= 18000, () => calcPlayTimeTarget(18000));
            Add(45, catPlayTime, Localization.Get("AchievementTitle45"), Localization.Get("AchievementDesc45"), 2, () => statistics.RealElapsedOnlineTime >= 36000, () => calcPlayTimeTarget(36000));
            Add(46, catPlayTime, Localization.Get("AchievementTitle46"), Localization.Get("AchievementDesc46"), 3, () => statistics.RealElapsedOnlineTime >= 72000, () => calcPlayTimeTarget(72000));
            Add(70, catPlayTime, Localization.Get("AchievementTitle70"), Localization.Get("AchievementDesc70"), 10, () => statistics.RealElapsedOnlineTime >= 144000, () => calcPlayTimeTarget(144000));

            // Star Related
            Func<long, double> calcTapTarget = (target) => stars.TapAmount.Min(BigNumber.From(target)).ToDouble() / target;
            // The star helpers clamp the BigNumber to the target before converting to double. The
            // converted value is therefore never above the target. For example, 3 tapped stars
            // toward 5 gives 0.6.
            Func<long, double> calcStarTarget = (target) => stars.Amount.Min(BigNumber.From(target)).ToDouble() / target;
            Func<long, double> calcTotalUsedStarTarget = (target) => stars.TotalUsedAmount.Min(BigNumber.From(target)).ToDouble() / target;
            // These star thresholds are shared by the star and minigame categories below.
            var star1 = BigNumber.From(1);
            var star2 = BigNumber.From(2);
            var star5 = BigNumber.From(5);
            var star10 = BigNumber.From(10);
            var star50 = BigNumber.From(50);
            var star100 = BigNumber.From(100);
            var star200 = BigNumber.From(200);
            var star500 = BigNumber.From(500);
            var star1000 = BigNumber.From(1000);
            var star5000 = BigNumber.From(5000);
            var star10000 = BigNumber.From(10000);
            var star20000 = BigNumber.From(20000);
            var star100000 = BigNumber.From(100000);
            // Category id 6 has three groups: tapped stars (47 to 50), amount held (51 and 71 to
            // 73), and total used (52 to 54, 74 and 75).
            var catStars = new AchievementCategory(6, Localization.Get("AchievementCatStars"));
            Add(47, catStars, Localization.Get("AchievementTitle47"), Localization.Get("AchievementDesc47"), 1, () => stars.TapAmount >= star1, () => calcTapTarget(1));
            Add(48, catStars, Localization.Get("AchievementTitle48"), Localization.Get("AchievementDesc48"), 1, () => stars.TapAmount >= star2, () => calcTapTarget(2));
            Add(49, catStars, Localization.Get("AchievementTitle49"), Localization.Get("AchievementDesc49"), 2, () => stars.TapAmount >= star5, () => calcTapTarget(5));
            Add(50, catStars, Localization.Get("AchievementTitle50"), Localization.Get("AchievementDesc50"), 2, () => stars.TapAmount >= star10, () => calcTapTarget(10));
            Add(51, catStars, Localization.Get("AchievementTitle51"), Localization.Get("AchievementDesc51"), 3, () => stars.Amount >= star50, () => calcStarTarget(50));
            Add(71, catStars, Localization.Get("AchievementTitle71"), Localization.Get("AchievementDesc71"), 10, () => stars.Amount >= star1000, () => calcStarTarget(1000));
            Add(72, catStars, Localization.Get("AchievementTitle72"), Localization.Get("AchievementDesc72"), 50, () => stars.Amount >= star10000, () => calcStarTarget(10000));
            Add(73, catStars, Localization.Get("AchievementTitle73"), Localization.Get("AchievementDesc73"), 500, () => stars.Amount >= star100000, () => calcStarTarget(100000));
            Add(52, catStars, Localization.Get("AchievementTitle52"), Localization.Get("AchievementDesc52"), 1, () => stars.TotalUsedAmount >= star1, () => calcTotalUsedStarTarget(1));
            Add(53, catStars, Localization.Get("AchievementTitle53"), Localization.Get("AchievementDesc53"), 1, () => stars.TotalUsedAmount >= star100, () => calcTotalUsedStarTarget(100));
            Add(54, catStars, Localization.Get("AchievementTitle54"), Localization.Get("AchievementDesc54"), 2, () => stars.TotalUsedAmount >= star500, () => calcTotalUsedStarTarget(500));
            Add(74, catStars, Localization.Get("AchievementTitle74"), Localization.Get("AchievementDesc74"), 30, () => stars.TotalUsedAmount >= star5000, () => calcTotalUsedStarTarget(5000));
            Add(75, catStars, Localization.Get("AchievementTitle75"), Localization.Get("AchievementDesc75"), 50, () => stars.TotalUsedAmount >= star20000, () => calcTotalUsedStarTarget(20000));

            // Minigame Related
            Func<long, double> calcSkipMinigameTarget = (target) => stars.MinigameAmount.Min(BigNumber.From(target)).ToDouble() / target;
            var catMinigame = new AchievementCategory(7, Localization.Get("AchievementCatMinigames"));
            // Category id 7 first counts MinigameAmount against the shared star thresholds, using
            // the same clamp-then-divide progress.
            Add(58, catMinigame, Localization.Get("AchievementTitle58"), Localization.Get("AchievementDesc58"), 1, () => stars.MinigameAmount >= star1, () => calcSkipMinigameTarget(1));
            Add(59, catMinigame, Localization.Get("AchievementTitle59"), Localization.Get("AchievementDesc59"), 2, () => stars.MinigameAmount >= star5, () => calcSkipMinigameTarget(5));
            Add(60, catMinigame, Localization.Get("AchievementTitle60"), Localization.Get("AchievementDesc60"), 5, () => stars.MinigameAmount >= star50, () => calcSkipMinigameTarget(50));
            Add(61, catMinigame, Localization.Get("AchievementTitle61"), Localization.Get("AchievementDesc61"), 8, () => stars.MinigameAmount >= star200, () => calcSkipMinigameTarget(200));
            // Each of these unlocks once GetBestTime returns non-null for the given size of that
            // minigame. Progress is always 0.
            Add(114, catMinigame, Localization.Get("AchievementTitle114"), Localization.Get("AchievementDesc114"), 1, () => minigames.Fifteen.GetBestTime(minigames.Fifteen.EasySize) != null, () => 0);
            Add(115, catMinigame, Localization.Get("AchievementTitle115"), Localization.Get("AchievementDesc115"), 3, () => minigames.Fifteen.GetBestTime(minigames.Fifteen.MediumSize) != null, () => 0);
            Add(116, catMinigame, Localization.Get("AchievementTitle116"), Localization.Get("AchievementDesc116"), 6, () => minigames.Fifteen.GetBestTime(minigames.Fifteen.HardSize) != null, () => 0);
            Add(117, catMinigame, Localization.Get("AchievementTitle117"), Localization.Get("AchievementDesc117"), 2, () => minigames.Torus.GetBestTime(minigames.Torus.EasySize) != null, () => 0);
            Add(118, catMinigame, Localization.Get("AchievementTitle118"), Localization.Get("AchievementDesc118"), 6, () => minigames.Torus.GetBestTime(minigames.Torus.MediumSize) != null, () => 0);
            Add(119, catMinigame, Localization.Get("AchievementTitle119"), Localization.Get("AchievementDesc119"), 12, () => minigames.Torus.GetBestTime(minigames.Torus.HardSize) != null, () => 0);
            Add(120, catMinigame, Localization.Get("AchievementTitle120"), Localization.Get("AchievementDesc120"), 10, () => minigames.Arrow.GetBestTime(minigames.Arrow.EasySize) != null, () => 0);
            Add(121, catMinigame, Localization.Get("AchievementTitle121"), Localization.Get("AchievementDesc121"), 25, () => minigames.Arrow.GetBestTime(minigames.Arrow.MediumSize) != null, () => 0);
            Add(122, catMinigame, Localization.Get("AchievementTitle122"), Localization.Get("AchievementDesc122"), 75, () => minigames.Arrow.GetBestTime(minigames.Arrow.HardSize) != null, () => 0);
            Add(123, catMinigame, Localization.Get("AchievementTitle123"), Localization.Get("AchievementDesc123"), 125, () => minigames.Arrow.GetBestTime(minigames.Arrow.ExpertSize) != null, () => 0);

            // Secret Achievements
            var twoPointFive = BigNumber.From(2.5);
            // Category id 8. Secret achievements have no progress function and carry a hint
            // string.
            var catSecret = new AchievementCategory(8, Localization.Get("AchievementCatSecret"));
            AddSecret(78, catSecret, Localization.Get("AchievementTitle78"), Localization.Get("AchievementDesc78"), Localization.Get("AchievementHint78"), 1, () => options.Theme == Options.ThemeDark);
            AddSecret(79, catSecret, Localization.Get("AchievementTitle79"), Localization.Get("AchievementDesc79"), Localization.Get("AchievementHint79"), 5, () => FlagAutoPrestigeRatioLessThanOne);
            // Unlocks once the acceleration multiplier reaches 2.5 or more.
            AddSecret(80, catSecret, Localization.Get("AchievementTitle80"), Localization.Get("AchievementDesc80"), Localization.Get("AchievementHint80"), 5, () => time.AccelerationMultiplier >= twoPointFive);
            AddSecret(81, catSecret, Localization.Get("AchievementTitle81"), Localization.Get("AchievementDesc81"), Localization.Get("AchievementHint81"), 5, () => FlagOpenPrivacyPolicy);
            AddSecret(82, catSecret, Localization.Get("AchievementTitle82"), Localization.Get("AchievementDesc82"), Localization.Get("AchievementHint82"), 5, () => FlagOpenPrefaceAfterDoctoralThesis);
            // Achievement 83 counts equation taps alone against 100000, unlike achievement 20,
            // which adds ticks to reach the same number.
            AddSecret(83, catSecret, Localization.Get("AchievementTitle83"), Localization.Get("AchievementDesc83"), Localization.Get("AchievementHint83"), 5, () => statistics.EquationTapCount >= 100000);
            AddSecret(84, catSecret, Localization.Get("AchievementTitle84"), Localization.Get("AchievementDesc84"), Localization.Get("AchievementHint84"), 5, () => FlagWhyAreYouDoingThis);
            AddSecret(85, catSecret, Localization.Get("AchievementTitle85"), Localization.Get("AchievementDesc85"), Localization.Get("AchievementHint85"), 5, () => FlagOneHandedPuzzler);
            AddSecret(86, catSecret, Localization.Get("AchievementTitle86"), Localization.Get("AchievementDesc86"), Localization.Get("AchievementHint86"), 5, () => FlagHoldNotTap);
            AddSecret(87, catSecret, Localization.Get("AchievementTitle87"), Localization.Get("AchievementDesc87"), Localization.Get("AchievementHint87"), 5, () => FlagInitialRelease);
            AddSecret(88, catSecret, Localization.Get("AchievementTitle88"), Localization.Get("AchievementDesc88"), Localization.Get("AchievementHint88"), 5, () => FlagThisIsSparta);
            AddSecret(89, catSecret, Localization.Get("AchievementTitle89"), Localization.Get("AchievementDesc89"), Localization.Get("AchievementHint89"), 5, () => FlagHesitation);
            AddSecret(113, catSecret, Localization.Get("AchievementTitle113"), Localization.Get("AchievementDesc113"), Localization.Get("AchievementHint113"), 5, () => FlagTopSecret);
        }

        /// <summary>
        /// Runs every achievement's own unlock check in list order, including the inactive ones.
        /// </summary>
        public void TryUnlock()
        {
            // The snapshot update after this loop must stay after it. Moving it first would make
            // the tap difference zero, and achievements 22 and 23 could never unlock.
            foreach (var achievement in AchievementList)
            {
                if (achievement.TryUnlock())
                {
                    // Handlers run inside the loop, before the snapshot is refreshed, and in list
                    // order when several unlock in one pass.
                    AchievementUnlocked?.Invoke(achievement);
                }
            }

            // Update Last EquationTapCount
            _lastEquationTapCount = _statistics.EquationTapCount;
        }

        /// <summary>
        /// Counts every unlocked entry in the list, including those marked inactive.
        /// </summary>
        public int GetUnlockedCount()
        {
            return AchievementList.Count(a => a.IsUnlocked);
        }

        public void PostDeserialization()
        {
            // Realigns the snapshot with the tap count currently in statistics. Otherwise a count
            // restored after construction would be measured as taps made since the last pass and
            // could unlock 22 or 23.
            _lastEquationTapCount = _statistics.EquationTapCount;
        }

        /// <summary>
        /// Forwards the reset type to every achievement, which decides for itself what to clear.
        /// </summary>
        public void Reset(ResetType resetType)
        {
            foreach (var achievement in AchievementList)
            {
                achievement.Reset(resetType);
            }

            // Only FullReset clears the flags and zeroes the snapshot. Other reset types leave
            // both untouched.
            if (resetType == ResetType.FullReset)
            {
                FlagWhyAreYouDoingThis = false;
                FlagAutoPrestigeRatioLessThanOne = false;
                FlagOpenPrivacyPolicy = false;
                FlagOpenPrefaceAfterDoctoralThesis = false;
                FlagOneHandedPuzzler = false;
                FlagHoldNotTap = false;
                FlagInitialRelease = false;
                FlagThisIsSparta = false;
                FlagHesitation = false;
                FlagTopSecret = false;
                // After a full reset, the next TryUnlock measures the tap difference from zero.
                _lastEquationTapCount = 0;
            }
        }

        /// <summary>
        /// Registers one achievement and returns it, so the caller can adjust properties such as
        /// IsActive. getProgress may be null, as it is for the inactive reward entries.
        /// </summary>
        private Achievement Add(int id, AchievementCategory category, string name, string description, int stars, Func<bool> canBeUnlocked, Func<double> getProgress = null)
        {
            // A repeated id triggers a debugger break, but registration still continues after it.
            if (_ids.Contains(id))
            {
                Debugger.Break();
            }

            // Adding an id that is already present leaves the set unchanged. A duplicate entry
            // would still be appended to the list below.
            _ids.Add(id);
            var result = new Achievement(id, category, name, description, stars, canBeUnlocked);
            result.GetProgress = getProgress;
            AchievementList.Add(result);
            return result;
        }

        /// <summary>
        /// Registers through Add without a progress function, so GetProgress stays null. It then
        /// marks the entry secret and attaches its hint.
        /// </summary>
        private Achievement AddSecret(int id, AchievementCategory category, string name, string description, string hint, int stars, Func<bool> canBeUnlocked)
        {
            var result = Add(id, category, name, description, stars, canBeUnlocked);
            result.IsSecret = true;
            result.Hint = hint;
            return result;
        }
    }
}
