// Stand-in for the MarcTron AdMob plugin: there is no ad network here, so a rewarded ad is blank.
// It loads at once, and showing it rewards the user and closes it at once.
using System;
using MarcTron.Plugin.Extra;

namespace MarcTron.Plugin.Extra
{
    public class MTEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString() => $"Ad error {ErrorCode}: {ErrorMessage}";
    }
}

namespace MarcTron.Plugin
{
    public interface IMTAdmob
    {
        bool UserPersonalizedAds { get; set; }

        event EventHandler OnRewardedLoaded;
        event EventHandler<MTEventArgs> OnRewardedFailedToLoad;
        event EventHandler<MTEventArgs> OnUserEarnedReward;
        event EventHandler OnRewardedClosed;

        bool IsRewardedLoaded();
        void LoadRewarded(string adUnitId);
        void ShowRewarded();
    }

    public static class CrossMTAdmob
    {
        public static IMTAdmob Current { get; } = new BlankAds();

        class BlankAds : IMTAdmob
        {
            bool _isLoaded;

            public bool UserPersonalizedAds { get; set; }

            public event EventHandler OnRewardedLoaded;
            public event EventHandler<MTEventArgs> OnRewardedFailedToLoad;
            public event EventHandler<MTEventArgs> OnUserEarnedReward;
            public event EventHandler OnRewardedClosed;

            public bool IsRewardedLoaded() => _isLoaded;

            public void LoadRewarded(string adUnitId)
            {
                _isLoaded = true;
                OnRewardedLoaded?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Does nothing while no ad is loaded, like the plugin.
            /// </summary>
            public void ShowRewarded()
            {
                if (!_isLoaded)
                    return;
                _isLoaded = false;
                OnUserEarnedReward?.Invoke(this, new MTEventArgs());
                OnRewardedClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
