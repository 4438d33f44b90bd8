using System;
using System.Collections.Generic;

namespace ExponentialIdle
{
	/// <summary>
	/// The chapters of the story, told in the order of their ids as the game opens up. Each one
	/// unlocks once its condition holds, and ChapterUnlocked announces it. Some parts of the game
	/// open with a named chapter: students and φ with SuccessfulCareer, custom theories and the
	/// fourth infinity with QEDChapter.
	/// </summary>
	public class Story
	{
		public List<StoryChapter> ChapterList { get; } = new List<StoryChapter>();
		public Action<StoryChapter> ChapterUnlocked;

		public StoryChapter Preface { get; private set; }
		public StoryChapter DoctoralThesis { get; private set; }
		public StoryChapter SuccessfulCareer { get; private set; }
		public StoryChapter QEDChapter { get; private set; }

		/// <summary>
		/// Ids 0, 2, 6, 11, 16 and 22 are followed by the instructions on the intro, prestige,
		/// supremacy, students, theories and the final words.
		/// </summary>
		public void CreateChapters(
			CustomTheories customTheories,
			Function function,
			Prestige prestige,
			Researches researches,
			Statistics statistics,
			Theories theories,
			Upgrades upgrades,
			Variables variables)
		{
			var ee10 = BigNumber.From(1e10).Exp10();
			var ee100 = BigNumber.From(1e100).Exp10();
			var twenty = BigNumber.Twenty;
			var e100 = BigNumber.From(100).Exp10();

			Preface = Add(0, () => true);
			// The upgrade bought with f that adds s to the equation.
			Add(1, () => variables.VariableList[3].IsAvailable);
			Add(2, () => prestige.IsAvailable() || statistics.PrestigeCount > 0);
			Add(3, () => upgrades.PrestigeUpgradeList.Exists(upgrade => upgrade.Level > 0));
			Add(4, () => function.Value >= ee10);
			Add(5, () => statistics.PrestigeCount >= 25);
			// The same test as the supremacy button: dψ pays for the cheapest supremacy upgrade.
			Add(6, () =>
			{
				var cheapest = upgrades.GetCheapestLevel1SupremacyUpgrade();
				return statistics.SupremacyCount > 0 || (cheapest != null && prestige.GetDeltaPsi() >= cheapest.CostModel.GetCost(0));
			});
			Add(7, () => function.ActiveLayerCount > 0);
			Add(8, () => function.Value >= ee100);
			Add(9, () => function.Value >= Prestige.FirstInfinity);
			// The first infinity is behind once a supremacy at the cap has raised it.
			DoctoralThesis = Add(10, () => prestige.Infinity >= Prestige.SecondInfinity);
			// Graduation pays students from the second infinity on.
			SuccessfulCareer = Add(11, () => statistics.LifetimeCumulativeFunctionValue >= Prestige.SecondInfinity);
			Add(12, () => statistics.GraduationCount > 0);
			Add(13, () => researches.ResearchList.Exists(research => research.Level > 0));
			Add(14, () => prestige.Infinity >= Prestige.ThirdInfinity);
			// Twenty students, counting those of the next graduation, buy the first theory.
			Add(15, () => prestige.GetNextStudents() >= twenty);
			Add(16, () => researches.IsTheoryAvailable);
			Add(17, () => theories.TheoryList.Exists(theory => theory.LastPublication > BigNumber.Zero));
			// τ of the theories and of the official custom theories, as the summary bar shows it.
			Add(18, () => theories.ComposeAllTau() * customTheories.ComposeAllTau() >= e100);
			Add(19, () => researches.MaxUnlockedTheories >= 8);
			Add(20, () => function.Value >= Prestige.ThirdInfinity);
			Add(21, () => researches.MaxUnlockedTheories >= 9);
			QEDChapter = Add(22, () => theories.TheoryConvergenceTest.IsCompleted);
		}

		/// <summary>
		/// Announces each chapter on the call that unlocks it, in the order of the list.
		/// </summary>
		public void TryUnlock()
		{
			foreach (var chapter in ChapterList)
			{
				if (chapter.TryUnlock())
				{
					ChapterUnlocked?.Invoke(chapter);
				}
			}
		}

		/// <summary>
		/// Tells an unlocked chapter again, as if it had just been unlocked.
		/// </summary>
		public void TriggerChapter(StoryChapter chapter)
		{
			ChapterUnlocked?.Invoke(chapter);
		}

		/// <summary>
		/// Only a full reset locks the chapters again.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				foreach (var chapter in ChapterList)
				{
					chapter.IsUnlocked = false;
				}
			}
		}

		/// <summary>
		/// The texts are StoryChapter{id}Title and the lines StoryChapter{id}Line1, Line2, … up to
		/// the first missing key.
		/// </summary>
		private StoryChapter Add(int id, Func<bool> canBeUnlocked)
		{
			var prefix = "StoryChapter" + id;
			var lines = new List<string>();
			for (var n = 1; ; n++)
			{
				var key = prefix + "Line" + n;
				var line = Localization.Get(key);
				if (line == key)
				{
					break;
				}
				lines.Add(line);
			}

			var chapter = new StoryChapter(id, Localization.Get(prefix + "Title"), lines, canBeUnlocked);
			ChapterList.Add(chapter);
			return chapter;
		}
	}
}
