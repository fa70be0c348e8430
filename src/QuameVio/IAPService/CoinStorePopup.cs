using System;
using QuameVio.BubbleShooter;

namespace QuameVio.IAPService
{
    /// <summary>The coin store: the coin packs for sale; it tells whether a purchase went through or failed.</summary>
    public class CoinStorePopup : ClosePopup
    {
        public event Action<string> PurchaseSuccessful;
        public event Action<string, string> PurchaseFailed;
    }
}
