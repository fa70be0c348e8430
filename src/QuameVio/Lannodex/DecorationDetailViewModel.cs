/*
 * Holds, read-only after construction, the decoration offered for sale, the price the detail view
 * both shows and checks against the coins, whether it is a quest object, and the callbacks the
 * view invokes for Buy, Cancel and too few coins.
 */
using System;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    /// <summary>One decoration offered for sale, with what Buy, Cancel and too few coins do.</summary>
    public class DecorationDetailViewModel : BaseViewModel
    {
        public DecorationDetailViewModel(DecorationData decorationData, int price, bool isQuestObject, Action onBuy, Action onCancel, Action onOpenCoinShop)
        {
            DecorationData = decorationData;
            // The price comes in as its own argument instead of being read from the decoration,
            // and it is this value the view shows and compares.
            Price = price;
            IsQuestObject = isQuestObject;
            BuyAction = onBuy;
            CancelAction = onCancel;
            OpenCoinShopAction = onOpenCoinShop;
        }

        public DecorationData DecorationData { get; private set; }
        public int Price { get; private set; }
        public bool IsQuestObject { get; private set; }
        public Action BuyAction { get; private set; }
        public Action CancelAction { get; private set; }
        public Action OpenCoinShopAction { get; private set; }
    }
}
