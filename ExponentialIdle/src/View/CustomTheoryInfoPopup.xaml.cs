/*
 * Popup view that takes its title from a localized string and, on close, plays a click sound
 * before awaiting its own dismissal.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTheoryInfoPopup : PopupContentView
    {
        public CustomTheoryInfoPopup()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so it replaces any title set in the XAML.
            Title = Localization.Get("CustomTheoryPopupTitle");
        }

        /// <summary>
        /// Async void event handler, so no caller awaits it.
        /// </summary>
        async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
