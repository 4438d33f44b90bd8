// Stand-in for the Android platform services of Xamarin.Forms: an Android phone with a fixed
// portrait screen, whose main thread, timers and animation frames are those of Platform.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessDevice
{
    /// <summary>
    /// Answers Xamarin.Forms' platform questions for a phone without a screen, passing main-thread
    /// work, timers and frames to Platform and storing the HeadlessTicker it creates so Platform
    /// can pump it.
    /// </summary>
    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !Platform.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light here, whereas Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Platform.BeginInvokeOnMainThread(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Platform.StartTimer(interval, callback);

        public Ticker CreateTicker() => Platform.AnimationTicker = new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's text sizes for the named sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            _http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        /// <summary>
        /// Only prints the address, where Android would open it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"Open: {uri}");

        public void QuitApplication() => Console.WriteLine("(the app asks to quit)");

        /// <summary>
        /// A rough measure of what a phone would draw: text takes about half its font size a
        /// character and 1.3 font sizes a line, wrapped to the width given; views without text
        /// ask for no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    break;
                case Editor editor:
                    text = editor.Text;
                    fontSize = editor.FontSize;
                    break;
            }
            if (string.IsNullOrEmpty(text))
                return new SizeRequest(new Size(0, 0));

            // Example: "Hello" at 14 gives 35 wide; at width 20, lines = ceil(35/20) = 2, so 20 by
            // 36.4. Android measures the real view instead.
            double width = text.Length * fontSize * 0.5;
            double lines = 1;
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, lines * fontSize * 1.3));
        }
    }

    class PhoneInfo : DeviceInfo
    {
        public PhoneInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize
        {
            get
            {
                var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                return new Size(display.Width, display.Height);
            }
        }

        public override Size ScaledScreenSize => Platform.ScreenBounds.Size;

        public override double ScalingFactor => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, where Android fills it with its text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Animation frames: while an animation runs, each turn of the main thread sends the time
    /// passed since the last frame.
    /// </summary>
    class HeadlessTicker : Ticker
    {
        public bool IsRunning { get; private set; }

        protected override void EnableTimer() => IsRunning = true;

        protected override void DisableTimer() => IsRunning = false;

        public void Tick()
        {
            if (IsRunning)
                SendSignals();
        }

        public void Finish()
        {
            if (IsRunning)
                SendFinish();
        }
    }
}
