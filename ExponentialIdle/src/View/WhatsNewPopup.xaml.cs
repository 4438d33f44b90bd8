/*
 * Shows a popup of release notes whose buttons each play a click sound and then open a web page in
 * the system browser, set an achievement flag and stack an information popup over this one, or pop
 * this popup. When the popup disappears, the caller's close callback is awaited before base
 * handling runs.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    /// <summary>
    /// Display the What's New popup information.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatsNewPopup : PopupContentView
    {
        private App _app;

        /// <summary>
        /// May be null; it is then skipped on disappearance.
        /// </summary>
        private Func<Task> _onClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="WhatsNewPopup"/>.
        /// </summary>
        public WhatsNewPopup(App app, Func<Task> onClose)
        {
            _app = app;
            _onClose = onClose;

            InitializeComponent();

            Title = Localization.Get("WhatsNewPopupTitle");
        }

        /// <summary>
        /// As async void, this returns to its caller at the first incomplete await, so
        /// base.OnDisappearing can run later.
        /// </summary>
        public override async void OnDisappearing()
        {
            if (_onClose != null)
                await _onClose();

            base.OnDisappearing();
        }

        private async void OnSeeAllClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            await Browser.OpenAsync("https://studio.example/exponentialidle/whatsnew.html", BrowserLaunchMode.SystemPreferred);
        }

        private async void OnInitialReleaseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            // The flag is set through the time updater, in step with the game thread, rather than
            // directly from this UI handler.
            _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Achievements.FlagInitialRelease = true);

            await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app, Localization.Get("WhatsNewPopupInitTitle"), Localization.Get("WhatsNewPopupInitMsg")));
        }


        private async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            await Popup.PopAsync(Navigation);
        }
    }
}
