/*
 * Connects the game to Google Play Games for sign-in, sign-out, showing leaderboards and
 * submitting scores. A GoogleApiClient is built lazily and auto-managed by the activity. Sign-in
 * runs silently in Start when a stored preference says an earlier attempt happened; otherwise it
 * runs through the sign-in activity, whose result comes back through OnActivityResult. The result
 * handlers update IsSignedIn, store that preference and raise events. Score submissions need
 * IsSignedIn, no PreventSubmission and a last signed-in account, and they attach a tag built from
 * play statistics.
 */
using System;
using System.Linq;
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
    public class GameServices : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, Android.Gms.Common.Api.Internal.IConnectionCallbacks, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable, GoogleApiClient.IOnConnectionFailedListener, Android.Gms.Common.Api.Internal.IOnConnectionFailedListener, IGameServices
    {
        /// <summary>
        /// Changed only by HandleSignInResult and HandleSignOutResult, and checked before every
        /// score submission.
        /// </summary>
        public bool IsSignedIn { get; private set; }

        /// <summary>
        /// While true, scores are dropped before they reach any leaderboard.
        /// </summary>
        public bool PreventSubmission { get; set; }

        public event System.EventHandler OnSignedIn;

        public event Action<string> OnSignInFailed;

        public event System.EventHandler OnSignedOut;

        public event System.EventHandler OnSignOutFailed;

        /// <summary>
        /// Null until CreateClient first runs, from Start with a stored sign-in or from SignIn;
        /// until then Stop and SignOut do nothing.
        /// </summary>
        private GoogleApiClient _client;

        private Activity _activity;

        public GameServices(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Request code that OnActivityResult matches to pick out the sign-in activity's result.
        /// </summary>
        private const int RC_SIGN_IN = 9001;
        const string LEADERBOARD_HIGH_SCORE_ID = "YOUR_HIGH_SCORE_LEADERBOARD_ID";
        const string LEADERBOARD_15_PUZZLE_EASY_ID = "YOUR_15_PUZZLE_EASY_LEADERBOARD_ID";
        const string LEADERBOARD_15_PUZZLE_MEDIUM_ID = "YOUR_15_PUZZLE_MEDIUM_LEADERBOARD_ID";
        const string LEADERBOARD_15_PUZZLE_HARD_ID = "YOUR_15_PUZZLE_HARD_LEADERBOARD_ID";
        const string LEADERBOARD_TORUS_PUZZLE_EASY_ID = "YOUR_TORUS_PUZZLE_EASY_LEADERBOARD_ID";
        const string LEADERBOARD_TORUS_PUZZLE_MEDIUM_ID = "YOUR_TORUS_PUZZLE_MEDIUM_LEADERBOARD_ID";
        const string LEADERBOARD_TORUS_PUZZLE_HARD_ID = "YOUR_TORUS_PUZZLE_HARD_LEADERBOARD_ID";
        const string LEADERBOARD_ARROW_PUZZLE_EASY_ID = "YOUR_ARROW_PUZZLE_EASY_LEADERBOARD_ID";
        const string LEADERBOARD_ARROW_PUZZLE_MEDIUM_ID = "YOUR_ARROW_PUZZLE_MEDIUM_LEADERBOARD_ID";
        const string LEADERBOARD_ARROW_PUZZLE_HARD_ID = "YOUR_ARROW_PUZZLE_HARD_LEADERBOARD_ID";
        const string LEADERBOARD_ARROW_PUZZLE_EXPERT_ID = "YOUR_ARROW_PUZZLE_EXPERT_LEADERBOARD_ID";

        private void CreateClient()
        {
            if ((_client == null))
            {
                // This object serves as both the connection and the failure callback.
                // EnableAutoManage ties connecting and disconnecting to the activity's lifecycle.
                GoogleSignInOptions options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultGamesSignIn).Build();

                _client = new GoogleApiClient.Builder(_activity, this, this)
                     .EnableAutoManage(_activity as FragmentActivity, this)
                     .AddApi(Android.Gms.Auth.Api.Auth.GOOGLE_SIGN_IN_API, options)
                     .AddApi(GamesClass.API)
                     .AddScope(GamesClass.ScopeGames)
                     .Build();
            }
        }

        public void Start()
        {
            // Silent sign-in runs only if the stored flag is set. With no earlier attempt, the
            // user stays signed out until SignIn is called.
            if (WasSignedIn())
            {
                CreateClient();
                var pendingResult = Android.Gms.Auth.Api.Auth.GoogleSignInApi.SilentSignIn(_client);

                Action<Android.Gms.Common.Apis.IResult> callback = (r) => HandleSignInResult(r as GoogleSignInResult);
                // A result that is already available is handled at once; otherwise the callback is
                // registered. In both cases HandleSignInResult receives a GoogleSignInResult, or
                // null if the cast fails.
                if (pendingResult.IsDone)
                {
                    callback((pendingResult.Get() as Android.Gms.Common.Apis.IResult));
                }
                else
                {
                    pendingResult.SetResultCallback<Android.Gms.Common.Apis.IResult>(callback);
                }
            }
        }

        public void Stop()
        {
            if (_client != null)
            {
                _client.Disconnect();
            }
        }

        public void SignIn()
        {
            CreateClient();
            Intent signInIntent = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInIntent(_client);
            // The outcome is handled only when the activity passes it on to OnActivityResult with
            // RC_SIGN_IN.
            _activity.StartActivityForResult(signInIntent, RC_SIGN_IN);
        }

        public void SignOut()
        {
            if (_client != null)
            {
                // HandleSignOutResult ignores its argument, so once the call completes the user is
                // marked signed out and OnSignedOut is raised whatever the status.
                Action<Android.Gms.Common.Apis.IResult> callback = (r) => HandleSignOutResult(r as GoogleSignInResult);
                Android.Gms.Auth.Api.Auth.GoogleSignInApi.SignOut(_client).SetResultCallback<Android.Gms.Common.Apis.IResult>(callback);
            }
        }

        public bool ShowLeaderboard()
        {
            // Checks the last signed-in account rather than IsSignedIn, so false means only that
            // no account is known.
            var account = GoogleSignIn.GetLastSignedInAccount(_activity);
            if (account == null)
            {
                return false;
            }
            // The intent is fetched asynchronously and the listener starts it when ready, so true
            // means only that the request was made.
            GamesClass.GetLeaderboardsClient(_activity, account).GetAllLeaderboardsIntent().AddOnSuccessListener(new LeaderboardOnSuccessListener() { Activity = _activity });

            return true;
        }

        private void SubmitScore(string leaderboardId, long score, string scoreTag)
        {
            // Returns without error when not signed in or when submission is blocked, so callers
            // cannot tell the score was dropped.
            if (!IsSignedIn || PreventSubmission)
            {
                return;
            }

            GoogleSignInAccount googleSignInAccount = Android.Gms.Auth.Api.SignIn.GoogleSignIn.GetLastSignedInAccount(_activity);
            if (googleSignInAccount == null)
            {
                return;
            }
            GamesClass.GetLeaderboardsClient(_activity, googleSignInAccount).SubmitScoreImmediate(leaderboardId, score, scoreTag);
        }

        public void SubmitScore(double score, Statistics statistics, Session session, double highestOfficialCT)
        {
            // Truncates toward zero after scaling: a score of 12.3456 is sent as 12345.
            long scoreInThousandths = (long)(score * 1000);

            DateTime installationTime = statistics.InstallationTime;
            DateTime playingTime = DateTime.Now.ToUniversalTime();
            double elapsedGameTime = statistics.RealElapsedGameTime;
            double elapsedOnlineTime = statistics.RealElapsedOnlineTime;
            long highestOfficialCTL = (long)highestOfficialCT;

            // The char '7' concatenated with strings forms the tag. It holds two-digit year (Year
            // % 1000), month and day for the install time and the current UTC time, then game and
            // online time divided by 60 and truncated, each at least six digits (7200 gives
            // "000120"), then highestOfficialCT at least four digits, then "E" if the session was
            // edited.
            string timeTag = '7' + (installationTime.Year % 1000).ToString("00") + installationTime.Month.ToString("00") + installationTime.Day.ToString("00") + (playingTime.Year % 1000).ToString("00") + playingTime.Month.ToString("00") + playingTime.Day.ToString("00") + ((long)(elapsedGameTime / 60d)).ToString("D6") + ((long)(elapsedOnlineTime / 60d)).ToString("D6") + highestOfficialCTL.ToString("D4") + (session.Edited ? "E" : "");
            // D6 and D4 only pad and never cut, so large values make the tag longer; it is cut to
            // at most 63 characters.
            timeTag = timeTag.Substring(0, System.Math.Min(63, timeTag.Length));

            SubmitScore(LEADERBOARD_HIGH_SCORE_ID, scoreInThousandths, timeTag);
        }

        private void SubmitTimeScore(string leaderboardId, double milliseconds, long moves, Session session)
        {
            // Truncated toward zero: 1234.9 ms is sent as 1234.
            long roundedScore = (long)milliseconds;

            // For 42 moves the tag is "200042", or "200042E" for an edited session; moves above
            // 99999 just add digits.
            string infoTag = '2' + moves.ToString("D5") + (session.Edited ? "E" : "");
            infoTag = infoTag.Substring(0, System.Math.Min(63, infoTag.Length));

            SubmitScore(leaderboardId, roundedScore, infoTag);
        }

        public void Submit15PuzzleEasyScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_15_PUZZLE_EASY_ID, milliseconds, moves, session);
        }

        public void Submit15PuzzleMediumScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_15_PUZZLE_MEDIUM_ID, milliseconds, moves, session);
        }

        public void Submit15PuzzleHardScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_15_PUZZLE_HARD_ID, milliseconds, moves, session);
        }

        public void SubmitTorusPuzzleEasyScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_TORUS_PUZZLE_EASY_ID, milliseconds, moves, session);
        }

        public void SubmitTorusPuzzleMediumScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_TORUS_PUZZLE_MEDIUM_ID, milliseconds, moves, session);
        }

        public void SubmitTorusPuzzleHardScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_TORUS_PUZZLE_HARD_ID, milliseconds, moves, session);
        }

        public void SubmitArrowPuzzleEasyScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_ARROW_PUZZLE_EASY_ID, milliseconds, moves, session);
        }

        public void SubmitArrowPuzzleMediumScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_ARROW_PUZZLE_MEDIUM_ID, milliseconds, moves, session);
        }

        public void SubmitArrowPuzzleHardScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_ARROW_PUZZLE_HARD_ID, milliseconds, moves, session);
        }

        public void SubmitArrowPuzzleExpertScore(double milliseconds, long moves, Session session)
        {
            SubmitTimeScore(LEADERBOARD_ARROW_PUZZLE_EXPERT_ID, milliseconds, moves, session);
        }

        /// <summary>
        /// A null result is ignored. Any non-null result, even a failed one, sets the stored flag,
        /// so the next Start tries silent sign-in again.
        /// </summary>
        public void HandleSignInResult(GoogleSignInResult result)
        {
            if (result != null)
            {
                IsSignedIn = result.IsSuccess;
                SetWasSignedIn(true);

                if (result.IsSuccess)
                {
                    OnSignedIn?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    System.Console.WriteLine("Status: " + result?.Status);
                    OnSignInFailed?.Invoke("An error occured.");
                }
            }
        }

        public void HandleSignOutResult(GoogleSignInResult result)
        {
            IsSignedIn = false;
            SetWasSignedIn(false);
            OnSignedOut?.Invoke(this, EventArgs.Empty);
        }

        public void OnConnected(Bundle connectionHint)
        {
            System.Console.WriteLine("Connected");
        }

        public void OnConnectionSuspended(int cause)
        {
            System.Console.WriteLine("Connection Suspended");
        }
        /// <summary>
        /// Clearing the flag stops the next Start from trying silent sign-in.
        /// </summary>
        public void OnConnectionFailed(ConnectionResult result)
        {
            SetWasSignedIn(false);
            System.Console.WriteLine("Connection Failed");
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == RC_SIGN_IN)
            {
                var signInResult = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                HandleSignInResult(signInResult);
            }
        }

        private bool WasSignedIn()
        {
            // Shares the preference file and key with SetWasSignedIn; the value defaults to false
            // when it has never been written.
            var prefs = _activity.GetSharedPreferences("googleplayservicessettings", FileCreationMode.Private);
            return prefs.GetBoolean("WasSignedIn", false);
        }

        private void SetWasSignedIn(bool wasSignedIn)
        {
            using (var prefs = _activity.GetSharedPreferences("googleplayservicessettings", FileCreationMode.Private))
            {
                using (var prefsEditor = prefs.Edit())
                {
                    prefsEditor.PutBoolean("WasSignedIn", wasSignedIn);
                    // Commit writes synchronously, so WasSignedIn sees the new value straight
                    // away.
                    prefsEditor.Commit();
                }
            }
        }
    }
}
