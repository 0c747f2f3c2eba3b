// Stands in for Unity IAP (UnityEngine.Purchasing): a billing stand-in with no store behind it.
// It initialises with the products it is given; every purchase is declined (unpaid) unless a test
// has approved it first with TestStore.Approve(productId).
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreExtension
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }

    public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1, AppNotKnown = 2 }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, SignatureInvalid = 3,
        UserCancelled = 4, PaymentDeclined = 5, DuplicateTransaction = 6, Unknown = 7
    }

    public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }

    public interface IPurchasingModule
    {
    }

    public abstract class AbstractPurchasingModule : IPurchasingModule
    {
    }

    public class StandardPurchasingModule : AbstractPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }

        public ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }

        internal Product(ProductDefinition definition, bool available)
        {
            this.definition = definition;
            // The stand-in store has no price list; every product shows the same test price.
            metadata = new ProductMetadata("$0.01");
            availableToPurchase = available;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> products = new List<Product>();

        internal ProductCollection(IEnumerable<Product> products) { this.products.AddRange(products); }

        public Product[] all { get { return products.ToArray(); } }

        /// <summary>The product with this id, or null when the store does not know it.</summary>
        public Product WithID(string id) { return products.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public abstract class UnityPurchasing
    {
        /// <summary>Ends in listener.OnInitialized, or OnInitializeFailed(NoProductsAvailable) for an empty catalogue.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            TestStore store = new TestStore(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The stand-in store. Purchases are declined unless a test approved them.</summary>
    public sealed class TestStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static readonly List<string> approved = new List<string>();

        static TestStore()
        {
            EngineHost.onReset += approved.Clear;
        }

        /// <summary>Test hook: the next purchase of this product (only) is paid.</summary>
        public static void Approve(string productId)
        {
            approved.Add(productId);
        }

        private readonly IStoreListener listener;
        private readonly ProductCollection catalogue;

        internal TestStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            catalogue = new ProductCollection(definitions.ConvertAll(d => new Product(d, true)));
        }

        public ProductCollection products { get { return catalogue; } }

        /// <summary>Answers ProcessPurchase when approved, else OnPurchaseFailed(PaymentDeclined).</summary>
        public void InitiatePurchase(Product product)
        {
            if (product == null || !product.availableToPurchase || catalogue.WithID(product.definition.id) != product)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (approved.Remove(product.definition.id))
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            else
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public void InitiatePurchase(string productId)
        {
            InitiatePurchase(catalogue.WithID(productId) ?? new Product(new ProductDefinition(productId, ProductType.Consumable), false));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ext ? ext : default(T);
        }

        /// <summary>There is no store account to restore from: answers false.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            callback(false);
        }
    }
}
