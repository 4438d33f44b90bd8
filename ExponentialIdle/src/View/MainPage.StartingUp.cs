/*
 * Runs the startup popup sequence and restores store purchases. ShowWhatsNew clears the
 * version-changed flag on the game thread, then opens the what's-new popup and hands it
 * AskToRateIfPlayerStarted. That method either shows a rating prompt or clears _isStartingUp.
 * WaitAndQueryInAppProducts checks four products in turn, writing purchase flags and prices into
 * the session through _app.Sync.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ExponentialIdle.View {
  public partial class MainPage: ContentPage {
    private async Task AskToRateIfPlayerStarted() {
      // The rating prompt needs an auto-prestige level above zero and is offered at most once per
      // session state; otherwise startup ends right away.
      if(!_app.Session.HasAskedToRate && _app.StarBonuses.AutoPrestigeBonus.Level > 0) {
        // The flag is set before the push, so it stays set even if the popup never shows.
        _app.Session.HasAskedToRate = true;

        // With the prompt, startup ends only when the popup disappears, not when it is pushed.
        var popup = new GenericPopup(_app) {
          Title           = Localization.Get("RatePopupTitle"),
          Message1        = Localization.Get("RatePopupMsg1"),
          Message2        = Localization.Get("RatePopupMsg2"),
          Button1Label    = Localization.Get("RatePopupButton1"),
          Button2Label    = Localization.Get("RatePopupButton2"),
          Button1Action   = () => DependencyService.Get<IAppRating>().RateApp(),
          DisappearingAction = () => _isStartingUp = false
        };
        await Popup.TryPush(Navigation, popup);
      }
      else _isStartingUp = false;
    }
    private async Task ShowWhatsNew() {
      _app.TimeUpdater.SynchronizeWithGameThread(() => _app.Session.HasVersionChanged = false);
      await Popup.TryPush(Navigation, new WhatsNewPopup(_app, AskToRateIfPlayerStarted));
    }

    /// <summary>
    /// True when the store holds a purchase that the save did not.
    /// </summary>
    private async Task<bool> WaitAndQueryInAppProducts() {
      var isIOS = Device.RuntimePlatform == Device.iOS;

      var productId = InAppPurchase.ProductIdRemoveAds;
      // On iOS, ownership is queried only when the save already records the purchase; elsewhere it
      // is always queried. Prices are fetched either way.
      var restored = await WaitAndQueryInAppProduct(productId, _app.Session.RemoveAdsPurchased, !isIOS || _app.Session.RemoveAdsPurchased,
        v => _app.Session.RemoveAdsPurchased = v,
        v => _app.Session.RemoveAdsLocalizedPrice = v);

      productId = InAppPurchase.ProductDonate1;
      // With bool operands, |= always evaluates its right side, so every later product is still
      // queried after one returns true.
      restored |= await WaitAndQueryInAppProduct(productId, _app.Session.Donate1Purchased, !isIOS || _app.Session.Donate1Purchased,
        v => _app.Session.Donate1Purchased = v,
        v => _app.Session.Donate1LocalizedPrice = v);

      productId = InAppPurchase.ProductDonate2;
      restored |= await WaitAndQueryInAppProduct(productId, _app.Session.Donate2Purchased, !isIOS || _app.Session.Donate2Purchased,
        v => _app.Session.Donate2Purchased = v,
        v => _app.Session.Donate2LocalizedPrice = v);

      productId = InAppPurchase.ProductDonate3;
      restored |= await WaitAndQueryInAppProduct(productId, _app.Session.Donate3Purchased, !isIOS || _app.Session.Donate3Purchased,
        v => _app.Session.Donate3Purchased = v,
        v => _app.Session.Donate3LocalizedPrice = v);
      return restored;
    }
    private async Task<bool> WaitAndQueryInAppProduct(string productId, bool wasPurchased, bool checkIAP, Action<bool> setPurchased, Action<string> setPrice) {
      // Null means ownership was not queried or the store gave no answer, and the saved flag is
      // left as it was.
      bool? purchased = null;
      if(checkIAP) {
        purchased = await AppServices.Instance.InAppPurchase.WasItemPurchased(productId, _ => Task.CompletedTask);
        if(purchased != null) _app.Sync(() => setPurchased(purchased.Value));
      }

      var price = await AppServices.Instance.InAppPurchase.GetLocalizedPrice(productId, _ => Task.CompletedTask);
      if(price != null) _app.Sync(() => setPrice(price));
      // A save that records false and a store that says true gives true. A save that already
      // records true gives false.
      return purchased == true && !wasPurchased;
    }
  }
}
