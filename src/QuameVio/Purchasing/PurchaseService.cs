using System;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// The store as the game sees it: whether it is ready, the packs' prices, buying one, and the
    /// pack granted once its receipt is valid (its coins, and a bundle's booster).
    /// </summary>
    public class PurchaseService
    {
        public static PurchaseService Instance { get; } = new PurchaseService();

        public event Action<Product> ProductFulfilled;

        public event Action<string, string> PurchaseFailed;

        private static IStoreController Store
        {
            get { return BasePurchaseServiceInitializer.Instance == null ? null : BasePurchaseServiceInitializer.Instance.StoreController; }
        }

        public bool PurchaseEnabled()
        {
            return Store != null;
        }

        public string GetProductPrice(string sku)
        {
            Product product = Store == null ? null : Store.products.WithID(sku);
            return product == null ? null : product.metadata.localizedPriceString;
        }

        /// <summary>The store id of a pack, by the last part of its id ("coinpack1").</summary>
        public string FindSku(string packName)
        {
            Product product = Store == null ? null : Store.products.all.FirstOrDefault(p => p.definition.id.EndsWith("." + packName));
            return product == null ? null : product.definition.id;
        }

        public void Purchase(string sku)
        {
            if (Store == null)
            {
                Fail(sku, "The store is not ready.");
                return;
            }
            Store.InitiatePurchase(sku);
        }

        internal void Fulfil(Product product)
        {
            string sku = product.definition.id;
            MivilinInventory.AddCoins(GameConstants.GetCoinQuantityForIap(sku), CoinEffector.BUYCOINS);
            IAPBundleData? bundle = IAPBundleManager.GetIapBundleData(sku);
            if (bundle.HasValue)
            {
                RewardSystem.UpdateInventory(bundle.Value.BundleReward, RewardSequenceType.IAP);
            }
            LannodexSaveService.Instance.Save(true);
            if (ProductFulfilled != null)
            {
                ProductFulfilled(product);
            }
        }

        internal void Fail(string sku, string reason)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(sku, reason);
            }
        }
    }
}
