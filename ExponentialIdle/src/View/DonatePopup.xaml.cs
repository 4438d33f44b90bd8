/*
 * Shows three donation buttons and runs the in-app purchase flow for each. A button click reads
 * that donation's session flag through _app.Sync and, if it is not yet set, calls OnDonate with
 * the product id and a setter for the flag. OnDonate asks the store whether the product was
 * bought: on an unknown answer it shows an error, on false it starts a purchase, and on true it
 * sets the flag. A successful purchase sets the flag, saves the session, thanks the player and
 * refreshes the buttons.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View
{
    public partial class DonatePopup : PopupContentView
    {
        public DonatePopup(App app)
        {
            _app = app;

            InitializeComponent();

            Title = Localization.Get("DonateTitle");

            UpdateDonateButtons();
        }

        private readonly App _app;
        /// <summary>
        /// Set for the length of OnDonate, so a second click while the store call is pending
        /// returns at once.
        /// </summary>
        private bool _isPurchasing = false;

        async void OnDonate1Clicked(object sender, EventArgs e)
        {
            // Donations already marked purchased in the session ignore clicks.
            if (!_app.Sync(() => _app.Session.Donate1Purchased))
            {
                await OnDonate(InAppPurchase.ProductDonate1, v => _app.Session.Donate1Purchased = v);
            }
        }

        async void OnDonate2Clicked(object sender, EventArgs e)
        {
            if (!_app.Sync(() => _app.Session.Donate2Purchased))
            {
                await OnDonate(InAppPurchase.ProductDonate2, v => _app.Session.Donate2Purchased = v);
            }
        }

        async void OnDonate3Clicked(object sender, EventArgs e)
        {
            if (!_app.Sync(() => _app.Session.Donate3Purchased))
            {
                await OnDonate(InAppPurchase.ProductDonate3, v => _app.Session.Donate3Purchased = v);
            }
        }

        /// <summary>
        /// WasPurchased gives three results: null when the state is unknown, false to buy, true to
        /// set the flag without buying.
        /// </summary>
        private async Task OnDonate(string productId, Action<bool> setPurchased)
        {
            if (_isPurchasing) return;
            _isPurchasing = true;

            var wasPurchased = await WasPurchased(productId);
            // The state could not be read, so no purchase is attempted and a permission error
            // message is shown.
            if (wasPurchased == null)
            {
                await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app,
                    Localization.Get("DonateTitle"),
                    Localization.Get("RewardsPopupPermErrMsg")));
            }
            else if (wasPurchased == false)
            {
                await OnPurchase(productId, setPurchased);
            }
            else
            {
                // The store already owns the product, so only the session flag is set; unlike
                // OnPurchase, the session is not saved and the buttons are not refreshed.
                _app.TimeUpdater.SynchronizeWithGameThread(() => setPurchased(true));
            }

            _isPurchasing = false;
        }

        public async Task<bool?> WasPurchased(string productId)
        { 
            return await AppServices.Instance.InAppPurchase.WasItemPurchased(productId, async message =>
            {
                // Blank or whitespace store messages produce no popup.
                if (!String.IsNullOrWhiteSpace(message)) await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app,
                    Localization.Get("DonateTitle"), message));
            });
        }

        private async Task OnPurchase(string productId, Action<bool> setPurchased)
        {
            await AppServices.Instance.InAppPurchase.Purchase(productId, async () =>
            {
                // This first callback is the success path; the flag is set and the session saved
                // together in one game-thread action.
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    setPurchased(true);
                    _app.SaveSession();
                });

                var popup = GenericPopup.CreateInformation(_app);
                popup.Title = Localization.Get("DonateTitle");
                popup.Message1 = Localization.Get("DonateThanks");
                await Popup.TryPush(Navigation, popup);

                // Re-reads the session so the newly bought donation's button is dimmed.
                UpdateDonateButtons();
            }, async message =>
            {
                if (!String.IsNullOrWhiteSpace(message)) await Popup.TryPush(Navigation, GenericPopup.CreateInformation(_app,
                    Localization.Get("DonateTitle"), message));
            });
        }

        private void UpdateDonateButtons()
        {
            var priceString = Localization.Get("DonateButton");
            _app.Sync(() =>
            {
                Donate1Button.Text = Localization.Format(priceString, _app.Session.Donate1LocalizedPrice);
                // Purchased donations are shown at half opacity but stay clickable; their click
                // handlers skip them.
                Donate1Button.Opacity = _app.Session.Donate1Purchased ? 0.5 : 1.0;

                Donate2Button.Text = Localization.Format(priceString, _app.Session.Donate2LocalizedPrice);
                Donate2Button.Opacity = _app.Session.Donate2Purchased ? 0.5 : 1.0;

                Donate3Button.Text = Localization.Format(priceString, _app.Session.Donate3LocalizedPrice);
                Donate3Button.Opacity = _app.Session.Donate3Purchased ? 0.5 : 1.0;
            });
        }

        async void OnCloseClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            await Popup.PopAsync(Navigation);
        }
    }
}
