/*
 * Stand-in for a billing service (Unity IAP, UnityEngine.Purchasing). Initialize lists the
 * products that the configuration names (title: the id; no price: "0.00" in "XXX", ISO's code for
 * no currency), a frame later. Every purchase is answered unpaid: a frame after InitiatePurchase
 * the listener's OnPurchaseFailed gets the product with UserCancelled (an unknown id is only
 * logged); ProcessPurchase is never called and no product gets a receipt. Only test
 * code completes a purchase, by building a Product (with a receipt) and a PurchaseEventArgs
 * through their public constructors and handing them to the game's handler itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// UnityPurchasing.Initialize turns each definition collected by ConfigurationBuilder into a
    /// Product and builds a StoreController, which it passes to the listener as both controller and
    /// extension provider. The initialization answer and each purchase answer go through NextFrame,
    /// a frame hook that removes itself before it runs, so each callback fires on one later frame
    /// only.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string receipt { get; private set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        public Product(ProductDefinition definition, ProductMetadata metadata, string receipt = null)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.receipt = receipt;
            availableToPurchase = true;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }
        internal ProductCollection(Product[] all) { this.all = all; }

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    /// <summary>Store-specific ids of one product: store name → id.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids_ = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) ids_[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids_.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance_ = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance_; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products_ = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

        /// <summary>This service is no named store, so the product keeps its own id as its store id.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products_.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>A frame later: OnInitialized with the configured products, or
        /// OnInitializeFailed(NoProductsAvailable) when there are none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products_.Select(d => new Product(d, new ProductMetadata("0.00", d.id, "", "XXX", 0m))).ToArray();
            Debug.Log("Billing: initializing with " + products.Length + " products");
            StoreController.NextFrame(() =>
            {
                if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else
                {
                    var controller = new StoreController(listener, products);
                    listener.OnInitialized(controller, controller);
                }
            });
        }
    }

    internal class StoreController : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener listener_;
        public ProductCollection products { get; private set; }

        internal StoreController(IStoreListener listener, Product[] products)
        {
            listener_ = listener;
            this.products = new ProductCollection(products);
        }

        public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.Log("Billing: trying to purchase an unknown product");
                return;
            }
            var reason = product.availableToPurchase ? PurchaseFailureReason.UserCancelled : PurchaseFailureReason.ProductUnavailable;
            Debug.Log("Billing: purchase of " + product.definition.id + " answered unpaid (" + reason + ")");
            NextFrame(() => listener_.OnPurchaseFailed(product, reason));
        }

        internal static void NextFrame(Action action)
        {
            Action once = null;
            once = () => { Engine.FrameHooks -= once; action(); };
            Engine.FrameHooks += once;
        }
    }
}
