/*
 * Serves as a base for a component that starts the in-app store at Start, with each subclass SKU
 * added as a consumable. IsInitialized turns true only when the store reports success and hands
 * over its controller. Each purchase stays pending while the subclass's validator checks its
 * receipt. A valid receipt is confirmed and passed to PurchaseService to grant; an invalid receipt
 * or a failed purchase is reported to it as a failure.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// Sets up the store with the game's products when the game starts, and keeps it across scenes.
    /// A purchase's goods are confirmed once its receipt is valid.
    /// </summary>
    public abstract class BasePurchaseServiceInitializer : MonoBehaviour, IStoreListener
    {
        private IStoreController m_storeController;

        public static BasePurchaseServiceInitializer Instance { get; protected set; }

        public bool IsInitialized
        {
            get { return m_storeController != null; }
        }

        public IStoreController StoreController
        {
            get { return m_storeController; }
        }

        protected abstract string[] Skus { get; }

        /// <summary>The store's publisher key.</summary>
        protected abstract string AndroidIapKey { get; }

        protected abstract IReceiptValidator ReceiptValidator { get; }

        protected virtual void Awake()
        {
            // Keeps the object, and with it the stored controller, across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void Start()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (string sku in Skus)
            {
                builder.AddProduct(sku, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_storeController = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            LogIt.Error(this, "The store did not start: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // The result comes back through the callback, possibly later, so the confirmation
            // cannot happen before this method returns.
            ReceiptValidator.Validate(e.purchasedProduct, (isValid, product) =>
            {
                if (isValid)
                {
                    m_storeController.ConfirmPendingPurchase(product);
                    PurchaseService.Instance.Fulfil(product);
                }
                else
                {
                    LogIt.Error(this, "Invalid receipt for " + product.definition.id);
                    PurchaseService.Instance.Fail(product.definition.id, "Invalid receipt");
                }
            });
            // Pending leaves the transaction open; only ConfirmPendingPurchase on a valid receipt
            // completes it, so an invalid one stays unconfirmed.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            LogIt.Log(this, "Purchase of " + (product != null ? product.definition.id : "an unknown product") + " failed: " + failureReason);
            // A null product is reported with a null SKU.
            PurchaseService.Instance.Fail(product != null ? product.definition.id : null, failureReason.ToString());
        }
    }
}
