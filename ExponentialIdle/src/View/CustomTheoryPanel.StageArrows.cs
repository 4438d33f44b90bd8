/*
 * Left and right arrow taps play a click, then inside _app.Sync step the active custom theory one
 * stage back or forward.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    public partial class CustomTheoryPanel : ContentView
    {
		void OnLeftArrowTapped(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			_app.Sync(() =>
			{
				// When the theory reports no previous stage is allowed, the tap only plays the
				// click.
				if (_app.CustomTheories.ActiveTheory.CanGoToPreviousStage())
				{
					_app.CustomTheories.ActiveTheory.GoToPreviousStage();
				}
			});
		}

		void OnRightArrowTapped(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();
			_app.Sync(() =>
			{
				if (_app.CustomTheories.ActiveTheory.CanGoToNextStage())
				{
					_app.CustomTheories.ActiveTheory.GoToNextStage();
				}
			});
		}
	}
}
