// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Initialize hands the
// listener a controller whose products have no receipt; a purchase fails (PaymentDeclined) and a restore
// answers false. Only a test's own call, StandInStore.CompletePurchaseForTest, completes a purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public ProductDefinition(string theId, string theStoreSpecificId, ProductType theType)
        {
            id = theId;
            storeSpecificId = theStoreSpecificId;
            type = theType;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition theDefinition)
        {
            definition = theDefinition;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Product[] itsProducts;

        internal ProductCollection(Product[] theProducts)
        {
            itsProducts = theProducts;
        }

        public Product[] all
        {
            get { return itsProducts; }
        }

        public Product WithID(string theId)
        {
            return Array.Find(itsProducts, aProduct => aProduct.definition.id == theId);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product theProduct)
        {
            purchasedProduct = theProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        Dictionary<string, string> GetIntroductoryPriceDictionary();
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnInitializeFailed(InitializationFailureReason error, string message);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule itsInstance;

        public static StandardPurchasingModule Instance()
        {
            if (itsInstance == null)
            {
                itsInstance = new StandardPurchasingModule();
            }
            return itsInstance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> itsProducts = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            itsProducts.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Starts the store: theListener.OnInitialized is called with the products of theBuilder, none paid.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> aProducts = new List<Product>();
            foreach (ProductDefinition aDefinition in builder.itsProducts)
            {
                aProducts.Add(new Product(aDefinition));
            }
            StandInStore aStore = new StandInStore(listener, new ProductCollection(aProducts.ToArray()));
            StandInStore.itsCurrent = aStore;
            // OnInitialized runs at once, inside Initialize, and OnInitializeFailed is never
            // called; in Unity initialization completes later and can fail.
            listener.OnInitialized(aStore, aStore);
        }
    }

    /// <summary>The store behind UnityPurchasing.Initialize: nothing is paid, purchases fail, restores find nothing.</summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal static StandInStore itsCurrent;

        private readonly IStoreListener itsListener;
        private readonly ProductCollection itsProducts;
        private Action<Product> itsDeferredListener;

        internal StandInStore(IStoreListener theListener, ProductCollection theProducts)
        {
            itsListener = theListener;
            itsProducts = theProducts;
        }

        public ProductCollection products
        {
            get { return itsProducts; }
        }

        public void InitiatePurchase(Product product)
        {
            // The failure reaches the listener synchronously, inside InitiatePurchase; Unity
            // reports the outcome later through ProcessPurchase or OnPurchaseFailed.
            itsListener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
        }

        public void InitiatePurchase(string productId)
        {
            InitiatePurchase(itsProducts.WithID(productId));
        }

        /// <summary>
        /// Does nothing here; in Unity this finishes a purchase that ProcessPurchase left pending.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        public void RegisterPurchaseDeferredListener(Action<Product> callback)
        {
            // Stored but never called here; Unity calls it when an Apple purchase is deferred, as
            // with Ask to Buy.
            itsDeferredListener = callback;
        }

        public Dictionary<string, string> GetIntroductoryPriceDictionary()
        {
            // Always empty here; Unity fills it from the App Store's product data.
            return new Dictionary<string, string>();
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // Always reports false and processes no purchases here; in Unity a successful restore
            // reports true and passes restored products to ProcessPurchase.
            if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// For tests only (nothing in src/ or player/ calls it): completes a purchase of theProductId in the
        /// store that UnityPurchasing.Initialize started, giving the product a receipt and calling the
        /// listener's ProcessPurchase. Returns false when no store was started or no such product exists.
        /// </summary>
        public static bool CompletePurchaseForTest(string theProductId)
        {
            if (itsCurrent == null)
            {
                return false;
            }
            Product aProduct = itsCurrent.itsProducts.WithID(theProductId);
            if (aProduct == null)
            {
                return false;
            }
            aProduct.hasReceipt = true;
            aProduct.transactionID = Guid.NewGuid().ToString();
            aProduct.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + aProduct.transactionID + "\",\"Payload\":\"test\"}";
            itsCurrent.itsListener.ProcessPurchase(new PurchaseEventArgs(aProduct));
            return true;
        }
    }
}
