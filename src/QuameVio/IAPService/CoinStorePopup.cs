/*
 * Builds a purchase button for each pack while the popup is enabled and destroys them on disable,
 * passing PurchaseService results on through its own events meanwhile. COINSTORE_LAYOUT is a
 * comma-separated list of pack names, and names without a SKU get no button. The service handlers
 * are added in OnEnable and removed in OnDisable; the two must stay paired, or handlers pile up on
 * the shared service.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.IAPService
{
    /// <summary>
    /// The coin store: a button for each pack of the layout (COINSTORE_LAYOUT); a tap buys it, and
    /// the popup tells whether the purchase went through or failed.
    /// </summary>
    public class CoinStorePopup : ClosePopup
    {
        [SerializeField] private MivilinPurchasingButton m_purchasingButtonPrefab;
        [SerializeField] private Transform m_buttonParent;

        private readonly List<MivilinPurchasingButton> m_buttons = new List<MivilinPurchasingButton>();

        public event Action<string> PurchaseSuccessful;
        public event Action<string, string> PurchaseFailed;

        protected override void OnEnable()
        {
            base.OnEnable();
            PurchaseService.Instance.ProductFulfilled += HandleProductFulfilled;
            PurchaseService.Instance.PurchaseFailed += HandlePurchaseFailed;
            foreach (string packName in GameConstants.GetString("COINSTORE_LAYOUT").Split(','))
            {
                string sku = PurchaseService.Instance.FindSku(packName.Trim());
                if (sku == null)
                {
                    continue;
                }
                MivilinPurchasingButton button = Instantiate(m_purchasingButtonPrefab, m_buttonParent);
                // Trimming lets the layout read "Small, Big" with spaces.
                button.name = packName.Trim();
                button.Sku = sku;
                // The tap goes straight to the service, and results come back only through the
                // service events handled below.
                button.Clicked += PurchaseService.Instance.Purchase;
                button.UpdateDisplay();
                m_buttons.Add(button);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            PurchaseService.Instance.ProductFulfilled -= HandleProductFulfilled;
            PurchaseService.Instance.PurchaseFailed -= HandlePurchaseFailed;
            foreach (MivilinPurchasingButton button in m_buttons)
            {
                // Destroying and clearing on disable lets the next opening rebuild from the
                // current layout without duplicate buttons.
                Destroy(button.gameObject);
            }
            m_buttons.Clear();
        }

        private void HandleProductFulfilled(Product product)
        {
            if (PurchaseSuccessful != null)
            {
                // Listeners get the id from the store product's definition, not the pack name.
                PurchaseSuccessful(product.definition.id);
            }
        }

        private void HandlePurchaseFailed(string sku, string reason)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(sku, reason);
            }
        }
    }
}
