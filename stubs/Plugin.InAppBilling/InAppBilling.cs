// Stand-in for Plugin.InAppBilling: there is no app store here, so billing answers unpaid. The
// store connects and lists no products; nothing is owned, and a purchase fails with
// PurchaseError.BillingUnavailable. Only a test's own call to CrossInAppBilling.OwnForTest makes
// an item owned; no start, setting or file does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Restored,
        Canceled,
        Failed
    }

    public enum PurchaseError
    {
        GeneralError,
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        ItemUnavailable
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base($"Purchase failed: {error}")
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> FinalizePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        static readonly Unpaid _current = new Unpaid();

        public static bool IsSupported => true;

        public static IInAppBilling Current => _current;

        /// <summary>
        /// Test hook: makes the store hold a purchase of productId, as if it had been paid.
        /// </summary>
        public static void OwnForTest(string productId) => _current.Own(productId);

        /// <summary>
        /// Test hook: the store holds no purchase again.
        /// </summary>
        public static void ResetForTest() => _current.Reset();

        class Unpaid : IInAppBilling
        {
            readonly List<InAppBillingPurchase> _purchases = new List<InAppBillingPurchase>();

            public void Own(string productId)
            {
                lock (_purchases)
                    _purchases.Add(new InAppBillingPurchase { ProductId = productId, PurchaseToken = Guid.NewGuid().ToString(), State = PurchaseState.Purchased });
            }

            public void Reset()
            {
                lock (_purchases)
                    _purchases.Clear();
            }

            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult(Enumerable.Empty<InAppBillingProduct>());

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                lock (_purchases)
                    return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.ToList());
            }

            /// <summary>
            /// An owned item comes back as the store would give it again; anything else cannot be
            /// paid for here.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                lock (_purchases)
                {
                    InAppBillingPurchase owned = _purchases.FirstOrDefault(p => p.ProductId == productId);
                    return owned != null
                        ? Task.FromResult(owned)
                        : Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.BillingUnavailable));
                }
            }

            public Task<bool> FinalizePurchaseAsync(string purchaseToken)
            {
                lock (_purchases)
                    return Task.FromResult(_purchases.Any(p => p.PurchaseToken == purchaseToken));
            }
        }
    }
}
