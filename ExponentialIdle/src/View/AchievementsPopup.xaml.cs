/*
 * Shows a list of achievements and opens an information popup when one is tapped. The list is
 * either grouped under collapsible category headers or sorted by unlock date or by progress.
 * OnAppearing sets up the sorting toggle, builds the list on the game thread and subscribes to
 * tick events that refresh each row's progress; OnDisappearing unsubscribes again. CreateList
 * rebuilds every view model from the active achievements and numbers them before sorting, so each
 * achievement keeps its number in every sort mode. Achievement state is only read inside
 * SynchronizeWithGameThread.
 */
using ExponentialIdle.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AchievementsPopup : PopupContentView
    {
        private App _app;
        /// <summary>
        /// Counts taps on the locked achievement with id 113, and only in the main list; every
        /// fifth tap opens a different popup instead of the information popup.
        /// </summary>
        private int _topSecretTouchCount = 0;
        private List<Achievement> _achievements;
        private AchievementObservableCollection _achievementViewModels = new AchievementObservableCollection();

        // collapsed achievements personal for each browsing
        private HashSet<int> _hiddenCategories; // contains category ids
        /// <summary>
        /// True only when no list was passed to the constructor; only then are star counts shown,
        /// the id 113 taps counted and the collapse state kept on the app.
        /// </summary>
        private bool _isMainList;
        
        public AchievementsPopup(App app, List<Achievement> achievements = null)
		{
            _app = app;
            _achievements = achievements ?? _app.Achievements.AchievementList;
            _isMainList = achievements == null;
            // The main list shares its set with the app, so collapsed categories stay collapsed
            // the next time it opens; any other list starts with every category expanded.
            _hiddenCategories = _isMainList ? _app.Achievements.HiddenCategories : new HashSet<int>();

            InitializeComponent();

            Title = Localization.Get("AchievementPage1");
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The setter stores the new mode and rebuilds the list at once, so the new order shows
            // without reopening.
            SortingToggle.Init<Options.AchievementSortingModes>(_app, Localization.Get("OptionsSorting"), "Sorting", () => _app.Options.AchievementSortingMode, (v) =>
            {
                _app.Options.AchievementSortingMode = v;
                CreateList();
            });

            // Building reads achievement state, so it runs through the game thread before the tick
            // subscription starts.
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                CreateList();
            });
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
        }
        public override void OnDisappearing()
        {
            // Without unsubscribing, ticks would keep updating rows after the popup is gone.
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            base.OnDisappearing();
        }

        private void OnTickCompleted()
        {
            // Passes false, while CreateList passes true from inside SynchronizeWithGameThread.
            UpdateProgresses(false);
        }

        private void UpdateProgresses(bool mainThread)
        {
            for(int i = 0; i < _achievementViewModels.Count; i++)
            {
                _achievementViewModels[i].UpdateProgress(mainThread);
            }
        }
        private async void OnTouched(AchievementViewModel achievement)
        {
            AppServices.Instance.Sound.PlayClick();
            // A null Achievement marks a category header row, whose tap toggles collapse in the
            // else branch.
            if (achievement.Achievement != null)
            {
                if(_isMainList && achievement.Achievement.Id == 113 && !achievement.Achievement.IsUnlocked)
                {
                    _topSecretTouchCount++;
                    // Taps 5, 10, 15 and so on open TopSecretPopup; its callback refreshes this
                    // row through _app.Sync.
                    if(_topSecretTouchCount % 5 == 0)
                    {
                        await Popup.TryPush(Navigation, new TopSecretPopup(_app, () =>
                        {
                            _app.Sync(() =>
                            {
                                achievement.UpdateInfo();
                            });
                        }));
                        return;
                    }
                }
                // These defaults are overwritten by the values copied out on the game thread
                // before the popup is built.
                bool isUnlocked = false;
                long stars = 0;
                DateTime dateUnlocked = DateTime.UtcNow;
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    isUnlocked = achievement.Achievement.IsUnlocked;
                    stars = achievement.Achievement.Stars;
                    dateUnlocked = achievement.Achievement.DateUnlocked;
                });

                string description = achievement.Description;
                if (_isMainList)
                {
                    description += " " + Localization.Pluralize("Star", (int)stars);
                }
                GenericPopup popup = GenericPopup.CreateInformation(_app, achievement.Name, description);
                if (isUnlocked)
                {
                    popup.Message2 = Localization.Format(Localization.Get("AchievementPage4"), Localization.FormatTime(dateUnlocked));
                }
                await Popup.TryPush(Navigation, popup);
            }
            else
            {
                // HashSet.Add returns false when the id is already present, so a second tap
                // removes it and re-expands the category.
                if(!_hiddenCategories.Add(achievement.Category.Id))
                {
                    _hiddenCategories.Remove(achievement.Category.Id);
                }
                CreateList();
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }

        private void CreateList()
        {
            int unsecretIndex = 1;
            int secretIndex = 1;

            List<Achievement> activeAchievements = _achievements.Where(a => a.IsActive).ToList();
            Dictionary<int, int> achievementIndexes = new Dictionary<int, int>();
            List<AchievementViewModel> newAchievementViewModels = new List<AchievementViewModel>();
            foreach (Achievement a in activeAchievements)
            {
                // Secret and non-secret achievements are numbered separately from 1 in source
                // order, e.g. normal, secret, normal gives 1, 1, 2.
                achievementIndexes[a.Id] = !a.IsSecret ? unsecretIndex++ : secretIndex++;
            }

            switch (_app.Options.AchievementSortingMode)
            {
                case Options.AchievementSortingModes.LastUnlocked:
                    // The unlock comparison is doubled so it outweighs the date comparison;
                    // negating puts unlocked achievements first and newer dates first among them.
                    activeAchievements.Sort((a1, a2) => (-a1.IsUnlocked.CompareTo(a2.IsUnlocked)) * 2 + -a1.DateUnlocked.CompareTo(a2.DateUnlocked));
                    break;
                case Options.AchievementSortingModes.Locked:
                    activeAchievements.Sort((a1, a2) =>
                    {
                        double p1 = a1.GetProgress?.Invoke() ?? 0;
                        double p2 = a2.GetProgress?.Invoke() ?? 0;
                        // Locked achievements come first, and within each group higher progress
                        // comes first; a missing GetProgress counts as 0.
                        return a1.IsUnlocked.CompareTo(a2.IsUnlocked) * 2 + (p1 < p2 ? 1 : (p1 > p2 ? -1 : 0));
                    });
                    break;
                case Options.AchievementSortingModes.Category:
                default:
                    // default order is giving to the catagories
                    break;
            }
            
            // Starts empty so the first categorized achievement always opens a header.
            string category = "";
            foreach(Achievement a in activeAchievements)
            {
                // Category id -1 means no header is added for this achievement.
                bool isUncategorized = (a.Category.Id == -1);
                if(!isUncategorized)
                {
                    // A header is emitted whenever the name changes, so a category whose
                    // achievements are not adjacent would get a second header.
                    if(a.Category.Name != category && _app.Options.AchievementSortingMode == Options.AchievementSortingModes.Category)
                    {
                        category = a.Category.Name;
                        // The header receives every active achievement in its category, including
                        // ones hidden later by collapsing.
                        List<Achievement> catAchievements = activeAchievements.Where(ca => ca.Category.Name == category).ToList();

                        AchievementViewModel categoryViewModel = new AchievementViewModel(a.Category, catAchievements);
                        categoryViewModel.ReleasedCommand = new Command(() => OnTouched(categoryViewModel));
                        newAchievementViewModels.Add(categoryViewModel);
                        newAchievementViewModels.Last().IsCollapsed = _hiddenCategories.Contains(a.Category.Id);
                    }
                }
                int index =  achievementIndexes[a.Id];
                AchievementViewModel achievementViewModel = new AchievementViewModel(_app.Researches, a, index);
                achievementViewModel.ReleasedCommand = new Command(() => OnTouched(achievementViewModel));
                newAchievementViewModels.Add(achievementViewModel);
            }

            if (_app.Options.AchievementSortingMode == Options.AchievementSortingModes.Category)
            {
                // Only achievement rows of collapsed categories are removed; headers stay because
                // their Achievement is null.
                newAchievementViewModels.RemoveAll(a => a.Achievement != null && _hiddenCategories.Contains(a.Achievement.Category.Id));
            }
            // ReplaceAll refills the same collection that the ticks iterate.
            _achievementViewModels.ReplaceAll(newAchievementViewModels);

            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                UpdateProgresses(true);
            });
            AchievementLayout.ItemsSource = _achievementViewModels;
            // Each row is 42 units times the UI scale, e.g. 10 rows at scale 1.5 request a height
            // of 630.
            AchievementLayout.HeightRequest = 42 * _achievementViewModels.Count * AppServices.Instance.UI.Scale; // to disable scroll...we want this to be clipped
        }
    }
}
