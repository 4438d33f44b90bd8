/*
 * Serves as the application root of a Xamarin.Forms idle game. It builds the game model (App),
 * loads the saved session and drives the lifecycle: sleeping pauses the time updater, the music
 * and the one-minute autosave, and resuming replays offline time. That replay happens either
 * inline through the game thread or behind a SplashScreen when the player was away over two
 * minutes or it is the first launch. _mainPage, _isInSplashScreen, _isInBackground and
 * _scheduleCatchUp are shared by OnSleep, OnResume and the splash completion callback, so a resume
 * that arrives mid-splash is deferred and replayed. The class also writes theme colours, localized
 * strings, scaled font sizes and right-to-left layout values into Application.Current.Resources,
 * and loads extra typefaces into CSharpMath for some languages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ExponentialIdle.Common;
using Rg.Plugins.Popup.Services;
using Typography.OpenFont.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Timer = System.Timers.Timer;

namespace ExponentialIdle.View
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class AppUI : Xamarin.Forms.Application
    {
        /// <summary>
        /// Game model created in Init; RestartApp keeps this object and calls Restart on it rather
        /// than replacing it.
        /// </summary>
        private App _app;
        /// <summary>
        /// Null while only the first-launch language prompt is shown and briefly during RestartApp;
        /// Sleep, OnSleep and OnResume check it, so lifecycle events do nothing until the game page
        /// exists.
        /// </summary>
        private MainPage _mainPage;
        /// <summary>
        /// True from the moment CatchUp pushes the offline-progress splash until its completion
        /// callback runs; OnSleep skips saving and OnResume defers catch-up while it is set.
        /// </summary>
        private bool _isInSplashScreen;
        /// <summary>
        /// Set by OnSleep and cleared by OnResume; the splash completion callback reads it so it
        /// does not start the page, timers or music while the app is in the background.
        /// </summary>
        private bool _isInBackground;
        /// <summary>
        /// Set by OnResume when a resume arrives during the splash; the splash completion callback
        /// then runs CatchUp again instead of finishing.
        /// </summary>
        private bool _scheduleCatchUp;
        /// <summary>
        /// UpdateLayoutResources runs once before InitializeComponent; this flag makes it skip the
        /// part that reads FontFamilyCMURegular and FontFamilyCMUBold until the component has been
        /// initialized.
        /// </summary>
        private bool _isComponentInitialized;

        /// <summary>
        /// Assigned in the constructor so other code can reach the running application object
        /// statically.
        /// </summary>
        public static AppUI Instance { get; private set; }

        public App AppInstance => _app;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why OnAutoSave
        /// goes through SaveSession and its SynchronizeWithGameThread call.
        /// </summary>
        private Timer _autoSaveTimer = new Timer();
        /// <summary>
        /// Typefaces keyed by font file name, consulted by InitFonts before it reads a font from
        /// the assembly's embedded resources.
        /// </summary>
        private Dictionary<string, Typography.OpenFont.Typeface> _typefaces = new Dictionary<string, Typography.OpenFont.Typeface>();

        /// <summary>
        /// Used both as the Preferences key and as its stored value; only whether the key is
        /// present is ever checked.
        /// </summary>
        private string _crashFlag = "CrashFlag";

        /// <summary>
        /// The order matters: languages exist before anything reads them, AppServices exists before
        /// the resource writers read its UI scale, and the resources are written before
        /// InitializeComponent.
        /// </summary>
        public AppUI( IGameServices gameServices )
        {
            Localization.CreateLanguages();

            // The flag is set while the app is in the foreground (here and in OnResume) and
            // removed in OnSleep, so finding it at startup means the previous run ended without
            // reaching OnSleep.
            bool hasCrashedLastRun = Preferences.ContainsKey( _crashFlag );
            hasCrashedLastRun = false;
            Preferences.Set( _crashFlag, _crashFlag );

            Instance = this;

            // UpdateNumericResources below reads AppServices.Instance.UI, so this has to come
            // first.
            AppServices.Instance =  new AppServices( gameServices );

            Popup.Init();
            Culture.SetThreadDefaultCulture();

            // Uses the default UI scale because _app and its options do not exist yet;
            // UpdateUISize in Init rewrites these values with the saved size.
            UpdateNumericResources();
            // _isComponentInitialized is still false here, so only direction and alignment values
            // are written; UpdateLocalization in Init runs it again with the font families
            // included.
            UpdateLayoutResources();

            InitializeComponent();
            _isComponentInitialized = true;

            // Everything that needs the loaded session runs in Init, after the XAML component is
            // ready.
            Init( hasCrashedLastRun );
        }

        private void Init( bool hasCrashedLastRun )
        {

            _app = new App();
            // The session must be loaded before any of the option-driven steps below, since they
            // read _app.Options.
            _app.LoadSession( hasCrashedLastRun );

            UpdateUISize();
            AppServices.Instance.Sound.IsSoundEnabled = _app.Options.IsSoundEnabled;
            AppServices.Instance.Sound.IsMusicEnabled = _app.Options.IsMusicEnabled;
            // Only theme changes are handled by the subscriber; sound and music flags are copied
            // once just above.
            _app.Options.PropertyChanged += OnOptionsPropertyChanged;

            // With useAsync false, the active language's font is read on this thread before the
            // first page is built.
            InitFonts( false, false ).Wait();
            UpdateTheme();
            UpdateLocalization();

            // Timer Settings

            _autoSaveTimer.Enabled = false;
            // The timer stays disabled until Start enables it, so no autosave runs before the
            // first catch-up has finished.
            _autoSaveTimer.Elapsed += OnAutoSave;
            // 60000 ms gives one autosave per minute while the game is running.
            _autoSaveTimer.Interval = 60000;

            // Initialize page and catch up

            if( _app.Session.HasAskedToSelectLanguage )
            {
                // Returning player: build the game page and run CatchUp(false), which ends in
                // MainPage.OnStart rather than OnResume.
                _mainPage = new MainPage( _app );
                MainPage = GetDefaultPage( _mainPage );
                CatchUp( false );
            }
            else
            {
                // Marked before the prompt is shown, so the prompt appears only on the first
                // launch once this session is saved.
                _app.Session.HasAskedToSelectLanguage = true;

                // The language popup is used as the content of a plain page rather than pushed
                // onto the popup stack, so OnAppearing is called directly. _mainPage stays null
                // here, so neither the lifecycle handlers nor Start run on this path.
                var page = new LanguagePopup( _app, true, true );
                var dummy = new ContentPage() { Content = page };
                page.OnAppearing();
                dummy.Padding = new Thickness( 15 );
                dummy.BackgroundColor = (Color) Application.Current.Resources[ "ColorLightBackground" ];
                var main = GetDefaultPage( dummy );
                NavigationPage.SetHasNavigationBar( dummy, false );
                NavigationPage.SetHasNavigationBar( main, false );
                MainPage = main;
            }
        }

        /// <summary>
        /// Wraps the root in a NavigationPage so CatchUp and Start can push the SplashScreen and
        /// BackwardTimePage on top of it.
        /// </summary>
        private Page GetDefaultPage( Page root )
        {
            var page = new NavigationPage( root );
            page.BackgroundColor = (Color) Application.Current.Resources["ColorLightBackground"];
            return page;
        }

        public async Task RestartApp( bool saveSession = true )
        {
            // Captured before Restart and restored after, so a restart does not bring back the
            // first-launch splash or the language prompt, nor undo the sound and music chosen
            // there (the sound service keeps them through a restart).
            bool wasFirstLaunch = _app.Session.IsFirstLaunch;
            bool hasAskedToSelectLanguage = _app.Session.HasAskedToSelectLanguage;
            bool isSoundEnabled = _app.Options.IsSoundEnabled;
            bool isMusicEnabled = _app.Options.IsMusicEnabled;

            // Callers can pass false to restart without writing the current state first.
            if( saveSession )
                SaveSession();
            // Stops the autosave, the time updater and the music, and tells open popups and the
            // page to sleep before they are torn down.
            Sleep();

            await Popup.PopAllAsync( MainPage.Navigation );

            _mainPage = null;
            // Unhooked around Restart and hooked again on _app.Options afterwards, so the handler
            // ends up attached once, to whatever options object exists after the restart.
            _app.Options.PropertyChanged -= OnOptionsPropertyChanged;
            _app.Restart();
            _app.Options.PropertyChanged += OnOptionsPropertyChanged;
            _app.Session.IsFirstLaunch = wasFirstLaunch;
            _app.Session.HasAskedToSelectLanguage = hasAskedToSelectLanguage;
            _app.Options.IsSoundEnabled = isSoundEnabled;
            _app.Options.IsMusicEnabled = isMusicEnabled;
            // Strings and layout direction are rewritten because the restarted model may have a
            // different active language.
            UpdateLocalization();
            UpdateUISize();

            // A new page is built for the restarted model, and CatchUp(false) applies offline
            // progress under the current options, then calls OnStart.
            _mainPage = new MainPage( _app );
            MainPage = GetDefaultPage( _mainPage );
            CatchUp( false );
        }

        public void ImportSleep()
        {
            // Pauses the game like a trip to the background, but without saving the session or
            // touching the crash flag.
            Sleep();
        }

        public void ImportCatchup()
        {
            // Autosave is turned off before OnResume runs; every path through CatchUp ends in
            // Start, which turns it back on.
            _autoSaveTimer.Enabled = false;
            OnResume();
        }

        public void ImportResume()
        {
            // Restarts the timers and the time updater, then resumes the page directly without
            // running any catch-up.
            Start();
            _mainPage.OnResume();
        }

        protected override void OnSleep()
        {
            // Removing the flag marks this run as having reached the background normally, which
            // the constructor checks on the next launch.
            Preferences.Remove( _crashFlag );

            if( _mainPage != null )
            {
                // No save while the splash is still computing offline progress.
                if( !_isInSplashScreen )
                    SaveSession();
                // Runs even during the splash, so the timers and music stop whenever the app
                // leaves the foreground.
                Sleep();
            }

            _isInBackground = true;
        }

        private void Sleep()
        {
            if( _mainPage != null )
            {
                Stop();
                foreach( var popup in PopupNavigation.Instance.PopupStack )
                    if( popup is Popup csmPopup )
                        csmPopup.OnSleep();
                _mainPage.OnSleep();
            }
        }

        protected override void OnResume()
        {
            // Set again on return to the foreground, so a run that ends without another OnSleep
            // leaves the flag behind.
            Preferences.Set( _crashFlag, _crashFlag );

            _isInBackground = false;

            if( _mainPage != null )
            {
                // With no splash running, catch up now; the true argument makes the page get
                // OnResume rather than OnStart.
                if( !_isInSplashScreen )
                    CatchUp( true );
                else
                {
                    // A splash is still running, so the catch-up is deferred to its completion
                    // callback, and popups are hidden until then.
                    _scheduleCatchUp = true;
                    SetPopupVisibility( false );
                }

                // Popups are told to resume in either case, whether the catch-up ran now or was
                // deferred.
                foreach( var popup in PopupNavigation.Instance.PopupStack )
                    if( popup is Popup csmPopup )
                        csmPopup.OnResume();
            }
        }

        /// <summary>
        /// Chooses how to apply the time since SessionClosedTime. With offline progress enabled, a
        /// first launch or a gap over 2 minutes goes through the splash, and a shorter gap runs
        /// inline. For example, 5 minutes away shows the splash, 30 seconds catches up inline, and
        /// 5 seconds catches up inline and also sets FlagHesitation. With offline progress
        /// disabled, the page is started without any catch-up.
        /// </summary>
        private void CatchUp( bool resume )
        {
            // resume selects MainPage.OnResume (coming back from the background) or
            // MainPage.OnStart (launch or restart).
            void finish()
            {
                if( resume )
                    _mainPage.OnResume();
                else
                    _mainPage.OnStart();
            }

            if( _app.Options.OfflineProgressMode == Options.OfflineProgressModes.Enabled )
            {
                // A clock set earlier than SessionClosedTime gives a negative span; it fails both
                // the first-launch test and the 2-minute test, so it takes the inline branch.
                var offlineTime = DateTime.UtcNow - _app.Session.SessionClosedTime;
                if( _app.Session.IsFirstLaunch || offlineTime.TotalMinutes > 2 )
                {
                    // Popups are hidden and both flags are set before the splash is pushed, so an
                    // OnResume or OnSleep during the splash sees them.
                    SetPopupVisibility( false );
                    _isInSplashScreen = true;

                    _app.Session.IsCalculatingOfflineProgress = true;
                    // The splash receives SaveSession to call while it works, plus a completion
                    // callback; it is pushed without animation.
                    MainPage.Navigation.PushAsync( new SplashScreen(
                        _app,
                        SaveSession,
                        async () =>
                        {
                            // The splash is popped first, so any page the follow-up steps push
                            // goes on top of the game page.
                            await MainPage.Navigation.PopAsync( animated: false );
                            if( _scheduleCatchUp )
                            {
                                // A resume arrived during the splash, so the time spent since then
                                // is caught up too. The rerun reaches the inline branch with
                                // _isInSplashScreen still true, which shows the popups again and
                                // clears the flags.
                                CatchUp( resume );
                                _scheduleCatchUp = false;
                            }
                            else
                            {
                                // If the app went to the background during the splash, the page
                                // and timers are left stopped; the later OnResume finds
                                // _isInSplashScreen false and runs CatchUp(true) itself.
                                if( !_isInBackground )
                                {
                                    finish();
                                    Start();
                                }
                                SetPopupVisibility( true );
                                _isInSplashScreen = false;
                                _app.Session.IsCalculatingOfflineProgress = false;
                            }
                        }
                     ), false );
                }
                else
                {
                    // The progress is applied through SynchronizeWithGameThread, the same route
                    // SaveSession uses, with IsCalculatingOfflineProgress raised only while
                    // TimeUpdater.CatchUp runs.
                    _app.TimeUpdater.SynchronizeWithGameThread( () =>
                    {
                        // Gaps under 10 seconds, including negative ones, set the achievement's
                        // FlagHesitation.
                        if( offlineTime.TotalSeconds < 10 )
                            _app.Achievements.FlagHesitation = true;
                        _app.Session.IsCalculatingOfflineProgress = true;
                        _app.TimeUpdater.CatchUp( _app.Session.SessionClosedTime );
                        _app.Session.IsCalculatingOfflineProgress = false;
                    } );

                    // This branch also serves the rerun from the splash callback; there
                    // _isInSplashScreen is still true, so the popups hidden for the splash are
                    // shown again here.
                    _scheduleCatchUp = false;
                    if( _isInSplashScreen )
                        SetPopupVisibility( true );
                    _isInSplashScreen = false;
                    finish();
                    // Saved right after the catch-up so the new progress and close time are stored
                    // before timers resume.
                    SaveSession();
                    Start();
                }
            }
            else
            {
                // Offline progress is disabled, so no catch-up runs and the page just starts.
                finish();
                Start();
            }
        }

        public void SetPopupVisibility( bool isVisible )
        {
            // If a popup's property is changed while another popup is opening, an error is thrown.
            // Since the error is never triggered more than once, we retry to set the
            // property a few times until it's not thrown.
            Exception savedException = null;
            // Up to 3 attempts. If the first throws and the second succeeds, savedException goes
            // back to null and nothing is thrown; if all three throw, the last exception is
            // rethrown.
            for( int i = 0; i < 3; i++ )
            {
                try
                {
                    foreach( var popup in PopupNavigation.Instance.PopupStack )
                    {
                        // Visibility and InputTransparent change together, so a hidden popup also
                        // stops taking touches.
                        popup.IsVisible = isVisible;
                        popup.InputTransparent = !isVisible;
                    }
                    savedException = null;
                    break;
                }
                catch( Exception ex ) { savedException = ex; }
            }
            if( savedException != null )
                throw savedException;
        }

        /// <summary>
        /// Always enables the autosave and plays music. When the current time is earlier than
        /// SessionClosedTime, it pushes BackwardTimePage instead of starting the time updater, so
        /// the game does not run while the clock is behind the saved close time.
        /// </summary>
        private void Start()
        {
            _autoSaveTimer.Enabled = true;
            AppServices.Instance.Sound.PlayMusic();

            if( DateTime.UtcNow < _app.Session.SessionClosedTime )
            {
                // Checks for an empty stack before Last(), and does not push a second
                // BackwardTimePage when one is already on top.
                if( !MainPage.Navigation.NavigationStack.Any()
                 || ( MainPage.Navigation.NavigationStack.Last() is BackwardTimePage ) == false )
                {
                    MainPage.Navigation.PushAsync( new BackwardTimePage( _app ) );
                }
            }
            else
            {
                _app.TimeUpdater.Start();
            }
        }

        private void Stop()
        {
            // A BackwardTimePage left on top is popped here, so it is not left on the stack while
            // the app sleeps.
            if( MainPage.Navigation.NavigationStack.Last() is BackwardTimePage )
                MainPage.Navigation.PopAsync();
            _autoSaveTimer.Enabled = false;
            // Pausing the time updater stops game time until Start calls TimeUpdater.Start again.
            _app.TimeUpdater.Pause();
            AppServices.Instance.Sound.PauseMusic();
        }

        private void OnAutoSave( object sender, EventArgs e )
        {
            // Runs about once a minute while the timer is enabled, on the timer's thread-pool
            // thread.
            SaveSession();
        }

        public void SaveSession()
        {
            // Every save is routed through the game thread; this method is also given to
            // SplashScreen as its save callback.
            _app.TimeUpdater.SynchronizeWithGameThread( () => _app.SaveSession() );
        }

        private void OnOptionsPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only the "Theme" property is acted on; other option changes are ignored here.
            if(e.PropertyName == "Theme")
            {
                UpdateTheme();
            }
        }

        private void UpdateTheme()
        {
            // The theme is read on the caller's thread, and the resource writes are run or queued
            // on the main thread.
            var theme = _app.Options.Theme;
            MainThread.InvokeOrQueue( () =>
            {
                // Default Style
                var skColor = SkiaSharp.SKColors.Black;
                // These defaults only reach the native theme service when the theme matches none
                // of the three known values; in that case the colour resources are left as they
                // were.
                var mainColor = Color.Black;
                var imageColor = Color.White;
                var toneColor = Color.White;
                var entryColor = Color.White;

                //Colors.xaml
                if( theme == Options.ThemeStandard )
                {
                    // Each theme writes the same set of resource keys, so switching themes fully
                    // replaces the previous colours.
                    Application.Current.Resources[ "ColorDarkBackground" ] = Color.FromHex( "#222" );
                    Application.Current.Resources[ "ColorMediumBackground" ] = Color.FromHex( "#2F2F2F" );
                    Application.Current.Resources[ "ColorLightBackground" ] = Color.FromHex( "#333" );
                    Application.Current.Resources[ "ColorAchievementCategory" ] = Color.FromHex( "#222" );
                    Application.Current.Resources[ "ColorDeactivatedBuyable" ] = Color.FromHex( "#111" );
                    Application.Current.Resources[ "ColorTorusTileDark" ] = Color.FromHex( "#111" );
                    Application.Current.Resources[ "ColorTorusTileLight" ] = Color.FromHex( "#555" );
                    Application.Current.Resources[ "ColorSelectionDeselected" ] = Color.FromHex( "#2F2F2F" );
                    Application.Current.Resources[ "ColorSelectionSelected" ] = Color.FromHex( "#333" );
                    Application.Current.Resources[ "ColorSwitchBackground" ] = Color.FromHex( "#222" );
                    Application.Current.Resources[ "ColorBorder" ] = Color.FromHex( "#444" );
                    Application.Current.Resources[ "ColorText" ] = Color.FromHex( "#fff" );
                    Application.Current.Resources[ "ColorTextDark" ] = Color.FromHex( "#333" );
                    skColor = SkiaSharp.SKColors.DarkGray;
                    mainColor = Color.FromHex( "#222" );
                    imageColor = Color.White;
                    toneColor = Color.Gray;
                    entryColor = Color.White;
                }
                else if( theme == Options.ThemeDark )
                {
                    Application.Current.Resources[ "ColorDarkBackground" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorMediumBackground" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorLightBackground" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorAchievementCategory" ] = Color.FromHex( "#111" );
                    Application.Current.Resources[ "ColorDeactivatedBuyable" ] = Color.FromHex( "#555" );
                    Application.Current.Resources[ "ColorTorusTileDark" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorTorusTileLight" ] = Color.FromHex( "#444" );
                    Application.Current.Resources[ "ColorSelectionDeselected" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorSelectionSelected" ] = Color.FromHex( "#111" );
                    Application.Current.Resources[ "ColorSwitchBackground" ] = Color.FromHex( "#222" );
                    Application.Current.Resources[ "ColorBorder" ] = Color.FromHex( "#444" );
                    Application.Current.Resources[ "ColorText" ] = Color.FromHex( "#fff" );
                    Application.Current.Resources[ "ColorTextDark" ] = Color.FromHex( "#333" );
                    skColor = SkiaSharp.SKColors.DarkGray;
                    mainColor = Color.FromHex( "#000" );
                    imageColor = Color.White;
                    toneColor = Color.Gray;
                    entryColor = Color.White;
                }
                else if( theme == Options.ThemeLight )
                {
                    Application.Current.Resources[ "ColorDarkBackground" ] = Color.FromHex( "#fff" );
                    Application.Current.Resources[ "ColorMediumBackground" ] = Color.FromHex( "#eee" );
                    Application.Current.Resources[ "ColorLightBackground" ] = Color.FromHex( "#fff" );
                    Application.Current.Resources[ "ColorAchievementCategory" ] = Color.FromHex( "#eee" );
                    Application.Current.Resources[ "ColorDeactivatedBuyable" ] = Color.FromHex( "#888" );
                    Application.Current.Resources[ "ColorTorusTileDark" ] = Color.FromHex( "#eee" );
                    Application.Current.Resources[ "ColorTorusTileLight" ] = Color.FromHex( "#555" );
                    Application.Current.Resources[ "ColorSelectionDeselected" ] = Color.FromHex( "#eee" );
                    Application.Current.Resources[ "ColorSelectionSelected" ] = Color.FromHex( "#ccc" );
                    Application.Current.Resources[ "ColorSwitchBackground" ] = Color.FromHex( "#ddd" );
                    Application.Current.Resources[ "ColorBorder" ] = Color.FromHex( "#999" );
                    Application.Current.Resources[ "ColorText" ] = Color.FromHex( "#000" );
                    Application.Current.Resources[ "ColorTextDark" ] = Color.FromHex( "#ccc" );
                    skColor = SkiaSharp.SKColors.Black;
                    mainColor = Color.FromHex( "#eee" );
                    imageColor = Color.Black;
                    toneColor = Color.Gray;
                    entryColor = Color.Black;
                }

                // Graph colours and the native colours are only applied when a platform ITheme
                // implementation is registered with DependencyService.
                var themeService = DependencyService.Get<ITheme>();
                if( themeService != null )
                {
                    GraphView.GraphColor = skColor;
                    SplashScreen.GraphColor = skColor;
                    themeService.SetMainColor( mainColor );
                    themeService.SetImageColor( imageColor );
                    themeService.SetEntryColor( toneColor, entryColor );
                }
            } );
        }

        public void UpdateLocalization()
        {
            MainThread.InvokeOrQueue( () =>
            {
                // The default language's keys serve as the full key list; each one gets the active
                // language's text from Localization.Get as an application resource.
                foreach( var sentence in Localization.DefaultLanguage.Sentences )
                    Application.Current.Resources[ sentence.Key ] = Localization.Get( sentence.Key );
                Culture.SetThreadDefaultCulture();
            } );
            // Refreshes the layout direction and font families for the newly active language.
            UpdateLayoutResources();
        }

        /// <summary>
        /// Loads the extra fonts needed by non-Latin languages and adds them to CSharpMath's global
        /// typefaces. forceLoad loads every font in the table; otherwise only the active language's
        /// font is loaded, and a language not in the table loads nothing. useAsync moves the file
        /// reading onto Task.Run.
        /// </summary>
        public async Task InitFonts( bool useAsync, bool forceLoad )
        {
            void loadTypeface( string filename )
            {
                if( !_typefaces.TryGetValue( filename, out var typeface ) )
                {
                    var assembly = typeof( Localization ).GetTypeInfo().Assembly;
                    // The resource name is the assembly name followed by ".Fonts." and the file
                    // name, so "ja" reads the resource ending in ".Fonts.Japanese.ttf"; a missing
                    // resource leaves typeface null and is skipped.
                    Stream stream = assembly.GetManifestResourceStream( $"{assembly.GetName().Name}.Fonts.{filename}" );
                    if( stream != null )
                        typeface = new Typography.OpenFont.OpenFontReader().Read( stream );
                }
                if( typeface != null )
                {
                    void add() => CSharpMath.Settings.GlobalTypefaces.AddSupplement( typeface );
                    // The supplement is always added on the main thread; from a worker thread the
                    // call blocks until the main thread has run it.
                    if( Xamarin.Essentials.MainThread.IsMainThread )
                        add();
                    else
                        Device.InvokeOnMainThreadAsync( add ).Wait();
                }
            }

            async Task load( string filename )
            {
                if( useAsync )
                    await Task.Run( () => loadTypeface( filename ) );
                else
                    loadTypeface( filename );
            }


            // Keyed by language code; several codes share a file, e.g. "ar" and "fa" both use
            // Arabic.ttf.
            var parts = new Dictionary<string, string>
            {
                { "zh-Hans", "ChineseSimplified.ttf" },
                { "zh-Hant", "ChineseTraditional.ttf" },
                { "ar", "Arabic.ttf" },
                { "fa", "Arabic.ttf" },
                { "he", "Hebrew.ttf" },
                { "ja", "Japanese.ttf" },
                { "ko", "Korean.ttf" },
                { "sr", "Russian.ttf" },
                { "ru", "Russian.ttf" },
                { "uk", "Russian.ttf" },
                { "vi", "Vietnamese.ttf" },
            };

            // Fonts are loaded one after another, each awaited before the next starts.
            if( forceLoad )
            {
                foreach( var file in parts )
                    await load( file.Value );
            }
            else if( parts.TryGetValue( Localization.ActiveLanguage.Code, out string filename ) )
            {
                await load( filename );
            }
        }

        public void UpdateUISize()
        {
            // The scale must be updated before the numeric resources are rewritten, since they
            // read it.
            AppServices.Instance.UI.UpdateScale( _app.Options.UISize );
            UpdateNumericResources();
        }

        private void UpdateNumericResources()
        {
            // Math sizes use Scale and are truncated to short, e.g. scale 1.25 turns 13 into 16.25
            // and then 16. Text sizes use FontScale through GetFontSize, and the button height
            // stays an unrounded double.
            double scale = AppServices.Instance.UI.Scale;
            double fontScale = AppServices.Instance.UI.FontScale;
            Application.Current.Resources[ "MathFontSize8" ] = (short) ( 8 * scale );
            Application.Current.Resources[ "MathFontSize10" ] = (short) ( 10 * scale );
            Application.Current.Resources[ "MathFontSize11" ] = (short) ( 11 * scale );
            Application.Current.Resources[ "MathFontSize12" ] = (short) ( 12 * scale );
            Application.Current.Resources[ "MathFontSize13" ] = (short) ( 13 * scale );
            Application.Current.Resources[ "MathFontSize14" ] = (short) ( 14 * scale );
            Application.Current.Resources[ "MathFontSize16" ] = (short) ( 16 * scale );
            Application.Current.Resources[ "MathFontSize18" ] = (short) ( 18 * scale );
            Application.Current.Resources[ "MathFontSize24" ] = (short) ( 24 * scale );
            Application.Current.Resources[ "FontSize9" ] = GetFontSize( 9, fontScale );
            Application.Current.Resources[ "FontSize10" ] = GetFontSize( 10, fontScale );
            Application.Current.Resources[ "FontSize12" ] = GetFontSize( 12, fontScale );
            Application.Current.Resources[ "FontSize13" ] = GetFontSize( 13, fontScale );
            Application.Current.Resources[ "FontSize14" ] = GetFontSize( 14, fontScale );
            Application.Current.Resources[ "FontSize15" ] = GetFontSize( 15, fontScale );
            Application.Current.Resources[ "FontSize16" ] = GetFontSize( 16, fontScale );
            Application.Current.Resources[ "FontSize18" ] = GetFontSize( 18, fontScale );
            Application.Current.Resources[ "FontSize20" ] = GetFontSize( 20, fontScale );
            Application.Current.Resources[ "FontSize21" ] = GetFontSize( 21, fontScale );
            Application.Current.Resources[ "FontSize22" ] = GetFontSize( 22, fontScale );
            Application.Current.Resources[ "FontSize24" ] = GetFontSize( 24, fontScale );
            Application.Current.Resources[ "FontSize28" ] = GetFontSize( 28, fontScale );
            Application.Current.Resources[ "GlobalButtonHeightRequest" ] = 48 * scale;
        }

        /// <summary>
        /// Writes direction-dependent values as resources: left-to-right defaults, with start and
        /// end swapped for a right-to-left active language. The "2" variants are swapped only on
        /// Android, so on other platforms they keep their left-to-right values even under
        /// right-to-left. XamScale1 becomes -1 under right-to-left and stays 1 otherwise.
        /// </summary>
        private void UpdateLayoutResources()
        {
            FlowDirection xamFlowDirection = FlowDirection.LeftToRight;
            LayoutOptions xamLoStart = LayoutOptions.Start;
            LayoutOptions xamLoEnd = LayoutOptions.End;
            LayoutOptions xamLoStart2 = LayoutOptions.Start;
            LayoutOptions xamLoEnd2 = LayoutOptions.End;
            Xamarin.Forms.TextAlignment xamTaStart = Xamarin.Forms.TextAlignment.Start;
            Xamarin.Forms.TextAlignment xamTaEnd = Xamarin.Forms.TextAlignment.End;
            Xamarin.Forms.TextAlignment xamTaStart2 = Xamarin.Forms.TextAlignment.Start;
            Xamarin.Forms.TextAlignment xamTaEnd2 = Xamarin.Forms.TextAlignment.End;
            CSharpMath.Rendering.FrontEnd.TextAlignment csmTaLeft = CSharpMath.Rendering.FrontEnd.TextAlignment.Left;
            CSharpMath.Rendering.FrontEnd.TextAlignment csmTaRight = CSharpMath.Rendering.FrontEnd.TextAlignment.Right;
            double xamScale1 = 1.0;
            // Null-checked because the constructor calls this before Init, when no active language
            // may be set.
            if( Localization.ActiveLanguage != null && Localization.ActiveLanguage.IsRTL )
            {
                xamFlowDirection = FlowDirection.RightToLeft;
                xamLoStart = LayoutOptions.End;
                xamLoEnd = LayoutOptions.Start;
                xamTaStart = Xamarin.Forms.TextAlignment.End;
                xamTaEnd = Xamarin.Forms.TextAlignment.Start;
                csmTaLeft = CSharpMath.Rendering.FrontEnd.TextAlignment.Right;
                csmTaRight = CSharpMath.Rendering.FrontEnd.TextAlignment.Left;
                xamScale1 = -1.0;
                if( DeviceInfo.Platform == DevicePlatform.Android )
                {
                    xamLoStart2 = LayoutOptions.End;
                    xamLoEnd2 = LayoutOptions.Start;
                    xamTaStart2 = Xamarin.Forms.TextAlignment.End;
                    xamTaEnd2 = Xamarin.Forms.TextAlignment.Start;
                }
            }
            Application.Current.Resources[ "XamFlowDirection" ] = xamFlowDirection;
            Application.Current.Resources[ "XamLoStart" ] = xamLoStart;
            Application.Current.Resources[ "XamLoEnd" ] = xamLoEnd;
            Application.Current.Resources[ "XamLoStart2" ] = xamLoStart2;
            Application.Current.Resources[ "XamLoEnd2" ] = xamLoEnd2;
            Application.Current.Resources[ "XamTaStart" ] = xamTaStart;
            Application.Current.Resources[ "XamTaEnd" ] = xamTaEnd;
            Application.Current.Resources[ "XamTaStart2" ] = xamTaStart2;
            Application.Current.Resources[ "XamTaEnd2" ] = xamTaEnd2;
            Application.Current.Resources[ "CsmTaLeft" ] = csmTaLeft;
            Application.Current.Resources[ "CsmTaRight" ] = csmTaRight;
            Application.Current.Resources[ "XamScale1" ] = xamScale1;

            // Font App Themes
            if(_isComponentInitialized)
            {
                // Hebrew gets an empty string for both adaptive families; every other language,
                // and the case of no active language, copies the CMU families.
                if( Localization.ActiveLanguage != null && Localization.ActiveLanguage.Code == "he" )
                {
                    Application.Current.Resources[ "FontFamilyAdaptiveRegular" ] = "";
                    Application.Current.Resources[ "FontFamilyAdaptiveBold" ] = "";
                }
                else
                {
                    Application.Current.Resources[ "FontFamilyAdaptiveRegular" ] = Application.Current.Resources[ "FontFamilyCMURegular" ];
                    Application.Current.Resources[ "FontFamilyAdaptiveBold" ] = Application.Current.Resources[ "FontFamilyCMUBold" ];
                }
            }
        }

        // Keep even numbers even when scaling
        private short GetFontSize( short original, double scale )
        {
            // Truncates first and then rounds an odd result from an even original up by one: 14 at
            // scale 1.1 gives 15.4, then 15, then 16. An odd original keeps its truncated size, so
            // 13 at 1.1 gives 14.
            short size = (short) ( original * scale );
            if( original % 2 == 0 )
                return (short) ( size + ( size % 2 ) );
            else
                return size;
        }

    }

}
