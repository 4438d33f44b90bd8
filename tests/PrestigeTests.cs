/*
 * Runs each reset layer through Prestige.Perform on a full App and checks which currencies,
 * counters and levels survive it. The constructor gives every test the same start: ten tapped
 * stars and five bought levels of the first variable. Each test can then show that stars outlast
 * all three layers while variable levels fall to zero. A test sets the state before the reset,
 * performs one reset and compares the result with values worked out from that state.
 */
using System;
using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    /// <summary>
    /// The three reset layers through Prestige.Perform, on the object graph App builds.
    /// </summary>
    public class PrestigeTests : IDisposable
    {
        private readonly App _app;

        public PrestigeTests()
        {
            Localization.CreateLanguages();
            _app = new App();
            _app.Stars.TapAmount = BigNumber.From(10);
            _app.Variables.VariableList[0].BoughtLevel = 5;
        }

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Builds 10^(10^exponent) as a BigNumber, because such values are far past double range.
        /// For example, EE(250) has a log10 of 10^250.
        /// </summary>
        private static BigNumber EE(double exponent) => BigNumber.From(exponent).Exp10().Exp10();

        [Fact]
        public void PrestigeTradesTheFunctionForBAndMu()
        {
            _app.Function.CumulativeValue = BigNumber.From(1e50);
            _app.PrestigeCurrency.Supremacy = BigNumber.From(3);
            _app.Students.Amount = BigNumber.From(5);
            // Read before Perform, which sets CumulativeValue back to one as asserted below, so
            // the expected B comes from the state before the reset.
            var nextB = _app.Prestige.GetNextB();

            _app.Prestige.Perform(ResetType.Prestige);

            Assert.Equal(nextB, _app.Function.B);
            // A cumulative value of 1e50 leaves mu at 50, the exponent of that value.
            Assert.Equal(50.0, _app.PrestigeCurrency.Prestige.ToDouble(), 9);
            Assert.Equal(BigNumber.One, _app.Function.CumulativeValue);
            Assert.Equal(0, _app.Variables.VariableList[0].Level);
            Assert.Equal(1, _app.Statistics.PrestigeCount);
            // Supremacy, students and stars are left as they were set, so Prestige does not touch
            // the layers above it.
            Assert.Equal(3.0, _app.PrestigeCurrency.Supremacy.ToDouble(), 9);
            Assert.Equal(5.0, _app.Students.Amount.ToDouble(), 9);
            Assert.Equal(10.0, _app.Stars.Amount.ToDouble(), 9);
        }

        [Fact]
        public void SupremacyTradesBAndMuForPsiAndRaisesTheCapOnceReached()
        {
            _app.Function.B = BigNumber.From(5);
            _app.PrestigeCurrency.Prestige = BigNumber.From(100);
            _app.PrestigeCurrency.Supremacy = BigNumber.One;
            _app.Statistics.PrestigeCount = 2;
            // Past the first infinity: psi grows by 2^(250/25 - 1) - 1/2.
            _app.Function.CumulativeValue = EE(250);

            _app.Prestige.Perform(ResetType.Supremacy);

            // Psi starts at 1 and gains 2^(10 - 1) - 0.5 = 511.5, giving 512.5.
            Assert.Equal(512.5, _app.PrestigeCurrency.Supremacy.ToDouble(), 6);
            Assert.True(_app.PrestigeCurrency.Prestige.IsZero);
            Assert.Equal(Function.DefaultB, _app.Function.B);
            Assert.Equal(1, _app.Statistics.SupremacyCount);
            // PrestigeCount keeps its value through a supremacy; only SupremacyCount goes up.
            Assert.Equal(2, _app.Statistics.PrestigeCount);
            // Reaching EE(250) moves the cap from the first infinity to the second.
            Assert.Equal(Prestige.SecondInfinity, _app.Prestige.Infinity);
            Assert.Equal(10.0, _app.Stars.Amount.ToDouble(), 9);
        }

        [Fact]
        public void GraduationTradesEverythingButStarsAndResearchesForStudents()
        {
            _app.Students.Amount = BigNumber.From(20);
            _app.Buyer.Buy(_app.Researches.TheoriesResearch, 1);
            _app.PrestigeCurrency.Prestige = BigNumber.From(100);
            _app.PrestigeCurrency.Supremacy = BigNumber.From(7);
            _app.Statistics.PrestigeCount = 2;
            // (6000 - 1000) / 200 = 25 students in all, 5 more than the 20 held.
            _app.Function.CumulativeValue = EE(6000);

            _app.Prestige.Perform(ResetType.Graduation);

            Assert.Equal(25.0, _app.Students.Amount.ToDouble(), 9);
            // The bought research and the theory it unlocks outlast graduation, while both
            // prestige currencies fall to zero.
            Assert.Equal(1, _app.Researches.TheoriesResearch.Level);
            Assert.True(_app.Theories.TheoryList[0].IsUnlocked);
            Assert.True(_app.PrestigeCurrency.Prestige.IsZero);
            Assert.True(_app.PrestigeCurrency.Supremacy.IsZero);
            Assert.Equal(1, _app.Statistics.GraduationCount);
            Assert.Equal(2, _app.Statistics.PrestigeCount);
            Assert.Equal(10.0, _app.Stars.Amount.ToDouble(), 9);
        }
    }
}
