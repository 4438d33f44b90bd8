/*
 * Shows the prestige and supremacy popup and keeps its two buttons in step with the shared
 * IdleViewModel singleton's predicted gains. The constructor loads the XAML, runs a layout and
 * promotion refresh, then binds to the view model. Purchase processing and any property change on
 * the prestige component both call UpdateButtons, which enables each button only while its gain is
 * above zero. Clicking a button checks that gain again before starting the fast loading animation
 * for that reset.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Math = System.Math;

namespace ExponentialIdle.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrestigePopup : PopupContentView
    {
        public PrestigePopup()
        {
            InitializeComponent();
            
            // DeviceChanged is async void, so the constructor goes on once it reaches its first
            // await, before the binding context is set.
            DeviceChanged();
            BindingContext = IdleViewModel.Instance;

            // On platforms other than Android, the first tap recognizer is removed from both
            // overlays and all recognizers are cleared from the six value labels.
            if (!Device.RuntimePlatform.Equals(Device.Android))
            {
                transparentBackground.GestureRecognizers.RemoveAt(0);
                InAppPromotionPopup.FixedFadeOverlay.GestureRecognizers.RemoveAt(0);
                foreach (var view in new Xamarin.Forms.View[] { PrestigeBValueLabel, PrestigeMuValueLabel, PrestigePsiValueLabel, SupremacyBValueLabel, SupremacyMuValueLabel, SupremacyPsiValueLabel })
                    view.GestureRecognizers.Clear();
            }
            
            // Both subscriptions lead to UpdateButtons, which moves the UI work onto the main
            // thread itself.
            PurchaseManager.PurchasesProcessed += UpdateButtons;
            ((INotifyPropertyChanged) IdleViewModel.Instance.PrestigeComponent).PropertyChanged += (sender, args) => UpdateButtons();
        }

        void OnPrestigeClicked(object sender, EventArgs args)
        {
            // This is the same test UpdateButtons uses for IsEnabled, so a click that comes in
            // while the button is stale does nothing.
            if (IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsPrestige.Gt(0))
                IdleViewModel.Instance.StartFastLoadingAnimation(gainPrestige: true);
        }

        void OnSupremacyClicked(object sender, EventArgs args)
        {
            if (IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsSupremacy.Gt(0))
                IdleViewModel.Instance.StartFastLoadingAnimation(gainSupremacy: true);
        }

        /// <summary>
        /// -1 means no rotation is stored yet, so the first debug pass always records one.
        /// </summary>
        private int _deviceRotation = -1;

        private async void DeviceChanged()
        {
            if (IdleViewModel.Instance != null)
                IdleViewModel.Instance.UpdateScaling();

            // The alert fades out over 500 ms, the promotion frame is rebuilt, then the alert
            // fades back in.
            await ScaleAlert.FadeTo(0, 500, Easing.Linear);
            if (InAppPromotionPopup.RunningOffers.Count > 0)
            {
                Page promotionPage;
                // Only the first running offer is shown. Any offer type that is not one of the two
                // checked types gets the cloud save page.
                var offer = InAppPromotionPopup.RunningOffers[0];
                
                if (offer is NoAdsPromotionOffer)
                    promotionPage = new NoAdsOfferPage();
                else if (offer is MultiplierBoosterPromotionOffer)
                    promotionPage = new MultiplierBoosterOfferPage();
                else
                    promotionPage = new CloudSaveOfferPage();

                // The loop ends only once RemovePopup has emptied the frame's children. The task
                // it returns is not awaited.
                while (InAppPromotionFrame.Children.Count > 0)
#pragma warning disable 4014
                    InAppPromotionPopup.RemovePopup();
#pragma warning restore 4014

                // The width is 90% of the screen. The top and bottom margins are each 20% of its
                // height, so a height of 1000 gives 200 on each side.
                InAppPromotionFrame.SetValue(Frame.WidthRequestProperty, Infrastructure.ScreenWidth * 0.9);
                InAppPromotionFrame.SetValue(Frame.MarginProperty, new Thickness(0, Infrastructure.ScreenHeight * 0.2));

                InAppPromotionPopup.InitializePopup(promotionPage);
                InAppPromotionPopup.InsertPopup(0);
            }

            await ScaleAlert.FadeTo(1, 500, Easing.Linear);

            // Past this point the code only records the rotation, and only in debug mode with both
            // views present.
            if (transparentBackground == null || PrestigeLabel == null || IdleComponent.DebugMode == false)
                return;
            
            if (_deviceRotation == (int) Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Rotation) return;
            _deviceRotation = (int) Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Rotation;
        }

        private void OnAutoPrestigeSettingsClicked(object sender, TouchActionEventArgs args)
        {
            // Acting only on Released opens the menu once per touch instead of on press as well.
            if (args.Type == TouchActionType.Released)
                IdleViewModel.Instance.ShowAutoPrestigeMenu = true;
        }

        private void OnAutoSupremacySettingsClicked(object sender, TouchActionEventArgs args)
        {
            if (args.Type == TouchActionType.Released)
                IdleViewModel.Instance.ShowAutoSupremacyMenu = true;
        }

        private void UpdateButtons()
        {
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                // A button is enabled only while its predicted gain is above zero, and its text
                // shows that gain.
                SupremacyButton.IsEnabled = IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsSupremacy.Gt(0);
                SupremacyButton.Text = string.Format(Local.Popup_SupremacyButton_Of, IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsSupremacy.ToShortForm());

                PrestigeButton.IsEnabled = IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsPrestige.Gt(0);
                // The prestige format string takes two arguments, a label and the short-form gain,
                // while the supremacy one takes only the gain.
                PrestigeButton.Text = string.Format(Local.Popup_PrestigeButton_Of, Local.Popup_PrestigeButton_Prestige, IdleViewModel.Instance.PrestigeComponent.CurrentPredictedGainsPrestige.ToShortForm());
            });
        }
    }
}
