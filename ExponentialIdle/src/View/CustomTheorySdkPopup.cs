/*
 * Lets the user connect the app's SDK connection to an address and port, or disconnect it, from a
 * popup. The constructor fills the entries from the current connection and sets the button label.
 * While the popup is visible, a time updater's tick event refreshes the label; it is subscribed on
 * appearing and removed on disappearing. Connecting copies the entries into the connection and
 * then runs the attempt behind a progress popup.
 */
using global::System;
using global::System.Threading.Tasks;
using global::Xamarin.Essentials;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

namespace ExponentialIdle.View {
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class CustomTheorySdkPopup : global::ExponentialIdle.View.PopupContentView {
		private App _app;

		private string _connectSDK = Localization.Get("CustomTheorySdkConnect");
		private string _disconnectSDK = Localization.Get("CustomTheorySdkDisconnect");

		public CustomTheorySdkPopup(App app) {
			_app = app;
			InitializeComponent();
			Title = Localization.Get("CustomTheorySdkTitle");
			UpdateSdkConnection();
			OnTickCompleted();
		}

		public override void OnAppearing() {
			base.OnAppearing();
			_app.TimeUpdater.TickCompleted += OnTickCompleted;
		}

		public override void OnDisappearing() {
			_app.TimeUpdater.TickCompleted -= OnTickCompleted;
			base.OnDisappearing();
		}

		private void OnTickCompleted() {
			// Connected shows the disconnect text, otherwise the connect text, so the one button
			// toggles both ways.
			MainThread.InvokeOrQueue("TheorySelector", () => ConnectSdkButton.Text = _app.SdkConnection.IsConnected ? _disconnectSDK : _connectSDK);
		}

		private async void OnLinkTapped(object sender, EventArgs e) {
			AppServices.Instance.Sound.PlayClick();
			await Browser.OpenAsync("https://github.com/solvevel/theory-sdk");
		}

		private void UpdateSdkConnection() {
			_app.Sync(() => {
				IpAddressEntry.Text = _app.SdkConnection.IpAddress;
				PortEntry.Text = _app.SdkConnection.Port.ToString();
			});
		}

		private async void OnConnectSDK(object sender, EventArgs e) {

			Task popupTask = null;

			// Both popups are captured before the progress popup is pushed, so after a successful
			// connect the callback closes this popup and the one beneath it.
			var currentPopup = Popup.GetCurrentPopupPage();
			var previousPopup = Popup.GetPreviousPopupPage();

			_app.Sync(() => {

				if (_app.SdkConnection.IsConnected) {
					_app.SdkConnection.Disconnect();
				} else {

					_app.SdkConnection.IpAddress = IpAddressEntry.Text;

					// A non-numeric port such as "abc" leaves the previous port unchanged.
					if (int.TryParse(PortEntry.Text, out int newPort)) {
						_app.SdkConnection.Port = newPort;
					}

					Exception exception = null;

					var progressPopup = new ProgressPopup(_app, async () => {
						try {
							await _app.SdkConnection.Connect();
						} catch (Exception ex) {
							// The exception is stored rather than rethrown, so the last callback
							// can show its message.
							exception = ex;
						}
					}, () => {
						_app.SdkConnection.Disconnect();
					}, async () => {
						// A failure without an exception shows nothing.
						if (_app.SdkConnection.IsConnected) {
							await Popup.PopAsync(Navigation, currentPopup);
							await Popup.PopAsync(Navigation, previousPopup);
						} else if (exception != null) {
							var genericPopup = GenericPopup.CreateInformation(_app);
							genericPopup.Title = Localization.Get("RewardsPopupPermErrTitle");
							genericPopup.Message1 = exception.Message;
							await Popup.TryPush(Navigation, genericPopup);
						}
					}) {
						Title = Localization.Get("CustomTheorySdkTitle"),
						Message = Localization.Get("CustomTheorySdkConnecting")
					};

					// The push is only started inside the synchronous block and awaited below; it
					// stays null when disconnecting.
					popupTask = Popup.TryPush(Navigation, progressPopup);
				}

			});

			if (popupTask != null) {
				await popupTask;
			}

		}
	}
}
