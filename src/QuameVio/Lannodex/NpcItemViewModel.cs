/*
 * Defines a read-only snapshot of one item's list state, plus callbacks for its place and buy
 * actions. Both constructors set every value once. Only the longer one sets QuantityStored and
 * IsQuestObject, so the shorter one leaves them at 0 and false. PlaceClicked passes its arguments
 * to the place callback. BuyClicked shows a tooltip at the given position instead of calling the
 * buy callback when the price is zero or less.
 */
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex

{
	public interface INpcItemViewModel : IViewModel
	{
		NpcType NpcType { get; }
		bool IsStored { get; }
		int NpcPrice { get; }
		bool IsUnlocked { get; }
		int QuantityStored { get; }
		BasePlaceableData NpcData { get; }
		bool IsRecentlyUnlocked { get; }
		bool isBuyable { get; }
		bool IsSeenByPlayer { get; }
		bool IsQuestObject { get; }

		void PlaceClicked(Vector3 position, string npcId);

		void BuyClicked(Vector3 toolTipPosition);
	}
}


	public class NpcItemViewModel : BaseViewModel, INpcItemViewModel {
		public BasePlaceableData NpcData { get; private set; }
		/// <summary>
		/// These private events hold the constructor callbacks, so outside code can trigger them
		/// only through PlaceClicked and BuyClicked.
		/// </summary>
		private event System.Action<Vector3, string> PlaceClickedEvent;
		private event System.Action BuyButtonClickedEvent;

		/// <summary>
		/// This constructor does not take a stored quantity or a quest flag.
		/// </summary>
		public NpcItemViewModel(BasePlaceableData _npcData, NpcType _npcType, int _npcItemPrice, bool _isStored,
		                         bool _isUnlocked, bool _isBuyable, bool _isRecentlyUnlocked, bool _isSeenByPlayer, 
		                         System.Action<Vector3, string> _placeClickedCallbackAction, System.Action _buyClickedCallbackAction)
		{

			NpcData = _npcData;
			NpcType = _npcType;
			NpcPrice = _npcItemPrice;
			IsStored = _isStored;
			IsUnlocked = _isUnlocked;
            isBuyable = _isBuyable;
			IsRecentlyUnlocked = _isRecentlyUnlocked;
			IsSeenByPlayer = _isSeenByPlayer;
			PlaceClickedEvent = _placeClickedCallbackAction;
			BuyButtonClickedEvent = _buyClickedCallbackAction;
		}

        /// <summary>
        /// This constructor also takes the stored quantity and the quest flag that NpcItemView uses
        /// for the "xN" text and the star object.
        /// </summary>
        public NpcItemViewModel(BasePlaceableData npcData, NpcType npcType, int _npcItemPrice, bool _isStored, bool _isQuestObject,
								 int quantityStored, bool _isUnlocked, bool _isBuyable, bool _isRecentlyUnlocked, bool _isSeenByPlayer, 
								 System.Action<Vector3, string> _placeClickedCallbackAction, System.Action _buyClickedCallbackAction)
		{

            NpcData = npcData;
            NpcType = npcType;
            NpcPrice = _npcItemPrice;
            IsStored = _isStored;
			QuantityStored = quantityStored;
            IsUnlocked = _isUnlocked;
            isBuyable = _isBuyable;
			IsQuestObject = _isQuestObject;
			IsRecentlyUnlocked = _isRecentlyUnlocked;
			IsSeenByPlayer = _isSeenByPlayer;
			PlaceClickedEvent = _placeClickedCallbackAction;
			BuyButtonClickedEvent = _buyClickedCallbackAction;
		}

		public NpcType NpcType { get; private set; }

		public int NpcPrice { get; private set; }

		public bool IsStored { get; private set; }

		public int QuantityStored { get; private set; }

		public bool IsUnlocked { get; private set; }

		public bool IsRecentlyUnlocked { get; private set; }

        public bool isBuyable { get; private set; }

		public bool IsSeenByPlayer { get; private set; }

		public bool IsQuestObject { get; private set; }

		public void PlaceClicked(Vector3 position, string npcId) {
			// If no place callback was given, the click does nothing.
			if (PlaceClickedEvent != null) {
				PlaceClickedEvent(position, npcId);
			}
		}

		public void BuyClicked(Vector3 toolTipPosition) {
			// A price of zero or less never reaches the buy callback. For example, a buyable item
			// priced at 0 whose buy button was shown opens the text tooltip at the button's
			// position.
			if (NpcPrice <= 0)
            {
                var noCoinsToolTip = QuameVio.ToolTips.ToolTipService.instance.GetToolTip<QuameVio.ToolTips.ToolTipText>("MaxMivilinText");
                // This replaces the text id on the tooltip instance returned by the service before
                // the tooltip is opened.
                noCoinsToolTip.toolTipText.id = "PurchaseUniqueNPC_DecorationPaneItem";
                QuameVio.ToolTips.ToolTipService.instance.OpenAt(noCoinsToolTip, toolTipPosition);
            }
            else if (BuyButtonClickedEvent != null)
            {
                BuyButtonClickedEvent();
            }
		}
	}
