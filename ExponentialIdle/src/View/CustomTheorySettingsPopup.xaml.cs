/*
 * Shows the details of one custom theory, picked by script id, and lets the user copy its source
 * URL, delete it, reset its saved progress, or open its achievements and story chapters. The
 * constructor reads the theory's descriptor and saved state inside _app.Sync, then fills the
 * labels from the descriptor if there is one, otherwise from the state. Delete and reset first
 * push a yes/no GenericPopup. Its confirm action changes CustomTheories inside _app.Sync,
 * serializes the descriptor list and pops popups from the stack. Achievement and story lists are
 * read only from the running theory; otherwise an information popup explains they can't be viewed.
 */
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTheorySettingsPopup : PopupContentView
    {
        private App _app;
        private string _scriptId;

        /// <summary>
        /// Either one may be null. The constructor prefers the descriptor, falls back to the state,
        /// and may fill nothing from these two fields when both are null.
        /// </summary>
        private CustomTheoryDescriptor _descriptor;
        private CustomTheoryState _state;
        /// <summary>
        /// Set from the descriptor or, failing that, the state; when both are null it stays null
        /// and a copy tap does nothing.
        /// </summary>
        private string _url;

        public CustomTheorySettingsPopup(App app, string scriptId)
        {
            Popup.GetCurrentPopupPage();

            _app = app;
            _scriptId = scriptId;

            bool hasAchievements = false;
            bool hasStoryChapters = false;
            _app.Sync(() =>
            {
                _app.CustomTheories.GetDescriptorById(scriptId, out _descriptor);
                _app.CustomTheories.GetStateById(scriptId, out _state);

                // A running theory with this id reports its real lists; otherwise the flags stored
                // in the saved state decide, and with neither both flags stay false.
                if (_app.CustomTheories.ActiveTheory is CustomTheory theory && theory.ScriptId == _scriptId)
                {
                    hasAchievements = theory.AchievementList.Count > 0;
                    hasStoryChapters = theory.StoryChapterList.Count > 0;
                }
                else if (_state != null)
                {
                    hasAchievements = _state.Flags.HasFlag(CustomTheoryState.TheoryFlags.HasAchievements);
                    hasStoryChapters = _state.Flags.HasFlag(CustomTheoryState.TheoryFlags.HasStoryChapters);
                }
            });

            // The named controls used below only exist once this call has built the XAML tree.
            InitializeComponent();

            if (_descriptor != null)
            {
                Title = _descriptor.Name;
                DescriptionLabel.Text = _descriptor.Description;
                AuthorLabel.Text = _descriptor.Authors;
                SourceLabel.Text = _descriptor.Url;
                _url = _descriptor.Url;
            }
            else if (_state != null)
            {
                // Only saved state is known here, so the description and author rows are hidden
                // and the source shows the URL with the state id in parentheses. Reset is dimmed
                // because OnResetClicked returns early without a descriptor.
                Title = _state.Name;
                DescriptionTitle.IsVisible = false;
                DescriptionLabel.IsVisible = false;
                AuthorTitle.IsVisible = false;
                AuthorLabel.IsVisible = false;
                SourceLabel.Text = $"{_state.Url} ({_state.Id})";
                ResetButton.Opacity = 0.5;
                _url = _state.Url;
            }
            // The copy button is hidden only when the URL equals the SDK URL constant; a null URL
            // leaves it visible.
            CopyUrlButton.IsVisible = _url != CustomTheoryDescriptor.SdkUrl;

            // The layout shows when either flag is set, and each button is created in code only
            // for the content that exists.
            AchievementStoryLayout.IsVisible = hasAchievements | hasStoryChapters;
            if (hasAchievements)
            {
                var button = new Button() { Style = (Style)Application.Current.Resources["GlobalButton"], Text = Localization.Get("StatsPopupStatAchiev") };
                button.Clicked += OnAchievementsClicked;
                AchievementStoryLayout.Children.Add(button);
            }
            if (hasStoryChapters)
            {
                var button = new Button() { Style = (Style)Application.Current.Resources["GlobalButton"], Text = Localization.Get("StatsPopupStatStory") };
                button.Clicked += OnStoryChaptersClicked;
                AchievementStoryLayout.Children.Add(button);
            }
        }

        private async void OnCopyTapped(object sender, EventArgs e)
        {
            if (_url != null)
            {
                // Fading to 0.4 and back to 0.7 gives visual feedback around the clipboard write.
                await CopyUrlButton.FadeTo(0.4, 100);
                await Clipboard.SetTextAsync(_url ?? "");
                await CopyUrlButton.FadeTo(0.7, 100);
            }
        }

        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            // Captured before the confirmation is pushed, so the confirm action closes this
            // settings popup and not the confirmation.
            var currentPopup = Popup.GetCurrentPopupPage();

            var popup = new GenericPopup(_app)
            {
                Title = Title,
                Message1 = Localization.Get("CustomTheoryDeleteAsk"),
                Message2 = Localization.Get("GenPopupContinue"),
                Button1Label = Localization.Get("GenPopupYes"),
                Button2Label = Localization.Get("GenPopupNo"),
                Button1ActionAsync = async delegate
                {
                    // A running theory with this id is stopped before removal. The descriptor list
                    // is then serialized so the deletion is persisted.
                    _app.Sync(() =>
                    {
                        if (_app.CustomTheories.ActiveTheory is CustomTheory theory && theory.ScriptId == _scriptId)
                            _app.CustomTheories.StopActiveTheory();
                        _app.CustomTheories.RemoveTheory(_scriptId);

                        var serializer = new Serializer();
                        serializer.Serialize(_app.CustomTheories.Descriptors);
                    });

                    await Popup.PopAsync(Navigation, currentPopup);
                }
            };
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, popup);
        }

        private async void OnResetClicked(object sender, EventArgs e)
        {
            if (_descriptor == null)
            {
                return;
            }

            // Both pages are captured now because, if the theory was running, the confirm action
            // closes this popup and the one beneath it.
            PopupPage currentPopup = Popup.GetCurrentPopupPage();
            PopupPage parentPopup = Popup.GetPreviousPopupPage();

            var popup = new GenericPopup(_app)
            {
                Title = Title,
                Message1 = Localization.Get("CustomTheoryResetAsk"),
                Message2 = Localization.Get("GenPopupContinue"),
                Button1Label = Localization.Get("GenPopupYes"),
                Button2Label = Localization.Get("GenPopupNo"),
                Button1ActionAsync = async delegate
                {
                    // Written inside the sync callback and read afterwards to choose how many
                    // popups to close.
                    bool isCurrent = false;

                    _app.Sync(() =>
                    {
                        // The running theory is stopped, its state removed and descriptors saved,
                        // then it is started again by the same id inside the same sync block.
                        if (_app.CustomTheories.ActiveTheory is CustomTheory theory && theory.ScriptId == _scriptId)
                        {
                            isCurrent = true;
                            _app.CustomTheories.StopActiveTheory();
                        }
                        _app.CustomTheories.RemoveState(_scriptId);

                        var serializer = new Serializer();
                        serializer.Serialize(_app.CustomTheories.Descriptors);

                        if (isCurrent)
                        {
                            _app.CustomTheories.StartTheory(_scriptId, null);
                        }
                    });

                    if (isCurrent)
                    {
                        await Popup.PopAsync(Navigation, currentPopup);
                        await Popup.PopAsync(Navigation, parentPopup);
                    }
                    else
                    {
                        await Popup.PopAsync(Navigation, currentPopup);
                    }
                }
            };
            AppServices.Instance.Sound.PlayClick();
            await Popup.TryPush(Navigation, popup);
        }

        private async void OnAchievementsClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            List<Achievement> achievements = null;

            _app.Sync(() =>
            {
                // The list is only taken from the running theory with this id. A button created
                // from the stored state flags can therefore lead to the information popup instead.
                if (_app.CustomTheories.ActiveTheory is CustomTheory theory && theory.ScriptId == _scriptId && theory.AchievementList.Count > 0)
                {
                    achievements = theory.AchievementList;
                }
            });

            if (achievements != null)
            {
                await Popup.TryPush(Navigation, new AchievementsPopup(_app, achievements));
            }
            else
            {
                var popup = GenericPopup.CreateInformation(_app);
                // The title uses the state name first, then the descriptor name, then a generic
                // localized title.
                popup.Title = (_state != null) ? _state.Name : (_descriptor != null) ? _descriptor.Name : Localization.Get("CustomTheoryPopupTitle2");
                popup.Message1 = Localization.Get("CustomTheoryWarnViewProperty");

                await Popup.TryPush(Navigation, popup);
            }
        }

        private async void OnStoryChaptersClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            List<StoryChapter> storyChapters = null;

            _app.Sync(() =>
            {
                // Same rule as for achievements: only a running theory with this id supplies the
                // chapters.
                if (_app.CustomTheories.ActiveTheory is CustomTheory theory && theory.ScriptId == _scriptId && theory.StoryChapterList.Count > 0)
                {
                    storyChapters = theory.StoryChapterList;
                }
            });

            if (storyChapters != null)
            {
                await Popup.TryPush(Navigation, new StoryChaptersPopup(_app, storyChapters));
            }
            else
            {
                var popup = GenericPopup.CreateInformation(_app);
                // Same title fallback as the achievements handler.
                popup.Title = (_state != null) ? _state.Name : (_descriptor != null) ? _descriptor.Name : Localization.Get("CustomTheoryPopupTitle2");
                popup.Message1 = Localization.Get("CustomTheoryWarnViewProperty");

                await Popup.TryPush(Navigation, popup);
            }
        }

        private async void OnClose(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            // With no page argument this pops the popup on top of the stack.
            await Popup.PopAsync(Navigation);
        }
    }
}
