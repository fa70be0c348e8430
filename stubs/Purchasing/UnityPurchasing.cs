// Stand-in for Unity IAP (billing): the store knows the products it is configured with, and every
// purchase answers unpaid (the payment is declined). Only a test's own call to ApproveNextPurchase
// makes one purchase go through. Publisher keys are not used.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true here, whereas Unity IAP says whether the store offers the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return receipt != null; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    /// <summary>What the store says of a product: every price here is the same.</summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get { return "$0.99"; } }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            m_products = products.ToList();
        }

        public Product[] all { get { return m_products.ToArray(); } }

        public Product WithID(string id)
        {
            return m_products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; }
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class UnityPurchasing
    {
        private static int s_approved;

        /// <summary>For a test's own call only: the next purchase goes through, with a receipt.</summary>
        public static void ApproveNextPurchase()
        {
            s_approved++;
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.m_products.Select(d => new Product(d))));
            // The listener hears of success at once, inside this call. Unity IAP answers later and
            // can call OnInitializeFailed instead.
            listener.OnInitialized(store, store);
        }

        private sealed class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener m_listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                m_listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    m_listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (s_approved <= 0)
                {
                    Debug.Log("Billing: the payment for " + productId + " is declined");
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                s_approved--;
                product.transactionID = System.Guid.NewGuid().ToString();
                product.receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + product.transactionID + "\"}";
                // What ProcessPurchase returns is not used, so Pending and Complete end alike.
                m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            /// <summary>
            /// Does nothing, unlike Unity IAP, where this completes a purchase that was left
            /// pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }
        }
    }
}
