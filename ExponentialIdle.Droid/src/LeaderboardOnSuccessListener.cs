/*
 * Success listener for the task that fetches the leaderboard UI intent; it launches that intent
 * from the activity stored in Activity. The launch uses a fixed request code, and nothing in the
 * listener reads the result.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Common.Apis;
using Android.Gms.Games;
using Android.Gms.Games.LeaderBoard;
using Android.Gms.Games.Stats;
using ExponentialIdle.Droid;
using ExponentialIdle.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Android.Gms.Games.Achievement;
using Android.Runtime;
using Android.Gms.Tasks;
using static Android.Gms.Common.Apis.GoogleApiClient;
using Java.IO;
using Android.Graphics;
using Android.Gms.Common;
using Android.Gms.Games.SnapShot;
using Xamarin.Essentials;
using Android.Gms.Common.Api.Internal;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Auth.Api;
using Android.Graphics.Drawables;
using System.Diagnostics;
using static Android.Gms.Common.Apis.GoogleApiClient.Builder;
using AndroidX.Fragment.App;

namespace ExponentialIdle.Droid
{
    public class LeaderboardOnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {
        private const int RC_LEADERBOARD_UI = 9004;

        /// <summary>
        /// Must be set before the task succeeds, or OnSuccess has no activity to launch from;
        /// GameServices sets it when it creates the listener.
        /// </summary>
        public Activity Activity { get; set; }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The task result is the leaderboard intent, cast from the Java object passed to the
            // callback.
            Activity.StartActivityForResult(result as Intent, RC_LEADERBOARD_UI);
        }
    }
}
