/*
 * Shows a popup where the player can watch a rewarded video ad for a timed reward, buy or restore
 * the purchase that removes ads, and unlock three minigames by spending stars. On appearing, it
 * registers the static ad callbacks once, points the static _instance at itself, subscribes to
 * game ticks and session changes, requests an ad and refreshes its labels, button, toggle and lock
 * icons. The static ad callbacks reach the popup only through _instance. Game state is read or
 * changed through SynchronizeWithGameThread or Sync, and some label updates are posted to the main
 * thread. OnDisappearing removes the subscriptions and clears _instance unless a video is showing.
 */
using System;
using System.Threading.Tasks;
using ExponentialIdle.Common;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RewardsPopup : PopupContentView
  {
    // ########################
    // ### Public interface ###
    // ########################
    public RewardsPopup(App app)
    {
      _app = app;
      InitializeComponent();

      Title = Localization.Get("RewardsPopupTitle");
      // Both watch messages get the same two values, "dt" and "50%", but the two branches pass
      // them in opposite order.
      if (_app.Sync(() => _app.Researches.IsTheoryAvailable))
        this.WatchAdLabel.Text = Localization.Format(Localization.Get("RewardsPopupWatchMsg2"), "dt", "50%");
      else
        this.WatchAdLabel.Text = Localization.Format(Localization.Get("RewardsPopupWatchMsg"), "50%", "dt");

      // On Android the restore button is always hidden. On other platforms it stays visible until
      // UpdateWatchAdButton finds the purchase and hides it.
      if (Device.RuntimePlatform == Device.Android)
        this.RestorePurchasesButton.IsVisible = false;
    }

    public override void OnAppearing()
    {
      base.OnAppearing();

      // When the popup reappears after a video, OnDisappearing has left its subscriptions and
      // _instance in place, so setup is skipped here to avoid adding the handlers a second time.
      if (_instance == this) 
        return;

      _app.TimeUpdater.SynchronizeWithGameThread(() =>
      {
        // The ad events take static handlers and are subscribed once per process through the
        // static flag. Later popups reach them only by replacing _instance.
        if (!_hasSetCallbacks)
        {
          AppServices.Instance.Ads.Rewarded += OnRewarded;
          AppServices.Instance.Ads.Closed += OnClosed;
          AppServices.Instance.Ads.PropertyChanged += OnAdsPropertyChanged;
          _hasSetCallbacks = true;
        }

        // Static ad handlers act only on this popup; it is cleared to null when the popup
        // disappears, unless a video is showing.
        _instance = this;
        _app.TimeUpdater.TickCompleted += OnTickCompleted;
        _app.Session.PropertyChanged += OnSessionPropertyChanged;

        // The toggle shows as on only when removal is both purchased and active. Changing it
        // before the purchase starts the purchase flow instead of storing a value. After the
        // purchase it switches RemoveAdsActive.
        this.RemoveAdsToggle.Init(_app, "", "PermAd", () => _app.Session.RemoveAdsPurchased && _app.Session.RemoveAdsActive, v => 
        {
          if (!_app.Session.RemoveAdsPurchased)
            this.OnRemoveAds();
          else
            _app.Session.RemoveAdsActive = v;
        });

        // A video is requested only once tracking has been asked and ads have not been bought.
        LoadAd();

        UpdateWatchAdButton();
        UpdateTimeLabel();
        UpdateRemoveAdsToggle();
        UpdateMinigameLocks();
      });
    }

    /// <summary>
    /// While a video is showing, subscriptions and _instance stay, so the ad callbacks still reach
    /// the popup and it resumes updating when it reappears.
    /// </summary>
    public override void OnDisappearing()
    {
      if (!_isShowingAds)
      {
        _app.TimeUpdater.TickCompleted -= OnTickCompleted;
        _app.Session.PropertyChanged -= OnSessionPropertyChanged;
        _instance = null;
      }

      base.OnDisappearing();
    }

    // ###########################
    // ### XAML EVENT HANDLING ###
    // ###########################
    public async void OnWatchAdClicked(object sender, EventArgs e)
    {
      // The flag is set before any await, so if the popup disappears behind the tracking prompt or
      // the video, OnDisappearing keeps its subscriptions. A tap before tracking has been asked
      // only asks, loads an ad and refreshes the button; it does not play a video. If no video is
      // ready, the flag is cleared and nothing else happens.
      _isShowingAds = true;

      if (!HasAskedTracking())
      {
        await AskTracking();
        LoadAd();
        UpdateWatchAdButton();
        _isShowingAds = false;
      }
      else if (AppServices.Instance.Ads.IsRewardedVideoReady)
      {
        AppServices.Instance.Sound.PauseMusic();
        AppServices.Instance.Ads.ShowRewardedVideo();
      }
      else
      {
        _isShowingAds = false;
      }
    }

    private async void OnRestorePurchasesClicked(object sender, EventArgs e)
    {
      // _isRemovingAds is shared with OnRemoveAds, so only one purchase check runs at a time and
      // repeated taps are ignored.
      if (_isRemovingAds)
        return;

      AppServices.Instance.Sound.PlayClick();
      _isRemovingAds = true;

      // Only an explicit true marks the purchase. Both null and false leave the session unchanged.
      var wasRemoveAdsPurchased = await WasRemoveAdsPurchased();
      if (wasRemoveAdsPurchased.HasValue && wasRemoveAdsPurchased.Value)
        _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.RemoveAdsPurchased = true);

      _isRemovingAds = false;
    }

    public async void OnPlayFifteenClicked(object sender, EventArgs e)
    {
      AppServices.Instance.Sound.PlayClick();

      // The three minigame handlers follow one pattern with different star costs: Fifteen costs
      // 10, Torus 75 and Arrow 150.
      if (_app.Minigames.Fifteen.IsAvailable)
        ShowMinigameSelector(new FifteenGameSelector(_app));
      else
        await ShowMinigameLocked(10, () => _app.Minigames.Fifteen.IsAvailable = true);
    }

    public async void OnPlayTorusClicked(object sender, EventArgs e)
    {
      AppServices.Instance.Sound.PlayClick();

      if (_app.Minigames.Torus.IsAvailable)
        ShowMinigameSelector(new TorusGameSelector(_app));
      else
        await ShowMinigameLocked(75, () => _app.Minigames.Torus.IsAvailable = true);
    }
    
    public async void OnPlayArrowClicked(object sender, EventArgs e)
    {
      AppServices.Instance.Sound.PlayClick();

      if (_app.Minigames.Arrow.IsAvailable)
        ShowMinigameSelector(new ArrowGameSelector(_app));
      else
        await ShowMinigameLocked(150, () => _app.Minigames.Arrow.IsAvailable = true);
    }

    async void ShowMinigameSelector(PopupContentView popup)
    {
      await Popup.TryPush(Navigation, popup);
    }

    /// <summary>
    /// Example: with 12 usable stars and a cost of 10, the popup offers Yes and No, and Yes adds 10
    /// to PermanentUsedAmount and marks the minigame available. With 5 stars and a cost of 75, it
    /// shows only a Close button.
    /// </summary>
    async Task ShowMinigameLocked(int starCost, Action onBought)
    {
      var stars = _app.Sync(() => _app.Stars.UsableAmount);
      var popup = new GenericPopup(_app);
      popup.Title = Localization.Get("RewardsPopupLockedTitle");
      popup.Message1 = Localization.Format(Localization.Get("RewardsPopupLockedMsg"), starCost + "★");

      if (stars >= BigNumber.From(starCost))
      {
        popup.Message2 = Localization.Get("RewardsPopupLockedQuestion");
        popup.Button1Label = Localization.Get("GenPopupYes");
        popup.Button1Action = () =>
        {
          _app.TimeUpdater.SynchronizeWithGameThread(() =>
          {
            _app.Stars.PermanentUsedAmount += BigNumber.From(starCost);
            onBought();
          });
          // The lock icons are refreshed so the newly bought minigame loses its lock.
          UpdateMinigameLocks();
        };
        popup.Button2Label = Localization.Get("GenPopupNo");
      }
      else
      {
        popup.Message2 = Localization.Get("RewardsPopupNotEnough");
        popup.Button1Label = Localization.Get("GenPopupClose");
      }

      await Popup.TryPush(Navigation, popup);
    }

    // ######################
    // ### EVENT HANDLING ###
    // ######################
    static void OnRewarded()
    {
      // This handler is static and is registered once, so it takes the app from AppUI rather than
      // from a popup. The reward is applied and counted even when no popup is active.
      var app = AppUI.Instance.AppInstance;

      app.TimeUpdater.SynchronizeWithGameThread(() =>
      {
        app.Rewards.ApplyReward();
        app.Statistics.AdWatchedCount++;
      });

      AppUI.Instance.SaveSession();

      // _instance is copied to a local so the null check and the use see the same popup, even if
      // OnDisappearing clears the field in between.
      var instance = _instance;
      if (instance != null)
        Xamarin.Forms.Device.BeginInvokeOnMainThread(instance.UpdateWatchAdButton);
    }

    async void OnRemoveAds()
    {
      if (_isRemovingAds)
        return;

      _isRemovingAds = true;
      var wasRemoveAdsPurchased = await WasRemoveAdsPurchased();

      // A null result shows an error popup, false offers the purchase with a confirmation, and
      // true means removal is already owned and is recorded.
      if (wasRemoveAdsPurchased.HasValue)
      {
        if (!wasRemoveAdsPurchased.Value)
        {
          var popup = new GenericPopup(_app);
          popup.Title = Localization.Get("RewardsPopupPermTitle");
          popup.Message1 = Localization.Format(Localization.Get(_app.Sync(() => _app.Researches.IsTheoryAvailable) ? "RewardsPopupPermMsg2" : "RewardsPopupPermMsg"), "50%");
          popup.Message2 = Localization.Get("GenPopupContinue");
          popup.Button1Label = Localization.Get("GenPopupYes");
          popup.Button2Label = Localization.Get("GenPopupNo");
          // Only the Yes button starts the store purchase.
          popup.Button1ActionAsync = OnPurchaseRemoveAds;

          await Popup.TryPush(this.Navigation, popup);
        }
        else
          _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.RemoveAdsPurchased = true);
      }
      else
        await Popup.TryPush(this.Navigation, GenericPopup.CreateInformation(_app, Localization.Get("RewardsPopupPermErrTitle"), Localization.Get("RewardsPopupPermErrMsg")));

      _isRemovingAds = false;
    }

    async Task OnPurchaseRemoveAds()
    {
      // The success callback records the purchase, saves on the game thread, then refreshes the
      // button and toggle. The failure callback shows a popup only when the message is not blank.
      await AppServices.Instance.InAppPurchase.Purchase(InAppPurchase.ProductIdRemoveAds, () =>
      {
        _app.TimeUpdater.SynchronizeWithGameThread(() =>
        {
          _app.Session.RemoveAdsPurchased = true;
          _app.SaveSession();
        });

        UpdateWatchAdButton();
        UpdateRemoveAdsToggle();
      }, async message => 
      { 
        if (!string.IsNullOrWhiteSpace(message))
          await Popup.TryPush(this.Navigation, GenericPopup.CreateInformation(_app, Localization.Get("RewardsPopupPermErrTitle"), message));
      });
    }

    public async Task<bool?> WasRemoveAdsPurchased()
    {
      return await AppServices.Instance.InAppPurchase.WasItemPurchased(InAppPurchase.ProductIdRemoveAds, async message =>
      {
        if (!string.IsNullOrWhiteSpace(message))
          await Popup.TryPush(this.Navigation, GenericPopup.CreateInformation(_app, Localization.Get("RewardsPopupPermErrTitle"), message));
      });
    }

    /// <summary>
    /// Clears the showing flag on the active popup, resumes the music paused in OnWatchAdClicked,
    /// preloads the next video and refreshes the time label so the new reward time appears.
    /// </summary>
    static void OnClosed()
    {
      var instance = _instance;
      if (instance != null)
        instance._isShowingAds = false;

      AppServices.Instance.Sound.PlayMusic();
      AppServices.Instance.Ads.LoadRewardedVideo(Ads.RewardType.TimeReward);

      if (instance != null)
        AppUI.Instance.AppInstance.TimeUpdater.SynchronizeWithGameThread(instance.UpdateTimeLabel);
    }

    bool HasAskedTracking()
    {
      var trackingManager = DependencyService.Get<ITrackingManager>();
      // When no tracking manager is registered, tracking counts as already asked, so ads load and
      // show without a prompt.
      return trackingManager == null || trackingManager.HasAsked();
    }

    async Task AskTracking()
    {
      var trackingManager = DependencyService.Get<ITrackingManager>();
      if (trackingManager != null)
        await trackingManager.Ask();
    }

    void LoadAd()
    {
      if (HasAskedTracking() && !_app.Session.RemoveAdsPurchased)
        AppServices.Instance.Ads.LoadRewardedVideo(Ads.RewardType.TimeReward);
    }

    void OnTickCompleted()
    {
      UpdateTimeLabel();
    }

    static void OnAdsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only changes in video readiness matter here, and they are ignored while no popup is
      // active.
      if ((e.PropertyName == nameof(AppServices.Instance.Ads.IsRewardedVideoReady)) && (_instance != null))
        _instance.UpdateWatchAdButton();
    }

    private void OnSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // A change in purchase or activation state refreshes both the watch-ad area and the toggle
      // prefix.
      if ((e.PropertyName == nameof(Session.RemoveAdsPurchased)) || (e.PropertyName == nameof(Session.RemoveAdsActive)))
      {
        UpdateWatchAdButton();
        UpdateRemoveAdsToggle();
      }
    }

    // #######################
    // ### MISC PROPERTIES ###
    // #######################
    private App _app;
    /// <summary>
    /// Set while a purchase or restore check is in progress, so overlapping taps are ignored.
    /// </summary>
    private bool _isRemovingAds;
    /// <summary>
    /// Set while a tracking prompt or video may cover the popup, so OnDisappearing keeps its
    /// subscriptions until OnClosed or the tracking branch clears it.
    /// </summary>
    private bool _isShowingAds;

    static bool _hasSetCallbacks;
    static RewardsPopup _instance;

    // #################
    // ### UI UPDATE ###
    // #################
    private void UpdateWatchAdButton()
    {
      // After the purchase, the watch-ad controls and restore button are hidden, and the message
      // is shown only while removal is active. Otherwise, the button is shown while more reward
      // can be earned and the max label takes its place when not. The spinner shows while no video
      // is ready once tracking has been asked, and it dims the button to half opacity.
      var removeAdsPurchased = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.RemoveAdsPurchased);

      if (removeAdsPurchased)
      {
        this.TimeLabel.IsVisible = false;
        this.WatchAdButtonLayout.IsVisible = false;
        this.MaxRewardLabel.IsVisible = false;
        this.RestorePurchasesButton.IsVisible = false;
        this.WatchAdLabel.IsVisible = _app.Sync(() => _app.Session.RemoveAdsActive);
        
        if (_app.Sync(() => _app.Researches.IsTheoryAvailable))
          this.WatchAdLabel.Text = Localization.Format(Localization.Get("RewardsPopupWatchMsg4"), "dt", "50%");
        else
          this.WatchAdLabel.Text = Localization.Format(Localization.Get("RewardsPopupWatchMsg3"), "dt", "50%");
      }
      else
      {
        var canHaveReward = _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Rewards.CanHaveReward());
        this.WatchAdButtonLayout.IsVisible = canHaveReward;
        this.MaxRewardLabel.IsVisible = !canHaveReward;
        this.WaitingAdIndicator.IsVisible = !AppServices.Instance.Ads.IsRewardedVideoReady && HasAskedTracking();
        this.WatchAdButton.Opacity = this.WaitingAdIndicator.IsVisible ? 0.5 : 1;
      }
    }

    private void UpdateTimeLabel()
    {
      // The end time is read on the calling thread and the text is built on the main thread.
      // Example: 26 h 5 min 3 s remaining gives "26:05:03". Because TotalHours is cast to int,
      // hours past 24 are not wrapped.
      var isRewardActive = _app.Rewards.EndTime.HasValue;
      var rewardEndTime = isRewardActive ? _app.Rewards.EndTime.Value : DateTime.UtcNow;

      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        if (isRewardActive)
        {
          var remaining = rewardEndTime - DateTime.UtcNow;
          this.TimeLabel.Text = Localization.Format(Localization.Get("RewardsPopupHaveTime"), (int)remaining.TotalHours + ":" + remaining.Minutes.ToString("D2") + ":" + remaining.Seconds.ToString("D2"));
          this.TimeLabel.IsVisible = true;
        }
        else
        {
          this.TimeLabel.IsVisible = false;
        }
      });
    }

    private void UpdateRemoveAdsToggle()
    {
      // The session values are read on the caller's thread before the toggle text is posted to the
      // main thread.
      var removeAdsPurchased = _app.Session.RemoveAdsPurchased;
      var price = _app.Session.RemoveAdsLocalizedPrice;

      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        if (removeAdsPurchased)
          this.RemoveAdsToggle.SetPrefix(Localization.Get("RewardsPopupPermText"));
        else
          this.RemoveAdsToggle.SetPrefix(Localization.Format(Localization.Get("RewardsPopupPermTextPrice"), price));
      });
    }

    private void UpdateMinigameLocks()
    {
      // A lock icon is visible for each minigame that has not yet been unlocked.
      this.FifteenLock.IsVisible = !_app.Minigames.Fifteen.IsAvailable;
      this.TorusLock.IsVisible = !_app.Minigames.Torus.IsAvailable;
      this.ArrowLock.IsVisible = !_app.Minigames.Arrow.IsAvailable;
    }
  }
}
