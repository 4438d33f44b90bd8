/*
 * Wraps the rewarded-video calls of the MTAdmob plugin. The constructor hooks the plugin's events
 * once. LoadRewardedVideo picks an ad unit by reward type and platform, and ShowRewardedVideo
 * plays the loaded ad. The plugin's load and close events raise a change notice for
 * IsRewardedVideoReady, so bindings query the plugin again. The Rewarded and Closed delegates that
 * callers assign run when the user earns the reward and when the ad closes.
 */
using System;
using Xamarin.Forms;

namespace ExponentialIdle
{
    public class Ads : NotifyPropertyChangedBase
    {
        /// <summary>
        /// These are plain delegate fields, not events, so assigning one replaces any earlier
        /// handler; both may be null because they are invoked with ?.Invoke.
        /// </summary>
        public Action Rewarded;
        public Action Closed;

        public enum RewardType
        {
            TimeReward,
            PrestigeReward,
            IdleReward,
        };

        public bool IsRewardedVideoReady => MarcTron.Plugin.CrossMTAdmob.Current.IsRewardedLoaded();

        public Ads()
        {
            // If the plugin throws NotImplementedException here, construction still succeeds;
            // handlers attached before the throw stay attached and the rest are skipped.
            try
            {
                MarcTron.Plugin.CrossMTAdmob.Current.UserPersonalizedAds = true;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedLoaded += OnRewardedVideoAdLoaded;
                MarcTron.Plugin.CrossMTAdmob.Current.OnUserEarnedReward += (s, e) =>
                {
                    Rewarded?.Invoke();
                };
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedClosed += OnRewardedVideoAdClosed;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedFailedToLoad += OnRewardedVideoAdFailedToLoad;
            }
            catch (NotImplementedException)
            {
            }
        }

        private void OnRewardedVideoAdFailedToLoad(object sender, MarcTron.Plugin.Extra.MTEventArgs e)
        {
            Console.WriteLine(e.ToString());
        }

        public void LoadRewardedVideo(RewardType type)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // The final else runs only for a RewardType value outside the three named members,
                // and that value falls back to the time-reward unit.
                if (type == RewardType.TimeReward)
                {
                    LoadRewardedVideo(@"YOUR_ANDROID_TIME_REWARD_AD_UNIT_ID");
                }
                else if (type == RewardType.PrestigeReward)
                {
                    LoadRewardedVideo(@"YOUR_ANDROID_PRESTIGE_REWARD_AD_UNIT_ID");
                }
                else if (type == RewardType.IdleReward)
                {
                    LoadRewardedVideo(@"YOUR_ANDROID_IDLE_REWARD_AD_UNIT_ID");
                }
                else
                {
                    LoadRewardedVideo(@"YOUR_ANDROID_TIME_REWARD_AD_UNIT_ID");
                }
            }
            else
            {
                LoadRewardedVideo(@"YOUR_IOS_REWARD_AD_UNIT_ID");
            }        
        }

        public void LoadRewardedVideo(string adUnitID)
        {
            // Skips the request while any rewarded ad is loaded, so an ad loaded for one reward
            // type is the one shown for a later type.
            if (!MarcTron.Plugin.CrossMTAdmob.Current.IsRewardedLoaded())
            {
                MarcTron.Plugin.CrossMTAdmob.Current.LoadRewarded(adUnitID);
            }
        }

        public void ShowRewardedVideo()
        {
            MarcTron.Plugin.CrossMTAdmob.Current.ShowRewarded();
        }

        #region Advertising callbacks

        void OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsRewardedVideoReady));
        }

        void OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            // Notifies before invoking Closed, so a Closed handler that reads IsRewardedVideoReady
            // sees the plugin's state after the ad closed.
            OnPropertyChanged(nameof(IsRewardedVideoReady));
            Closed?.Invoke();
        }

        #endregion
    }
}
