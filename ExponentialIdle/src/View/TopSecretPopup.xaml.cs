/*
 * Shows a secret-achievement puzzle popup. The constructor derives a hint and two accepted answers
 * from the session's game id. A matching typed answer sets the top-secret flag through the app's
 * sync call. While the answer box has focus, closing is blocked, and any disappearance runs the
 * caller's callback.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class TopSecretPopup : PopupContentView {
		private App _app;
		private string _hint;
		private string _answer1;
		private string _answer2;
		private Action _onClose;
		private bool _isInputFocused;

		public TopSecretPopup( App app, Action onClose ) {
			_app = app;
			_onClose = onClose;
			InitializeComponent();
			Title = Localization.Get( "AchievementTitle113" );
			// The hint is the Base64 text of a path that includes the game id, so it differs per
			// game.
			_hint = Convert.ToBase64String( Encoding.UTF8.GetBytes( "topsecret.html?id=" + _app.Session.GameId ) );
			Hint.Text = _hint;
			_answer1 = SHA256.Hash( SHA256.Hash( _app.Session.GameId ) ); 
			// The second answer is built from the first, so the first must be computed before it.
			_answer2 = SHA256.Hash( Encryption.Crypt( _answer1, false ) );
		}

		public override void OnDisappearing() {
			base.OnDisappearing();
			_onClose?.Invoke();
		}

		private void OnInputFocused( object sender, EventArgs e ) {
			_isInputFocused = true;
			CloseWhenBackgroundIsClicked = false;
		}

		private async Task OnInputUnfocused() {
			// Closing stays blocked for 200 ms after submission before being allowed again.
			await Task.Delay( 200 );
			_isInputFocused = false;
			CloseWhenBackgroundIsClicked = true;
		}

		public override bool CanClose() {
			return !_isInputFocused;	
		}

		private async void OnAnswerCompleted( object sender, EventArgs e ) {
			// A wrong answer changes nothing but still clears the focus state below.
			if( AnswerEntry.Text == _answer1 || AnswerEntry.Text == _answer2 ) {
				_app.Sync( () => _app.Achievements.FlagTopSecret = true );
			}
			await OnInputUnfocused();
		}
		
		private async void OnCopyTapped( object sender, EventArgs e ) {
			await Clipboard.SetTextAsync( _hint );
			await Popup.TryPush( Navigation, GenericPopup.CreateInformation( _app, Localization.Get( "ImpExpPopupExportTitle" ), Localization.Get( "ImpExpPopupExpSuccMsg" ) ) );
		}

		private async void OnCloseClicked( object sender, EventArgs e ) {
			// Ignores the button while the answer box has focus, matching CanClose.
			if( _isInputFocused ) {
				return;
			}
			AppServices.Instance.Sound.PlayClick();
			await Popup.PopAsync( Navigation );
		}

	}
}
