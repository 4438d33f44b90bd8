/*
 * Shows a popup listing story chapters, with one view model per chapter built in the constructor
 * and bound to the layout each time the popup appears. Closing it plays a click sound and then
 * pops the popup.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoryChaptersPopup : PopupContentView
    {
        private App _app;
        private List<StoryChapter> _storyChapters;
        List<StoryChapterViewModel> _storyChapterViewModels = new List<StoryChapterViewModel>();

        public StoryChaptersPopup(App app, List<StoryChapter> storyChapters = null) : base()
        {
            _app = app;
            _storyChapters = storyChapters ?? _app.Story.ChapterList;

            InitializeComponent();
            Title = Localization.Get("StoryPopupTitle");

            // Locks are shown only when no chapter list was passed in, which is the case where the
            // app's full chapter list is used.
            var showLocks = storyChapters == null;
            foreach(var ch in _storyChapters)
            {
                _storyChapterViewModels.Add(new StoryChapterViewModel(app, Navigation, ch, _storyChapters, showLocks));
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The list is built once, so each appearance rebinds the same view models rather than
            // new ones.
            BindableLayout.SetItemsSource(StoryChapterLayout, _storyChapterViewModels);
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
