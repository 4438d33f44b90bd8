/*
 * Shows a message in a modal popup, runs the supplied async task as soon as the popup appears, and
 * then closes the popup. The constructor stops background taps and the back button from dismissing
 * it and hides the X button. The cancel button plays a click and calls the supplied cancel action.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPopup : PopupContentView
    {
        private readonly App _app;
        private Func<Task> _progress;
        private Action _cancel;
        private Func<Task> _onDisappearing;

        public string Message { get; set; }

        public ProgressPopup(App app, Func<Task> progress, Action cancel, Func<Task> onDisappearing)
        {
            _app = app;
            _progress = progress;
            _cancel = cancel;
            _onDisappearing = onDisappearing;

            InitializeComponent();

            CloseWhenBackgroundIsClicked = false;
            DisableOnBackButtonPressed = true;
            IsXButtonVisible = false;
        }

        public override async Task OnAppearingAsync()
        {
            await base.OnAppearingAsync();

            // Message is read here, not in the constructor, so it must be set before the popup
            // appears.
            MessageLabel.Text = this.Message;

            // The page is captured before the await, so the page closed afterwards is the one
            // current when the popup appeared.
            PopupPage popup = Popup.GetCurrentPopupPage();
            await _progress();
            await Popup.PopAsync(Navigation, popup);
        }

        public override async Task OnDisappearingAsync()
        {
            if (_onDisappearing != null)
                await _onDisappearing();

            await base.OnDisappearingAsync();
        }

        void OnCancelClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();

            _cancel();
        }
    }
}
