// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Products have no receipt and every
// purchase the program starts fails; only TestStore.CompletePurchase, called by a test itself, completes one.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _storeIds = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) _storeIds[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _storeIds.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) => this.definition = definition;
        public ProductDefinition definition { get; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal readonly List<Product> _all = new List<Product>();
        public Product[] all => _all.ToArray();
        public Product WithID(string id) => _all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;
        public Product purchasedProduct { get; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();
        /// <summary>
        /// Both module arguments are ignored in this stub, whereas Unity IAP uses them to choose
        /// the stores it works with.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        /// <summary>
        /// storeIDs is ignored here, so store-specific product IDs are dropped and each product
        /// keeps only id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            _products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            TestStore store = new TestStore(listener, builder._products);
            TestStore.Current = store;
            // OnInitialized is called at once, before Initialize returns, whereas Unity IAP
            // initializes asynchronously and calls the listener later.
            listener.OnInitialized(store, store);
        }
    }

    // The stand-in store behind UnityPurchasing.Initialize: no payment can be taken, so purchases fail.
    public sealed class TestStore : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener _listener;

        internal static TestStore Current;

        internal TestStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            _listener = listener;
            foreach (ProductDefinition d in definitions) products._all.Add(new Product(d));
        }

        public ProductCollection products { get; } = new ProductCollection();

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            _listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
        }

        // For tests only: completes a purchase of the product on the last initialized store as if it had been paid.
        public static PurchaseProcessingResult CompletePurchase(string productId)
        {
            Product product = Current?.products.WithID(productId);
            if (product == null) throw new System.InvalidOperationException($"No initialized store sells '{productId}'.");
            product.receipt = "{\"Store\":\"TestStore\",\"TransactionID\":\"" + System.Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + productId + "\"}";
            return Current._listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
