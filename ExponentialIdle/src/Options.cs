/*
 * Holds the player's display, sound and puzzle settings as one bindable object. Theme, the two
 * sound flags and OfflineProgressMode go through SetField from the base class, while all other
 * settings are plain auto-properties that bypass it. Themes lists the selectable theme names.
 * Reset is called with each reset type but changes only OfflineProgressMode, and only on a full
 * reset, so every other setting survives prestige, supremacy and graduation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace ExponentialIdle
{
	public class Options : NotifyPropertyChangedBase
	{
		public enum GraphQualities
		{
			Low,
			Medium,
			High
		}

		public enum UISizes { Small, Medium, Large }

		public enum AchievementSortingModes
		{
			Category,
			LastUnlocked,
			Locked
		}

		public enum FifteenGameColorModes { Monochrome, Grayscale, Fringe }
		public enum TorusGameColorModes { Monochrome, Grayscale, Insertion }
		public enum ArrowGameColorModes { Monochrome, Grayscale }

		public enum ArrowGameDisplayModes { Arrows, Numbers }

		public enum PuzzleHoverControlModes { Enabled, Disabled }

		public enum PuzzleFreeControlModes { Enabled, Disabled }

		public enum PuzzleAnimationModes { Enabled, Disabled }

		public enum PuzzleRestartModes { Enabled, Disabled }

		public enum AccelerationButtonPlacements { Bottom, Top }

		public enum OfflineProgressModes { Enabled, Disabled }

		public static string ThemeStandard = "Standard";
		public static string ThemeDark = "Dark";
		public static string ThemeLight = "Light";

		/// <summary>
		/// Static initializers run in source order, so the three theme strings above are already
		/// set when CreateThemeList runs; placing this line above them would fill the list with
		/// nulls.
		/// </summary>
		public static List<string> Themes = CreateThemeList();

		private static List<string> CreateThemeList()
		{
			return new List<string>
			{
				ThemeStandard,
				ThemeDark,
				ThemeLight
			};
		}

		public string Theme 
		{ 
			get => _theme;
			set => SetField(ref _theme, value);
		}

		public bool IsSoundEnabled
		{
			get => _isSoundEnabled;
			set => SetField(ref _isSoundEnabled, value);
		}

		public bool IsMusicEnabled
		{
			get => _isMusicEnabled;
			set => SetField(ref _isMusicEnabled, value);
		}

		/// <summary>
		/// GraphQuality and UISize start at Medium and Large; the other enum settings without an
		/// initializer start at their first member, such as Category sorting and Monochrome colors.
		/// </summary>
		public GraphQualities GraphQuality { get; set; } = GraphQualities.Medium;

		public AchievementSortingModes AchievementSortingMode { get; set; }

		public FifteenGameColorModes FifteenGameColorMode { get; set; }

		public TorusGameColorModes TorusGameColorMode { get; set; }

		public ArrowGameColorModes ArrowGameColorMode { get; set; }
		public ArrowGameDisplayModes ArrowGameDisplayMode { get; set; }

		public PuzzleHoverControlModes FifteenGameHoverMode { get; set; }

		public PuzzleFreeControlModes TorusFreeControlMode { get; set; } = PuzzleFreeControlModes.Disabled;

		public PuzzleAnimationModes FifteenGameAnimationMode { get; set; }

		public PuzzleAnimationModes TorusGameAnimationMode { get; set; }

		public PuzzleAnimationModes ArrowGameAnimationMode { get; set; }

		public PuzzleRestartModes FifteenGameRestartMode { get; set; }

		public PuzzleRestartModes TorusGameRestartMode { get; set; }

		public PuzzleRestartModes ArrowGameRestartMode { get; set; }

		public UISizes UISize { get; set; } = UISizes.Large;

		public AccelerationButtonPlacements AccelerationButtonPlacement { get; set; }

		public OfflineProgressModes OfflineProgressMode 
		{ 
			get => _offlineProgressMode; 
			set => SetField(ref _offlineProgressMode, value); 
		}

		/// <summary>
		/// The two percentage setters below store any value unchanged, so these constants bound
		/// nothing by themselves.
		/// </summary>
		public const double DefaultEquationFrameSizePercentage = 0.25;
		public const double MinEquationFrameSizePercentage = 0.15;
		public const double MaxEquationFrameSizePercentage = 0.5;

		public double MainEquationFrameSizePercentage { get; set; } = DefaultEquationFrameSizePercentage;
		public double TheoryEquationFrameSizePercentage { get; set; } = DefaultEquationFrameSizePercentage;

		private string _theme = ThemeStandard;
		private bool _isSoundEnabled = true;
		private bool _isMusicEnabled = true;
		/// <summary>
		/// Starts as Enabled, the first enum member, which is also what a full reset sets.
		/// </summary>
		private OfflineProgressModes _offlineProgressMode;

		public void Reset(ResetType resetType)
		{
			if (resetType == ResetType.FullReset)
			{
				OfflineProgressMode = OfflineProgressModes.Enabled;
			}
		}
	}
}
