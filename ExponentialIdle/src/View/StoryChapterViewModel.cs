/*
 * Backs one entry in a list of story chapters. The constructor sets the displayed title from the
 * chapter's lock state and its predecessor's, and the tap command either triggers an unlocked
 * chapter or shows a locked-chapter popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public class StoryChapterViewModel
    {
        private readonly App _app;
        private readonly INavigation _navigation;
        private readonly bool _isMainList;

        public StoryChapter Chapter { get; set; }
        public string Title { get; set; }
        public ICommand ChapterTapped { get; set; }

        public StoryChapterViewModel(App app, INavigation navigation, StoryChapter chapter, List<StoryChapter> chapters, bool isMainList)
        {
            _app = app;
            _navigation = navigation;
            _isMainList = isMainList;

            Chapter = chapter;
            ChapterTapped = new Command(OnChapterTapped);

            Title = chapter.Title;
            StoryChapter previousChapter = null;
            // IndexOf gives 0 for the first chapter and -1 for one not in the list; both leave
            // previousChapter null, so only the QED rule can hide such a title.
            int index = chapters.IndexOf(chapter);
            if (index > 0) previousChapter = chapters[index - 1];

            // Title stays hidden while the previous chapter is locked, and in the main list
            // the QED chapter also stays hidden until it is unlocked itself.
            if ((previousChapter != null && !previousChapter.IsUnlocked) ||
                (isMainList && chapter.Id == _app.Story.QEDChapter.Id && !chapter.IsUnlocked))
            {
                Title = Localization.Get("AchievementPage6");
            }
        }

        private async void OnChapterTapped()
        {
            AppServices.Instance.Sound.PlayClick();

            if (Chapter.IsUnlocked)
            {
                // The flag, popup hiding and chapter trigger go to SynchronizeWithGameThread as
                // one callback, in this order.
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    // The flag is set only when the Preface is opened from the main list while
                    // DoctoralThesis is unlocked.
                    if (_isMainList && Chapter.Id == _app.Story.Preface.Id && _app.Story.DoctoralThesis.IsUnlocked)
                    {
                        _app.Achievements.FlagOpenPrefaceAfterDoctoralThesis = true;
                    }
                    AppUI.Instance.SetPopupVisibility(false);
                    _app.Story.TriggerChapter(Chapter);
                });
            }
            else
            {
                // A locked chapter is never triggered; an information popup is pushed and awaited
                // instead.
                await Popup.TryPush(_navigation, GenericPopup.CreateInformation(_app, Localization.Get("StoryPopupLockedTitle"), Localization.Get("StoryPopupLockedMsg")));
            }
        }
    }
}
