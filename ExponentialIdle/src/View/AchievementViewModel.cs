/*
 * Wraps either one achievement or a whole category as display state for the achievement list. The
 * per-achievement constructor sets a numbered name and a description, with secret or unreached
 * entries shown as localized placeholders. The category constructor builds a header from counts of
 * active and unlocked sub-achievements. UpdateProgress sets the percentage, star or header, either
 * directly or posted to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
	public class AchievementViewModel : NotifyPropertyChangedBase
	{
		private bool _isCollapsed = false;
		private int _index;
		private Researches _researches;

		private List<Achievement> _subAchievements;
		public Achievement Achievement { get; private set; }

		public string Name { get; private set; } = "";

		public string Description { get; private set; } = "";
		public bool IsSecret { get; private set; }
		public bool IsCategory { get; private set; } = false;
		public AchievementCategory Category { get; set; }

		private string _nameWithIndex = "";
		public string NameWithIndex
		{
			get => _nameWithIndex;
			set => SetField(ref _nameWithIndex, value);
		}

		public Color BackgroundColor { get; private set; }

		private bool _isStarVisible = true;
		public bool IsStarVisible
		{
			get => _isStarVisible;
			set => SetField(ref _isStarVisible, value);
		}

		private string _progress = "";
		public string Progress
		{
			get => _progress;
			set => SetField(ref _progress, value);
		}

		public bool IsCollapsed
		{
			get => _isCollapsed;
			set => SetField(ref _isCollapsed, value);
		}

		/// <summary>
		/// Read once at construction, so a later language change does not flip the category header
		/// order for this instance.
		/// </summary>
		private bool _isRTL = Localization.ActiveLanguage.IsRTL;

		public ICommand ReleasedCommand { get; set; }

		public AchievementViewModel(Researches researches, Achievement achievement, int index)
		{
			_researches = researches;
			Achievement = achievement;
			BackgroundColor = (Color)Application.Current.Resources["ColorMediumBackground"];
			IsSecret = Achievement.IsSecret;
			_index = index;

			UpdateInfo();
			UpdateProgress(true);
		}

		public AchievementViewModel(AchievementCategory category, List<Achievement> subAchievements)
		{
			IsCategory = true;
			Category = category;
			BackgroundColor = (Color)Application.Current.Resources["ColorAchievementCategory"];
			_subAchievements = subAchievements;
			UpdateProgress(true);
		}

		public void UpdateInfo()
		{
			// Secret entries always show the hint; their real name and description appear only
			// after unlocking.
			if (Achievement.IsSecret)
			{
				if (Achievement.IsUnlocked)
				{
					Name = Achievement.Name;
					Description = Achievement.Description + " " + Localization.Format(Localization.Get("AchievementPage5"), Achievement.Hint);
				}
				else
				{
					Name = Localization.Get("AchievementPage6");
					Description = Localization.Get("AchievementPage7") + " " + Localization.Format(Localization.Get("AchievementPage5"), Achievement.Hint);
				}
			}
			else if (Achievement.Id >= 105 && Achievement.Id <= 112)
			{
				Name = Achievement.Name;
				// For example, Id 107 gives researchId 2, so the description stays a placeholder
				// while MaxUnlockedTheories is below 2.
				int researchId = Achievement.Id - 105;
				if(researchId > _researches.MaxUnlockedTheories || (researchId == 8 && _researches.MaxUnlockedTheories < 8))
				{
					Description = Localization.Get("AchievementPage6");
				}
				else
				{
					Description = Achievement.Description;
				}
			}
			else
			{
				Name = Achievement.Name;
				Description = Achievement.Description;
			}

			// The language's direction character leads the text so the number and name lay out
			// correctly in either direction.
			NameWithIndex = Localization.ActiveLanguage.DirectionCharacter + _index.ToString() + ". " + Name;
		}

		public void UpdateProgress(bool mainThread)
		{
			if(IsCategory)
			{
				// Inactive sub-achievements are left out of both counts, so the header shows
				// completed out of active, e.g. (3/5).
				int completed = _subAchievements.Count(a => a.IsActive && a.IsUnlocked);
				int total = _subAchievements.Count(a => a.IsActive);
				
				// The counts are computed on the calling thread; only the property writes, which
				// raise change notifications, run inside this action.
				void action()
				{ 
					if(_isRTL)
						NameWithIndex = "(" +  completed + "/" + total + ") " + Category.Name;
					else
						NameWithIndex = Category.Name + " (" + completed + "/" + total + ")";
					// The sign shows the collapsed state: "+" when collapsed, "-" when expanded.
					Progress = IsCollapsed ? "+" : "-";
					IsStarVisible = false;
				}

				if(mainThread)
					action();
				else
					Device.BeginInvokeOnMainThread(() => action());
			}
			else
			{
				bool isUnlocked = Achievement.IsUnlocked;
				// Progress is queried only for locked achievements that supply a progress
				// function; otherwise the star is shown.
				bool hasProgress = Achievement.GetProgress != null && !isUnlocked;
				double progress = hasProgress ? Achievement.GetProgress() : 0;
				void action()
				{
					if (hasProgress && !isUnlocked)
					{
						// A fraction of 0.456 becomes 45, truncated not rounded, followed by an
						// escaped percent sign.
						Progress = ((int)(progress * 100)).ToString() + "\\%";
						IsStarVisible = false;
					}
					else
					{
						Progress = "";
						IsStarVisible = true;
					}
				}

				if (mainThread)
					action();
				else
					Device.BeginInvokeOnMainThread(() => action());
			}
		}
	}
}
