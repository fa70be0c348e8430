/*
 * Drives one pass through the coin store. StartFlow shows a no-internet popup or opens the store
 * popup and subscribes to its events. A purchase opens either a bundle or a coin success popup,
 * then closes the store. A failure opens a failure popup. Closing the no-internet popup or any
 * result popup raises FinishEvent. Closing the store without buying closes it but does not raise
 * FinishEvent.
 */
using System.Collections.Generic;
using QuameVio;
using QuameVio.IAPService;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
	public class CoinStoreFlowController
	{
		//=============================================================
		// member data
		//=============================================================

		public event System.Action FinishEvent;

		/// <summary>
		/// Set on a successful purchase and never reset here, so it holds for the controller's
		/// lifetime.
		/// </summary>
		private bool m_didMakeAPurchase;

		/// <summary>
		/// Supplied by StartFlow and used for the coin icon on the success popup, so StartFlow must
		/// run before any purchase.
		/// </summary>
		private IconDatabase m_iconDatabase;

		//=============================================================
		// private properties
		//=============================================================

		private IPopupService PopupService
		{
			get { return NewPopupService.Instance; }
		}

		private LannodexSaveService SaveService
		{
			get { return LannodexSaveService.Instance; }
		}

		//=============================================================
		// StartFlow
		//=============================================================

		public void StartFlow(IconDatabase _iconDatabase)
		{
			m_iconDatabase = _iconDatabase;

			UnityEngine.NetworkReachability ir = UnityEngine.Application.internetReachability;
			// Only NotReachable counts as offline; carrier and local network connections both
			// proceed to the store.
			bool noInternet = ir == UnityEngine.NetworkReachability.NotReachable;

			LogIt.Log(UnityEngine.Time.frameCount + " Got noInternet: " + noInternet + ". internetReachability: " + ir + ". ConstantsLoaded: " + GameConstants.ConstantsLoaded);
			if(noInternet)
			{
				NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetCloseButton);
			}
			else
			{
				OpenCoinStorePopup();
			}
		}

		private void HandleNoInternetCloseButton()
		{
			EndFlow();
		}

		//=============================================================
		// EndFlow
		//=============================================================

		private void EndFlow()
		{
			// The null check covers the case where no one has subscribed.
			if(FinishEvent != null)
			{
				FinishEvent();
			}
		}

		//=============================================================
		// Coin Store Popup
		//=============================================================

		private void OpenCoinStorePopup()
		{
		    Dictionary<string, string> dict = new Dictionary<string, string>();
		    // The coin count is added only when player data is loaded; otherwise the IAM request
		    // gets an empty dictionary.
		    if (SaveService.playerData != null)
		    {
		        dict["coins"] = SaveService.playerData.GetCoins().ToString();
		    }

            Sony.IAM.Request("iam.shop.opened", dict, null, null);
            Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN);

			CoinStorePopup coinStorePopup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");
		 
			// Every store outcome goes through CloseCoinStorePopup, which looks the popup up by
			// the same name and detaches these three handlers, so reopening does not stack them.
			coinStorePopup.CloseEvent += HandleCoinStoreCloseEvent;
			coinStorePopup.PurchaseFailed += HandleCoinStorePurchaseFailed;
			coinStorePopup.PurchaseSuccessful += HandleCoinStorePurchaseSuccessful;

			PopupService.OpenAndGoToFrontOfQueue(coinStorePopup);
		}

		private void HandleCoinStorePurchaseSuccessful(string iapId)
		{
			m_didMakeAPurchase = true;

			IAPBundleData? processedIAPBundleData = IAPBundleManager.GetIapBundleData(iapId);
			// Bundle data is present only for bundle IAPs, whose extra reward needs the multi-item
			// popup.
			if (processedIAPBundleData != null)
			{
				OpenMultiPurchaseSuccessPopup(iapId, processedIAPBundleData.Value.BundleReward);
			}
			else
			{
				OpenCoinPurchaseSuccessPopup(iapId);
			}

			// The result popup is opened before the store closes.
			CloseCoinStorePopup();
		    Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, iapId, GameConstants.GetCoinQuantityForIap(iapId));
		    Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, iapId);
		}

		private void HandleCoinStorePurchaseFailed(string iapId, string failReason)
		{
			LogIt.Log("CoinStoreFlowController was told that purchasing iapId " + iapId + " failed because " + failReason);
			OpenPurchaseFailedPopup();
			CloseCoinStorePopup();
		    Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId));
        }

		private void HandleCoinStoreCloseEvent()
		{
			// Closing the store by itself leaves the flow open, with no FinishEvent.
			CloseCoinStorePopup();
		}

		private void CloseCoinStorePopup()
		{
			CoinStorePopup coinStorePopup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");

			coinStorePopup.CloseEvent -= HandleCoinStoreCloseEvent;
			coinStorePopup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
			coinStorePopup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;

			PopupService.ClosePopup(coinStorePopup);

		    // The IAM request fires only if nothing was bought through this controller.
		    if (!m_didMakeAPurchase)
		    {
                Sony.IAM.Request("iam.shop.closedWithoutPurchase");
		    }
            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE);
		}

		//=============================================================
		// Purchase Failed Popup
		//=============================================================

		private void OpenPurchaseFailedPopup()
		{
			ExtraClosePopup failPopup = PopupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
			// The handler is removed in ClosePurchaseFailedPopup, which then ends the flow.
			failPopup.CloseEvent += HandleFailPopupCloseEvent;
			PopupService.OpenAndGoToFrontOfQueue(failPopup);
		}

		private void HandleFailPopupCloseEvent()
		{
			ClosePurchaseFailedPopup();
		}

		private void ClosePurchaseFailedPopup()
		{
			ExtraClosePopup failPopup = PopupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
			failPopup.CloseEvent -= HandleFailPopupCloseEvent;
			PopupService.ClosePopup(failPopup);

			EndFlow();
		}

		//=============================================================
		// Coin Purchase Success Popup
		//=============================================================

		private void OpenCoinPurchaseSuccessPopup(string iapKey)
		{
			PurchaseSuccessPopup successPopup = PopupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent += HandleCoinPurchaseSuccessCloseEvent;

			int coinPurchaseQuantity = GameConstants.GetCoinQuantityForIap(iapKey);
			// A non-positive quantity is logged but still shown.
			if(coinPurchaseQuantity <= 0)
			{
				LogIt.Error(this, "coinPurchaseQuantity " + coinPurchaseQuantity + " for " + iapKey);
			}
			successPopup.quantity = coinPurchaseQuantity;
			successPopup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

			PopupService.OpenAndGoToFrontOfQueue(successPopup);
		}

		private void HandleCoinPurchaseSuccessCloseEvent()
		{
			CloseCoinPurchaseSuccessPopup();
		}

		private void CloseCoinPurchaseSuccessPopup()
		{
			PurchaseSuccessPopup successPopup = PopupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;

			PopupService.ClosePopup(successPopup);

			EndFlow();
		}


		//=============================================================
		// Multi Purchase Success Popup
		//=============================================================

		private void OpenMultiPurchaseSuccessPopup(string iapKey, BoosterTouple bonusRewardData)
		{
			MultiPurchaseSuccessPopupView multiPurchaseView = PopupService.GetPopup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
			if (multiPurchaseView != null)
			{
				RewardData rewardData = new RewardData();

				// The bonus booster comes first and the coins second; a bundle with 500 coins
				// yields two entries, the bonus then 500 coins.
				rewardData.boosters.Add(bonusRewardData);
				rewardData.boosters.Add(new BoosterTouple(BoosterType.CoinsSingle, GameConstants.GetCoinQuantityForIap(iapKey), string.Empty));

				IMultiPurchaseSuccessPopupViewModel viewModel = new MultiPurchaseSuccessPopupViewModel(rewardData);
				multiPurchaseView.ViewModel = viewModel;

				multiPurchaseView.CloseEvent += MultiPurchaseSuccessPopupViewOnCloseEvent;

				PopupService.OpenAndGoToFrontOfQueue(multiPurchaseView);
			}
		}

		private void MultiPurchaseSuccessPopupViewOnCloseEvent()
		{
			// This is the same service the PopupService property returns, used to detach the
			// handler and close the popup before ending the flow.
			MultiPurchaseSuccessPopupView multiPurchaseView = NewPopupService.Instance.GetPopup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
			multiPurchaseView.CloseEvent -= MultiPurchaseSuccessPopupViewOnCloseEvent;

			NewPopupService.Instance.ClosePopup(multiPurchaseView);
			EndFlow();
		}
	}
}
