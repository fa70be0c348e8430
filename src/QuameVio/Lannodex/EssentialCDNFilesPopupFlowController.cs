/*
 * Runs a popup sequence for players whose next level index (highest completed plus one) is 99 or
 * more. It first shows a connect-to-internet popup. When that popup closes, it checks
 * reachability: if there is no connection, it waits until the popup service is idle and reopens
 * the popup. Otherwise it initializes priority downloads and shows a loading bar popup, and
 * closing that popup ends the flow. isActive is true from StartFlow until EndFlow, which invokes
 * the callback given to StartFlow.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using QuameVio.Popups;
using System.Collections;
using System;

namespace QuameVio.Lannodex
{
    public class EssentialCDNFilesPopupFlowController
    {
        private IPopupService PopupService
        {
            get
            {
                return NewPopupService.Instance;
            }
        }
        LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        public bool isActive { get; private set; }
        public bool isDismissableBeforeFinishing { get; set; }

        private event System.Action FinishEvent;
        public void StartFlow(System.Action _finishCallback = null)
        {
            // Plain assignment, so a new StartFlow replaces any earlier callback instead of adding
            // to it.
            FinishEvent = _finishCallback;
            isActive = true;
            
            // Example: a highest completed index of 97 gives 98, so the flow ends at once. An
            // index of 98 gives 99, so the popup opens.
            if (SaveService.playerData.highestLevelCompletedIndex + 1 >= 99)
            {
                OpenConnectToInternetPopup();
            }
            else
            {
                EndFlow();
            }
        }

        void EndFlow()
        {
            isActive = false;
            if (FinishEvent != null)
                FinishEvent();
        } 

        void OpenConnectToInternetPopup()
        {
			ClosePopup popup = PopupService.GetPopup<ClosePopup>("ConnectToInternetPopup");
            // The handler is removed again on close, so each reopen leaves exactly one
            // subscription.
            popup.CloseEvent += ConnectToInternetCloseEvent;
            PopupService.OpenAndCloseOthers(popup);
        }

        void ConnectToInternetCloseEvent()
        {
            CloseConnectToInternetPopup();
        }

        void CloseConnectToInternetPopup()
        {
			ClosePopup popup = PopupService.GetPopup<ClosePopup>("ConnectToInternetPopup");
            popup.CloseEvent -= ConnectToInternetCloseEvent;
            PopupService.ClosePopup(popup);

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                CoroutineRunner.Instance.StartCoroutine(DelayOpenConnectToInternetPopup());
                return;
            }
            OpenLoadingBarPopup();
        }

        IEnumerator DelayOpenConnectToInternetPopup()
        {
            // Waits until no transition is running and no popup is active, so the reopened popup
            // does not collide with the one just closed.
            yield return new WaitWhile(() => PopupService.isTransitioning || PopupService.activePopup != null);
            OpenConnectToInternetPopup();
        }

        void OpenLoadingBarPopup()
        {
            PriorityDownloadManager.Instance.Initialize();
			LoadingBarPopup popup = PopupService.GetPopup<LoadingBarPopup>("LoadingBarPopup");
			popup.CloseEvent += LoadingBarPopupCloseEvent;
            // Set before opening, so the popup has the value when it is shown.
            popup.isDismissableBeforeFinishing = isDismissableBeforeFinishing;
            PopupService.OpenAndCloseOthers(popup);
        }

        private void LoadingBarPopupCloseEvent()
        {
            CloseLoadingBarPopup();
        }

        void CloseLoadingBarPopup()
        {
            // Looks up the same named popup, here typed as ClosePopup, to remove the handler added
            // in OpenLoadingBarPopup.
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("LoadingBarPopup");
            popup.CloseEvent -= LoadingBarPopupCloseEvent;
            PopupService.ClosePopup(popup);

            EndFlow();
        }
    }
}
