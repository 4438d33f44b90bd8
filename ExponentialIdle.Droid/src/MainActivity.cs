/*
 * Android entry activity that sets up the platform plugins, computes a text-scaling correction for
 * the shared UI, and builds the game-services object that the UI receives before it is loaded.
 * Lifecycle events are forwarded to that services object: it is started in OnStart, stopped in
 * OnStop and given activity results. OnPause points the background save worker at the running app
 * instance and then queues one save job. Back presses send the task to the background on the root
 * page; otherwise the popup plugin handles them.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using MarcTron.Plugin;
using Plugin.CurrentActivity;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rg.Plugins.Popup;

using AndroidX.AppCompat.App;
using Android.Runtime;
using Android.Content;

using Xamarin.Essentials;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AndroidX.Work;
using Android.Views;
using AndroidX.Core.View;

namespace ExponentialIdle.Droid {
    /// <summary>
    /// Because size and orientation changes are declared as handled, the activity is not recreated
    /// on rotation, so the setup in OnCreate runs once per instance.
    /// </summary>
    [Activity(Label = "Exponential Idle", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class MainActivity : FormsAppCompatActivity {
        /// <summary>
        /// Stays null until OnCreate reaches its construction, so every lifecycle method checks for
        /// null before forwarding to it.
        /// </summary>
        GameServices _gameServices;

        protected override void OnCreate(Bundle savedInstanceState) {
            // These layouts must be assigned before base.OnCreate, which inflates them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Forces the light theme whatever the system night-mode setting is.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            Forms.SetTitleBarVisibility(this, AndroidTitleBarVisibility.Never);
            CrossMTAdmob.Current.Init(this, "ca-app-pub-0000000000000000~0000000000");
            base.OnCreate(savedInstanceState);
            Theme.Init(this);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Popup.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            _ = Xamarin.Essentials.Platform.AppContext;
            _ = Xamarin.Essentials.Platform.CurrentActivity;
            // Runs after Platform.Init because the scale calculation reads DeviceInfo.
            UI.NonFontScalingFactor = GetSamsungAndroid12Scale();


            Session.DefaultRemoveAdsLocalizedPrice = "1.99CA$";
            Session.DefaultDonate1LocalizedPrice = "0.99CA$";
            Session.DefaultDonate2LocalizedPrice = "2.99CA$";
            Session.DefaultDonate3LocalizedPrice = "4.99CA$";
            _gameServices = new GameServices(this);

            var app = new ExponentialIdle.View.AppUI(_gameServices);
            
            LoadApplication(app);
        }

        /// <summary>
        /// Returns 1 unless the OS-skin version, Android major version and manufacturer all match.
        /// It then divides the max-bounds value by the app-bounds value and clamps the result to
        /// the range 0.5 to 2. Each value is the text between the first '-' and the next ',' after
        /// its marker, so "Rect(0, 0 - 1080, 2400)" yields 1080. For example, 1080 over 720 gives
        /// 1.5. A missing marker makes Substring throw, and the catch then returns 1.
        /// </summary>
        private double GetSamsungAndroid12Scale() {
            try {
                if(GetOneUiVersion() != "4.0") {
                    return 1;
                }

                if(DeviceInfo.Version.Major < 12) {
                    return 1;
                }

                if(DeviceInfo.Manufacturer.ToLower() != "samsung") {
                    return 1;
                }

                var configuration = this.Resources.Configuration.ToString();
                var maxBoundStrFull = configuration.Substring(configuration.IndexOf("mMaxBounds"));
                var maxBoundYStr = maxBoundStrFull.Split('-')[1].Split(',')[0];
                var appBoundStrFull = configuration.Substring(configuration.IndexOf("mAppBounds"));
                var appBoundYStr = appBoundStrFull.Split('-')[1].Split(',')[0];
                var maxBound = Int32.Parse(maxBoundYStr);
                var appBound = Int32.Parse(appBoundYStr);

                if(maxBound <= 0 || appBound <= 0) {
                    return 1;
                }

                return Math.Max(0.5, Math.Min(maxBound / (double)appBound, 2));
            }catch(System.Exception) {
                return 1;
            }
        }

        public string GetOneUiVersion() {
            if(isSemAvailable()) {
                // Reads the platform constant by reflection and subtracts 90000. A value of 130000
                // leaves 40000, which becomes "4" (40000/10000) plus "." plus "0"
                // ((40000%10000)/100), giving "4.0".
                int semOneUiPlatformInt = new Android.OS.Build.VERSION().Class.GetDeclaredField("SEM_PLATFORM_INT").GetInt(null) - 90000;
                if(semOneUiPlatformInt >= 0) {
                    return (semOneUiPlatformInt / 10000).ToString() + "." + ((semOneUiPlatformInt % 10000) / 100).ToString();
                }
            }
            // An empty string means the features are absent or the offset value was negative.
            return "";
        }

        /// <summary>
        /// True only when the context exists and either of the two system feature names is
        /// reported.
        /// </summary>
        public bool isSemAvailable() {
            return ApplicationContext != null &&
                   (ApplicationContext.PackageManager.HasSystemFeature("com.samsung.feature.samsung_experience_mobile")
                    || ApplicationContext.PackageManager.HasSystemFeature("com.samsung.feature.samsung_experience_mobile_lite"));
        }

        public override void OnAttachedToWindow() {
            base.OnAttachedToWindow();

            try {
                WindowInsets insets = Window.DecorView.RootWindowInsets;
                if(insets != null) {
                    if(insets.DisplayCutout != null) {
                        // The computed top inset is discarded. Only the presence of a cutout
                        // decides whether the fullscreen flag is swapped.
                        _ = insets.DisplayCutout.SafeInsetTop / DeviceDisplay.MainDisplayInfo.Density;

                        Window.ClearFlags(WindowManagerFlags.Fullscreen);
                        Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                    }
                }
            }
            catch(Exception) { }
        }

        protected override void OnPause() {
            // The static field must be set before the job is queued so that the worker sees the
            // current app instance.
            SaveWorker.App = View.AppUI.Instance.AppInstance;
            OneTimeWorkRequest workRequest = OneTimeWorkRequest.From<SaveWorker>();
            WorkManager.GetInstance(ApplicationContext).Enqueue(workRequest);

            base.OnPause();
        }

        protected override void OnStart() {
            base.OnStart();
            if(_gameServices != null) {
                _gameServices.Start();
            }
        }

        protected override void OnStop() {
            if(_gameServices != null) {
                _gameServices.Stop();
            }

            base.OnStop();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
            // Passes the result to Xamarin.Essentials so that its pending permission requests can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed() {
            var currentPage = Xamarin.Forms.Application.Current.MainPage;

            //close app
            if(currentPage is NavigationPage navPage &&
                navPage.Navigation.NavigationStack.Count == 1 &&
                navPage.Navigation.ModalStack.Count == 0 &&
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0) {
                // Moves the task behind others instead of finishing the activity, so the game
                // state stays in memory.
                MoveTaskToBack(true);
                return;
            }

            //close popup in order of last added
            Popup.SendBackPressed(() => {
                // Runs the default back handling as the callback when the popup plugin passes
                // control back.
                base.OnBackPressed();
            });
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
            if(_gameServices != null) {
                // Forwarded after the base call, which leaves the game services to match request
                // codes.
                _gameServices.OnActivityResult(requestCode, resultCode, data);
            }
        }
    }
}
