/*
 * Runs one-off in-app purchases, price lookups and ownership checks through the InAppBilling
 * plugin. Each public operation hands its work to Execute as a callback, and Execute connects to
 * the store, runs the callback and disconnects in a finally block. Billing purchase exceptions
 * become user messages through GetErrorString and go to the caller's onError. Unsupported billing,
 * a failed connection or any other exception only yields a false or null result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Plugin.InAppBilling;

namespace ExponentialIdle
{
    public class InAppPurchase
    {
        /// <summary>
        /// Store product identifiers that callers pass as productId; they are public mutable
        /// statics, so reassigning one changes every later request.
        /// </summary>
        public static string ProductIdRemoveAds = "removeads";
        public static string ProductDonate1 = "donate1";
        public static string ProductDonate2 = "donate2";
        public static string ProductDonate3 = "donate3";

        /// <summary>
        /// Returns true only when the store reports the item as Purchased or Restored, and calls
        /// onPurchased just before returning; a null purchase or any other state returns false
        /// without calling either callback.
        /// </summary>
        public async Task<bool> Purchase(string productId, Action onPurchased, Func<string, Task> onError)
        {
            return await Execute(
            async () =>
            {
                var billing = CrossInAppBilling.Current;
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                if (purchase == null)
                {
                    return false;
                }

                if (purchase.State == PurchaseState.Purchased)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android a new purchase is finalized before onPurchased runs; if
                        // finalizing throws a billing exception, onPurchased is skipped and
                        // onError gets the message. Restored purchases are not finalized.
                        await billing.FinalizePurchaseAsync(purchase.PurchaseToken);
                    }
                }
                else if (purchase.State != PurchaseState.Restored)
                {
                    return false;
                }

                onPurchased();
                return true;
            },
            async (e) =>
            {
                // GetErrorString returns null for unmapped errors, so onError can receive null.
                await onError(GetErrorString(e));

            });
        }

        /// <summary>
        /// Returns the product's LocalizedPrice, or null when billing is unsupported, the
        /// connection fails, no returned entry matches productId, or an exception occurs; the bool
        /// returned by the callback is ignored.
        /// </summary>
        public async Task<string> GetLocalizedPrice(string productId, Func<string, Task> onError)
        {
            string localizedPrice = null;

            await Execute(
            async () =>
            {
                var productInfos = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase, new string[] { productId });

                foreach (var productInfo in productInfos)
                {
                    if (productInfo.ProductId == productId)
                    {
                        localizedPrice = productInfo.LocalizedPrice;
                        return true;
                    }
                }

                return false;
            },
            async (e) =>
            {
                await onError(GetErrorString(e));

            });

            return localizedPrice;
        }

        public async Task<bool?> WasItemPurchased(string productId, Func<string, Task> onError)
        {
            // Null means unknown: it stays null when billing is unsupported, the connection fails,
            // or an exception occurs before one of the assignments below.
            bool? wasItemPurchased = null;

            await Execute(
            async () =>
            {
                var billing = CrossInAppBilling.Current;
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                // Restored counts as owned, but only Purchased entries are finalized on Android,
                // and every matching Purchased entry is finalized, not just the first.
                if (purchases != null && purchases.Any(p => p.ProductId == productId
                    && (p.State == PurchaseState.Purchased || p.State == PurchaseState.Restored)))
                {
                    foreach (var purchase in purchases)
                    {
                        if (purchase.ProductId == productId && purchase.State == PurchaseState.Purchased)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await billing.FinalizePurchaseAsync(purchase.PurchaseToken);
                            }
                        }
                    }

                    wasItemPurchased = true;
                    return true;
                }

                wasItemPurchased = false;
                return false;
            },
            async (e) =>
            {
                await onError(GetErrorString(e));
            });

            return wasItemPurchased;
        }

        /// <summary>
        /// Returns false without connecting when billing is unsupported; otherwise DisconnectAsync
        /// runs after every path, including early returns and caught exceptions. A billing purchase
        /// exception goes to onException and returns false, while any other exception is swallowed
        /// and falls through to the final return false. With a null onConnected, a successful
        /// connection alone returns true.
        /// </summary>
        public async Task<bool> Execute(Func<Task<bool>> onConnected, Func<InAppBillingPurchaseException, Task> onException)
        {
            if (!CrossInAppBilling.IsSupported) return false;

            var billing = CrossInAppBilling.Current;

            try
            {
                try
                {
                    var connected = await billing.ConnectAsync(true);

                    if (!connected)
                    {
                        return false;
                    }

                    if (onConnected != null)
                    {
                        return await onConnected();
                    }

                    return true;
                }
                catch (InAppBillingPurchaseException e)
                {
                    if (onException != null)
                    {
                        await onException(e);
                    }

                    return false;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Only four purchase errors get a message; every other PurchaseError maps to null.
        /// </summary>
        private string GetErrorString(InAppBillingPurchaseException e)
        {
            switch (e.PurchaseError)
            {
                case PurchaseError.AppStoreUnavailable:
                    return "Currently the app store seems to be unavailble. Try again later.";
                case PurchaseError.BillingUnavailable:
                    return "Billing seems to be unavailable, please try again later.";
                case PurchaseError.PaymentInvalid:
                    return "Payment seems to be invalid, please try again.";
                case PurchaseError.PaymentNotAllowed:
                    return "Payment does not seem to be enabled/allowed, please try again.";
                default:
                    return null;
            }
        }
    }
}
