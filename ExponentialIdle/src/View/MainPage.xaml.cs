/*
 * Hosts the game's main screen: a summary bar, a navigation bar and four panels, of which exactly
 * one is shown at a time, plus overlays for resets, infinity, achievements and story chapters.
 * Game-thread events (tick completed, reset performed, achievement or chapter unlocked) are turned
 * into main-thread work through BeginInvokeOnMainThread or MainThread.InvokeOrQueue. Achievements
 * and chapters are queued and shown one at a time on later ticks. The story overlay pauses the
 * TimeUpdater while it plays and restarts it on the closing tap. Delegates are connected on start
 * and resume and disconnected on sleep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CSharpMath;
using ExponentialIdle.Controller;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shared game state; every handler reads from it, and game-owned values are touched
        /// through Sync or SynchronizeWithGameThread.
        /// </summary>
        private App _app;

        /// <summary>
        /// FIFO of unlocked achievements waiting for the overlay; only modified on the main thread,
        /// where OnAchievementUnlocked marshals its adds.
        /// </summary>
        private List<Achievement> _achievementQueue = new List<Achievement>();
        /// <summary>
        /// True while an achievement overlay is fading in, holding or fading out, so a second one
        /// cannot start over it.
        /// </summary>
        private bool _isDisplayingAchievement;

        /// <summary>
        /// FIFO of unlocked chapters waiting for the story overlay; like the achievement queue, it
        /// is only modified on the main thread.
        /// </summary>
        private List<StoryChapter> _storyChapterQueue = new List<StoryChapter>();
        private bool _isDisplayingStory;
        /// <summary>
        /// Re-entrancy guard for OnStoryTapped, whose handler awaits animations and could otherwise
        /// run twice from rapid taps.
        /// </summary>
        private bool _isStoryTapped;
        /// <summary>
        /// Cancels the 2 s pause between story lines when the player taps; replaced after each
        /// cancel so later pauses still run.
        /// </summary>
        private CancellationTokenSource _storyCancellationTokenSource;
        /// <summary>
        /// The label currently fading in, or null between lines, so a tap can stop its animation.
        /// </summary>
        private Xamarin.Forms.View _currentStoryLine;
        /// <summary>
        /// Starts true and becomes false while a chapter's lines are still being revealed; it
        /// decides whether a tap skips ahead or closes the overlay.
        /// </summary>
        private bool _isStoryFinished = true;
        private StoryChapter _currentStoryChapter;

        /// <summary>
        /// Marked volatile because it is set by the tick handler and cleared by a callback that
        /// runs on the main thread.
        /// </summary>
        private volatile bool _tickCompletedFlag;

        /// <summary>
        /// Belongs to the reset banner currently shown; cancelled when a newer reset replaces it.
        /// </summary>
        private CancellationTokenSource _triggerCancelSource;

        /// <summary>
        /// Holds back queued story chapters during start-up; OnStart sets it and clears it only on
        /// a first launch.
        /// </summary>
        private bool _isStartingUp = true;

        /// <summary>
        /// The overlay strings are looked up once here and then reused for every achievement and
        /// chapter shown.
        /// </summary>
        private readonly string _stringAchievementOverlayNormal = Localization.Get("AchievementOverlayNormal");
        private readonly string _stringAchievementOverlaySecret = Localization.Get("AchievementOverlaySecret");
        private readonly string _stringAchievementOverlayStar = Localization.Get("AchievementOverlayStar");
        private readonly string _stringStoryOverlayTap = Localization.Get("StoryOverlayTap");

        public MainPage(App app)
        {
            _app = app;

            InitializeComponent();

            // Each child control gets the App before any Connect call, since ConnectDelegates and
            // ReconnectPanels expect them ready.
            SummaryBar.Init(_app);
            EquationPanel.Init(_app);
            StudentsPanel.Init(_app);
            TheoryPanel.Init(_app);
            CustomTheoryPanel.Init(_app);
            NavigationBar.Init(_app);
            NavigationBar.PreviousPanelClicked += GoToPreviousPanel;
            NavigationBar.NextPanelClicked += GoToNextPanel;

            // These two subscriptions are made once and are never removed by DisconnectDelegates,
            // so unlocks raised while the app sleeps still reach the queues.
            _app.Achievements.AchievementUnlocked += OnAchievementUnlocked;
            _app.Story.ChapterUnlocked += OnStoryChapterUnlocked;

            // Starts the purchase check in the background; the constructor does not wait for it.
            CheckInAppPurchases();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restores the panel saved in the session; for any value not listed here, panel
            // visibility stays as the XAML set it.
            switch (_app.Session.CurrentPanel)
            {
            case Session.Panel.Equation:
                GoToPanel(EquationPanel);
                break;
            case Session.Panel.Students:
                GoToPanel(StudentsPanel);
                break;
            case Session.Panel.Theory:
                GoToPanel(TheoryPanel);
                break;
            case Session.Panel.CustomTheory:
                GoToPanel(CustomTheoryPanel);
                break;
            }
        }

        public async void OnStart()
        {
            // Set before OnResume connects the tick handler, so no story chapter can open before
            // the version check and start-up popups are done.
            _isStartingUp = true;
            OnResume();

            // The version check is awaited first, so its popup appears before the what's-new or
            // rating popups.
            await CheckLatestVersion();
            if (!_app.Session.IsFirstLaunch)
            {
                if (_app.Session.HasVersionChanged)
                {
                    await ShowWhatsNew();
                }
                else
                {
                    await AskToRateIfPlayerStarted();
                }
            }
            else
            {
                // A first launch has no start-up popups, so chapters may appear at once.
                _isStartingUp = false;
            }
        }

        public void OnResume()
        {
            // Resume only reconnects; the start-up popups are handled by OnStart alone.
            ConnectDelegates();
        }

        public void OnSleep()
        {
            DisconnectDelegates();
            // Acceleration is left alone while offline progress is being calculated.
            if (!_app.Session.IsCalculatingOfflineProgress)
            {
                EquationPanel.HardDeactivateAcceleration();
            }
        }

        /// <summary>
        /// Connects delegates, to update the view at the end of every frame.
        /// </summary>
        protected void ConnectDelegates()
        {
            // Disconnecting first makes this safe to call repeatedly, as OnStart and OnResume both
            // do: removing a handler that is not subscribed has no effect, so no handler is ever
            // attached twice.
            DisconnectDelegates();
            _app.TimeUpdater.TickCompleted += OnTickCompleted;
            _app.Prestige.PostPerform += OnPostReset;
            _app.Options.PropertyChanged += OnOptionsPropertyChanged;
            SummaryBar.Connect();
            ReconnectPanels();
            NavigationBar.Connect();
        }

        protected void ReconnectPanels()
        {
            // Every panel is disconnected and then only the visible one is reconnected, so hidden
            // panels receive no updates.
            EquationPanel.Disconnect();
            StudentsPanel.Disconnect();
            TheoryPanel.Disconnect();
            CustomTheoryPanel.Disconnect();

            if (EquationPanel.IsVisible) EquationPanel.Connect();
            if (StudentsPanel.IsVisible) StudentsPanel.Connect();
            if (TheoryPanel.IsVisible) TheoryPanel.Connect();
            if (CustomTheoryPanel.IsVisible) CustomTheoryPanel.Connect();
        }

        /// <summary>
        /// Disconnects delegates.
        /// </summary>
        protected void DisconnectDelegates()
        {
            _app.TimeUpdater.TickCompleted -= OnTickCompleted;
            _app.Prestige.PostPerform -= OnPostReset;
            _app.Options.PropertyChanged -= OnOptionsPropertyChanged;
            SummaryBar.Disconnect();
            EquationPanel.Disconnect();
            StudentsPanel.Disconnect();
            TheoryPanel.Disconnect();
            CustomTheoryPanel.Disconnect();
            NavigationBar.Disconnect();
        }

        /// <summary>
        /// Called when an Options property is changed; reacts to Options.Theme.
        /// </summary>
        private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other option changes are ignored; on a theme change the background is read again
            // from the resources, which now hold the new theme's colour.
            if (e.PropertyName == nameof(Options.Theme))
            {
                BackgroundColor = (Color)Application.Current.Resources["ColorDarkBackground"];
            }
        }

        private void OnTickCompleted()
        {
            // Ticks that arrive before the main thread has run the callback that clears the flag
            // are dropped. This stops a fast game loop from filling the main-thread queue with
            // view updates.
            if (!_tickCompletedFlag)
            {
                _tickCompletedFlag = true;
                UpdatePanels();
                UpdateTopOverlays();
                UpdateStory();
                // Queued after the overlay and story updates, so the flag is cleared only once the
                // main thread reaches this point.
                Device.BeginInvokeOnMainThread(() => _tickCompletedFlag = false);
            }
        }

        private void OnAchievementUnlocked(Achievement achievement)
        {
            // Unlocks may be raised from the game thread; adding on the main thread keeps the list
            // single-threaded with UpdateTopOverlays, which removes items.
            Device.BeginInvokeOnMainThread(() =>
            {
                _achievementQueue.Add(achievement);
            });
        }

        private void OnStoryChapterUnlocked(StoryChapter chapter)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _storyChapterQueue.Add(chapter);
            });
        }

        private void OnPostReset(ResetType resetType)
        {
            // Any reset type other than the three below leaves the text empty, so no banner is
            // shown.
            string text = "";
            if (resetType == ResetType.Prestige)
            {
                text = Localization.Get("SummaryBarTriggerPrestige");
            }
            else if (resetType == ResetType.Supremacy)
            {
                text = Localization.Get("SummaryBarTriggerSupremacy");
            }
            else if (resetType == ResetType.Graduation)
            {
                text = Localization.Get("SummaryBarTriggerGraduation");
            }
            if (!string.IsNullOrEmpty(text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A banner that is still animating is stopped and its 2 s hold cancelled, so
                    // the new text restarts the slide from the top.
                    TriggerOverlay.CancelAnimations();
                    if (_triggerCancelSource != null)
                    {
                        _triggerCancelSource.Cancel();
                    }
                    _triggerCancelSource = new CancellationTokenSource();
                    var token = _triggerCancelSource.Token;

                    // Starts the overlay one frame-height above its place, so it slides down into
                    // view and then back up over 1 s each.
                    double initialPos = -TriggerFrame.Height;
                    TriggerOverlay.TranslationY = initialPos;
                    TriggerLabel.Text = text;
                    TriggerOverlay.IsVisible = true;
                    try
                    {
                        await TriggerOverlay.TranslateTo(0, 0, 1000, Easing.CubicOut);
                        // Only this hold is cancellable; the catch lets a cancelled banner fall
                        // through and hide itself.
                        await Task.Delay(2000, token);
                        await TriggerOverlay.TranslateTo(0, initialPos, 1000, Easing.CubicOut);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    TriggerOverlay.IsVisible = false;
                    _triggerCancelSource = null;
                });
            }
        }

        private void GoToPanel(int increment)
        {
            // The cycle always contains Equation and Students; Theory and CustomTheory join only
            // once unlocked, and both checks run on the game thread through Sync.
            var panels = new List<VisualElement>() { EquationPanel, StudentsPanel };
            if (_app.Sync(() => _app.Researches.IsTheoryAvailable))
            {
                panels.Add(TheoryPanel);
            }
            if (_app.Sync(() => _app.Story.QEDChapter.IsUnlocked))
            {
                panels.Add(CustomTheoryPanel);
            }
            var i = 0;
            for (var j = 0; j < panels.Count; j++)
            {
                if (panels[j].IsVisible)
                {
                    // Adding panels.Count keeps the index non-negative before the modulo. With
                    // three panels and Students visible (j = 1), -1 gives (1 - 1 + 3) % 3 = 0,
                    // Equation; from Theory (j = 2), +1 gives (2 + 1 + 3) % 3 = 0, wrapping to
                    // Equation.
                    i = (j + increment + panels.Count) % panels.Count;
                    GoToPanel(panels[i]);
                    return;
                }
            }
        }

        private void GoToPreviousPanel()
        {
            GoToPanel(-1);
        }

        private void GoToNextPanel()
        {
            GoToPanel(1);
        }

        private void GoToPanel(VisualElement targetPanel)
        {
            // Hiding all four and then showing the target keeps exactly one panel visible, which
            // SetSessionPanel and ReconnectPanels depend on.
            EquationPanel.IsVisible = false;
            StudentsPanel.IsVisible = false;
            TheoryPanel.IsVisible = false;
            CustomTheoryPanel.IsVisible = false;
            targetPanel.IsVisible = true;
            if (StudentsPanel.IsVisible)
            {
                // The seen flags are game state, so they are written on the game thread; Equation
                // sets none.
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.HasSeenStudents = true);
            }
            else if (TheoryPanel.IsVisible)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.HasSeenTheories = true);
            }
            else if (CustomTheoryPanel.IsVisible)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.HasSeenCustomTheories = true);
            }
            SetSessionPanel();
            ReconnectPanels();
        }

        private void SetSessionPanel()
        {
            // With only one panel visible, exactly one of these branches assigns CurrentPanel.
            if (EquationPanel.IsVisible)
            {
                _app.Session.CurrentPanel = Session.Panel.Equation;
            }
            if (StudentsPanel.IsVisible)
            {
                _app.Session.CurrentPanel = Session.Panel.Students;
            }
            if (TheoryPanel.IsVisible)
            {
                _app.Session.CurrentPanel = Session.Panel.Theory;
            }
            if (CustomTheoryPanel.IsVisible)
            {
                _app.Session.CurrentPanel = Session.Panel.CustomTheory;
            }
        }

        private void UpdatePanels()
        {
            // Availability is read here, in the tick handler, and captured by value, so the
            // main-thread lambda does not touch game state.
            var isStudentAvailable = _app.Story.SuccessfulCareer.IsUnlocked;
            var isTheoryAvailable = _app.Researches.IsTheoryAvailable;
            var isCustomTheoryAvailable = _app.Story.QEDChapter.IsUnlocked;
            MainThread.InvokeOrQueue("MainPagePanels", () =>
            {
                // Until students are unlocked, every panel other than Equation falls back to
                // Equation. After that, only a Theory or CustomTheory panel whose feature became
                // unavailable is sent back.
                if (!isStudentAvailable && !EquationPanel.IsVisible)
                {
                    GoToPanel(EquationPanel);
                }
                else if (!isTheoryAvailable && TheoryPanel.IsVisible)
                {
                    GoToPanel(EquationPanel);
                }
                else if (!isCustomTheoryAvailable && CustomTheoryPanel.IsVisible)
                {
                    GoToPanel(EquationPanel);
                }
            });
        }

        private void UpdateTopOverlays()
        {
            // The three flags are read in the tick handler and captured, so the main-thread code
            // below only uses copies.
            var isInfinity = _app.Prestige.IsInfinite(_app.Function.Value);
            var isSecondInfinity = _app.Prestige.Infinity == Prestige.SecondInfinity;
            var isThirdInfinity = _app.Prestige.Infinity == Prestige.ThirdInfinity;
            Device.BeginInvokeOnMainThread(async () =>
            {
                InfinityOverlay.IsVisible = isInfinity;
                if (isInfinity)
                {
                    // The third infinity takes precedence over the second; any other infinity
                    // reached uses the base message.
                    InfinityReachedMessage.Text = Localization.Get(isThirdInfinity
                        ? "MainPageInfinity4"
                        : isSecondInfinity
                            ? "MainPageInfinity3"
                            : "MainPageInfinity2");
                    // Heights are not positive before layout has measured the labels, so the frame
                    // is resized only once both have real sizes.
                    if (InfinityReachedTitle.Height > 0 && InfinityReachedMessage.Height > 0)
                    {
                        InfinityFrame.HeightRequest = InfinityReachedTitle.Height + InfinityReachedMessage.Height;
                    }
                }

                // An achievement is shown only when no popup is open and none is already on
                // screen; otherwise it waits in the queue for a later tick.
                if (!PopupNavigation.Instance.PopupStack.Any() && !_isDisplayingAchievement &&
                    !_achievementQueue.IsEmpty())
                {
                    _isDisplayingAchievement = true;
                    var achievement = _achievementQueue[0];
                    _achievementQueue.RemoveAt(0);
                    var name = "";
                    long stars = 0;
                    var isSecret = false;
                    // Name, stars and secrecy are game state, so they are copied on the game
                    // thread before the labels are filled.
                    _app.TimeUpdater.SynchronizeWithGameThread(() =>
                    {
                        name = achievement.Name;
                        stars = achievement.Stars;
                        isSecret = achievement.IsSecret;
                    });
                    AchievementTitle.Text = isSecret ? _stringAchievementOverlaySecret : _stringAchievementOverlayNormal;
                    AchievementOverlayName.Text = name;
                    AchievementOverlayStars.IsVisible = !achievement.IsCustom;
                    // The star count is formatted into the localized template, e.g. 3 stars gives
                    // the argument "3★".
                    AchievementOverlayStars.Text = Localization.Format(_stringAchievementOverlayStar, stars + "★");
                    // Each achievement holds the overlay for about 3 s: 250 ms fade in, 2 s
                    // visible, 250 ms fade out, then a 500 ms gap before the next one can start.
                    await AchievementOverlay.FadeTo(1, 250);
                    await Task.Delay(2000);
                    await AchievementOverlay.FadeTo(0, 250);
                    await Task.Delay(500);
                    _isDisplayingAchievement = false;
                }
            });
        }

        private void UpdateStory()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // One chapter at a time: the flag stays set until the closing tap in OnStoryTapped
                // clears it.
                if (!_isStartingUp && !_isDisplayingStory && !_storyChapterQueue.IsEmpty())
                {
                    _isDisplayingStory = true;
                    _isStoryFinished = false;
                    _currentStoryLine = null;

                    // Popups are hidden while the story plays; OnStoryTapped shows them again
                    // after the overlay closes.
                    AppUI.Instance.SetPopupVisibility(false);

                    var chapter = _storyChapterQueue[0];
                    _currentStoryChapter = chapter;
                    _storyChapterQueue.RemoveAt(0);
                    _storyCancellationTokenSource = new CancellationTokenSource();

                    StoryOverlay.Opacity = 0;
                    StoryOverlay.IsVisible = true;
                    StoryOverlay.InputTransparent = false;
                    // The overlay is rebuilt as a title label, one label per story line, then the
                    // tap hint, all starting transparent. A chapter with 3 lines gives 5 labels.
                    StoryOverlay.Children.Clear();
                    StoryOverlay.Children.Add(new Label
                    {
                        Text = chapter.Title,
                        Style = Resources["StoryOverlayTitle"] as Style,
                        Opacity = 0
                    });
                    foreach (var line in chapter.Lines)
                    {
                        StoryOverlay.Children.Add(new Label
                        {
                            Text = line,
                            Style = Resources["StoryOverlayLine"] as Style,
                            Opacity = 0
                        });
                    }
                    StoryOverlay.Children.Add(new Label
                    {
                        Text = _stringStoryOverlayTap,
                        Style = Resources["StoryOverlayEnd"] as Style,
                        Opacity = 0
                    });

                    // The overlay fades in while the page background fades to black, both over 1.5
                    // s; the game clock is paused only after both finish.
                    var overlayFadeTime = 1500u;
                    var fadeTasks = new Task[]
                    {
                        StoryOverlay.FadeTo(1, overlayFadeTime),
                        FadeBackgroundToBlack(overlayFadeTime)
                    };
                    await Task.WhenAll(fadeTasks);
                    await fadeTasks[0];
                    _app.TimeUpdater.Pause();
                    AppUI.Instance.SetPopupVisibility(false);
                    // Each label fades in over 1 s, followed by a 2 s pause except after the last
                    // label. For 5 labels that is 5 × 1 s + 4 × 2 s = 13 s if nothing is tapped.
                    for (var i = 0; i < StoryOverlay.Children.Count; i++)
                    {
                        var line = StoryOverlay.Children[i];
                        _currentStoryLine = line;
                        AppUI.Instance.SetPopupVisibility(false);
                        await line.FadeTo(1, 1000);
                        AppUI.Instance.SetPopupVisibility(false);
                        // A tap cancels the running fade and leaves opacity below 1; that marks
                        // the line as interrupted, skips its pause, and the next line is set fully
                        // visible.
                        var interrupted = line.Opacity < 1;
                        line.Opacity = 1;
                        _currentStoryLine = null;
                        if (!interrupted && i < StoryOverlay.Children.Count - 1)
                        {
                            try
                            {
                                // A tap cancels this pause and the loop moves straight on to the
                                // next label.
                                await Task.Delay(2000, _storyCancellationTokenSource.Token);
                            }
                            catch (TaskCanceledException)
                            {
                            }
                        }
                    }
                    // From here on a tap closes the overlay instead of skipping ahead.
                    _isStoryFinished = true;
                }
            });
        }

        private async void OnStoryTapped(object sender, EventArgs e)
        {
            if (!_isStoryTapped)
            {
                _isStoryTapped = true;
                // Once all lines are shown, the tap restarts the game clock, fades the overlay and
                // background back over 1 s, runs any follow-up popup, and then frees the slot for
                // the next queued chapter.
                if (_isStoryFinished)
                {
                    _app.TimeUpdater.Start();
                    var fadeTime = 1000u;
                    await Task.WhenAll(
                        StoryOverlay.FadeTo(0, fadeTime),
                        FadeBackgroundToDefault(fadeTime)
                    );
                    StoryOverlay.IsVisible = false;
                    StoryOverlay.InputTransparent = true;
                    await PostStoryEvents();
                    _currentStoryChapter = null;
                    // Cleared only after the follow-up popup has been pushed, so the next chapter
                    // cannot start while that work is still running.
                    _isDisplayingStory = false;
                    AppUI.Instance.SetPopupVisibility(true);
                }
                else
                {
                    if (_currentStoryLine != null)
                    {
                        // Stopping the fade leaves the line's opacity below 1, which the reveal
                        // loop reads as an interruption.
                        _currentStoryLine.CancelAnimations();
                    }
                    _storyCancellationTokenSource.Cancel();
                    // The cancelled source is replaced so later pauses in the same chapter still
                    // wait their full 2 s.
                    _storyCancellationTokenSource = new CancellationTokenSource();
                }
                _isStoryTapped = false;
            }
        }

        private Task FadeBackgroundToBlack(uint fadeTime)
        {
            // The starting colour comes from the current theme resource, so the fade begins from
            // what the page shows now.
            var from = (Color)Application.Current.Resources["ColorDarkBackground"];
            var to = Color.FromRgb(0, 0, 0);
            // The callback runs for each colour step and goes through SetBackgroundColor, so the
            // platform colour follows the fade.
            return ColorToExtension.ColorTo(this, from, to, (color) => SetBackgroundColor(color), fadeTime);
        }

        private Task FadeBackgroundToDefault(uint fadeTime)
        {
            var from = Color.FromRgb(0, 0, 0);
            var to = (Color)Application.Current.Resources["ColorDarkBackground"];
            return ColorToExtension.ColorTo(this, from, to, (color) => SetBackgroundColor(color), fadeTime);
        }

        private void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            // The platform theme service is optional; when none is registered, only the page
            // colour changes.
            var platformTheme = DependencyService.Get<ITheme>();
            platformTheme?.SetMainColor(color);
        }

        private async Task PostStoryEvents()
        {
            // Only built-in chapters are followed by instructions; custom chapters never show one.
            if (!_currentStoryChapter.IsCustom)
            {
                // Maps built-in chapter ids to the instructions popup shown after them; e.g.
                // closing chapter 6 shows the Supremacy instructions, and ids not in the table
                // show nothing.
                var postPopupSteps = new Dictionary<int, InstructionsPopup.Type>()
                {
                    { 0, InstructionsPopup.Type.Intro },
                    { 2, InstructionsPopup.Type.Prestige },
                    { 6, InstructionsPopup.Type.Supremacy },
                    { 11, InstructionsPopup.Type.Students },
                    { 16, InstructionsPopup.Type.Theories },
                    { 22, InstructionsPopup.Type.FinalWords },
                };
                if (postPopupSteps.TryGetValue(_currentStoryChapter.Id, out var type))
                {
                    await Popup.TryPush(Navigation, new InstructionsPopup(type));
                }
            }
        }

        /// <summary>
        /// Performs IAP verification. Shows appropriate confirmation messages on restores.
        /// </summary>
        private void CheckInAppPurchases()
        {
            var isIOS = Device.RuntimePlatform == Device.iOS;
            // The product query runs on a thread pool task, so the constructor and first layout
            // are not held up by the store.
            Task.Run(async () =>
            {
                // Only used to name the store in the error and refund popup text.
                var storeName = isIOS ? "App Store" : "Google Play Store";
                try
                {
                    var restored = false;
                    // A true result means earlier purchases were restored, which is the only case
                    // where the restore popup is shown.
                    if (await WaitAndQueryInAppProducts())
                    {
                        restored = true;
                    }
                    if (restored)
                    {
                        if (!isIOS)
                        {
                            // Restoration on Android in particular has a substantial time gap between InAppBilling.PurchaseAsync
                            // and the moment Google Play Store offers in-app purchases to Get. Probably because it first wants
                            // to check if the device has already bought the content before.
                            await Task.Delay(2000);
                        }
                        var popup = new GenericPopup(_app);
                        popup.Title = Localization.Get("InAppRestoreTitle");
                        popup.Message1 = Localization.Get("InAppRestoreMsg");
                        await Popup.TryPush(Navigation, popup);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        // A message containing "Already owned" or "Cancel", in any case, picks the
                        // refund texts; any other failure picks the generic error texts. Either
                        // way the store name is formatted into the third line.
                        var refund = ex.Message.IndexOf("Already owned", StringComparison.OrdinalIgnoreCase) >= 0
                                  || ex.Message.IndexOf("Cancel", StringComparison.OrdinalIgnoreCase) >= 0;
                        var popup = new GenericPopup(_app);
                        popup.Title = Localization.Get(refund ? "InAppRefundTitle" : "InAppErrorTitle");
                        popup.Message1 = Localization.Get(refund ? "InAppRefundMsg1" : "InAppErrorMsg1");
                        popup.Message2 = Localization.Get(refund ? "InAppRefundMsg2" : "InAppErrorMsg2");
                        popup.Message3 = Localization.Format(Localization.Get(refund ? "InAppRefundMsg3" : "InAppErrorMsg3"), storeName);
                        await Popup.TryPush(Navigation, popup);
                    });
                }
            }).ConfigureAwait(false);
        }

        private async Task CheckLatestVersion()
        {
            try
            {
                // Any failure of the version lookup is swallowed below, so OnStart always
                // continues to the next start-up step.
                if (!await CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    var popup = GenericPopup.CreateConfirmation(_app);
                    popup.Title = Localization.Get("UpdatePopupTitle");
                    popup.Message1 = Localization.Get("UpdatePopupMsg1");
                    popup.Message2 = Localization.Get("UpdatePopupMsg2");
                    // Confirming the popup opens the app's store page.
                    popup.Button1Action = async () => await CrossLatestVersion.Current.OpenAppInStore();
                    await Popup.TryPush(Navigation, popup);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
