/*
 * Grants the minimap event reward when an event is active and the manager says the user should be
 * rewarded; otherwise it finishes at once. A jeweled chest popup shows the rolled boosters. When
 * it is done, the reward goes into inventory, the service is told rewards were given, data is
 * saved, and a completion popup opens using the event's share text and image ids. Closing that
 * popup completes the event, hides the minimap HUD and finishes. Sharing while offline does the
 * same but reports no internet first; sharing online opens the native share sheet and leaves the
 * popup open.
 */
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopMinimapRewardIfCompletedAction : CollectionAction
    {
        RewardData m_rewardData;

        /// <summary>
        /// Filled from the active event in the done handler and read when sharing; both are empty
        /// until then.
        /// </summary>
        string m_minimapFBShareTextId = string.Empty;
        string m_minimapFBShareImageFilename = string.Empty;

        public override void OnEnter()
        {
            base.OnEnter();
            MinimapEventData activeMinimapEventData = MinimapEventManager.Instance.GetActiveEvent();

            if (activeMinimapEventData != null && MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent())
            {
                OpenRewardSequencePopup();
                // The rewarded analytics event is sent when the popup opens, before the player has
                // collected anything.
                Sony.Analytics.Minimap_Event(MinimapEffector.REWARDED);
            }
            else
            {
                Finish();
            }
        }

        public void OpenRewardSequencePopup()
        {
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

            popup.rewardSequenceType = RewardSequenceType.MINIMAP;
            popup.chestType = ChestType.Jeweled;

            string rewardId = LannodexMinimapEventService.Instance.GetRewardIdForCurrentEvent();
            m_rewardData = RewardSystem.GetRewardForChestType(
                saveService.playerData.highestLevelCompletedIndex, ChestType.Jeweled);

            popup.ClearRewards();

            // Same filter as the mission reward flow: NPCUnlock boosters are not shown, and rolls
            // of zero or less are logged and skipped.
            foreach (var booster in m_rewardData.boosters)
            {
                if (booster.booster == BoosterType.NPCUnlock)
                    continue;

                var quantity = booster.GetRolledQuantity();
                if (quantity <= 0)
                {
                    Debug.LogWarning("Quantity is 0.");
                }
                else
                {
                    popup.SetBoosterReward(booster.booster, quantity);
                }
            }

            popup.DoneEvent += OnRewardSequenceDone;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void OnRewardSequenceDone()
        {
            CloseRewardSequencePopup();
            // The inventory update, the service notice and the save all happen before the
            // completion popup opens, so the reward is stored whatever the player does next.
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.MINIMAP);
            LannodexMinimapEventService.Instance.RewardsGivenToUser();
            saveService.Save(true);

            // The event must still be active after rewards are given, since its share ids are read
            // from it without a null check.
            MinimapEventData activeMinimapEventData = MinimapEventManager.Instance.GetActiveEvent();

            m_minimapFBShareTextId = activeMinimapEventData.facebookWinShare_id;
            m_minimapFBShareImageFilename = activeMinimapEventData.facebookWinImage_id;
            OpenMinimapEventCompletedPopup();
        }

        void CloseRewardSequencePopup()
        {
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= OnRewardSequenceDone;
            popupService.ClosePopup(popup);
        }

        void OpenMinimapEventCompletedPopup()
        {
            var popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");

            // Handlers are added on each opening and removed in CloseMinimapEventCompletedPopup,
            // which both closing and offline sharing go through.
            popup.CloseEvent += MinimapCompletedPopupOnCloseEvent;
            popup.ShareEvent += MinimapCompletedPopupOnShareEvent;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void MinimapCompletedPopupOnShareEvent()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // When offline, the completion popup closes as on its close button, then all popups
                // close, so the no-internet notice appears on a clear screen.
                CloseMinimapEventCompletedPopup();
                LannodexMinimapEventService.Instance.CompleteCurrentEvent();
                hud.minimapHud.HideHUD();
                StartCoroutine(ReportNoInternet());
            }
            else
            {
                // The message is localized from the stored text id; a missing local image path is
                // logged, but sharing still proceeds.
                string message = Localization.GetText(m_minimapFBShareTextId);
                string localImagePath = DownloadManager.Instance.GetLocalPath(m_minimapFBShareImageFilename);
                if (string.IsNullOrEmpty(localImagePath))
                {
                    LogIt.Error(this, "null imagePath when sharing");
                }
                var fbLinkTextId = "Lannodex Bubble Story";
                string linkName;
                // When no localization exists, the raw id becomes the link name and an error is
                // logged.
                if(Localization.HasTextId(fbLinkTextId))
                    linkName = Localization.GetText(fbLinkTextId);
                else
                {
                    linkName = fbLinkTextId;
                    LogIt.Error(this, "Missing localization for " + fbLinkTextId);
                }
                NativeShare.Share(message, localImagePath, "https://www.facebook.com/examplegamepage/", linkName, "text/html", false, "Select sharing app");
            }
        }

        IEnumerator ReportNoInternet()
        {
            popupService.CloseAllPopups();

            // Waits until the popup service is idle with no active popup, then for an end of frame
            // and 0.2 seconds more, before raising the no-internet event with Finish as its
            // callback.
            yield return new WaitWhile(() => popupService.isTransitioning || popupService.activePopup != null);

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.2f);

            NetworkServiceErrorHandler.CallGenericNoInternetEvent(Finish);
        }

        void MinimapCompletedPopupOnCloseEvent()
        {
            CloseMinimapEventCompletedPopup();
            // The event is completed and the HUD is hidden when the completion popup closes, not
            // when sharing online.
            LannodexMinimapEventService.Instance.CompleteCurrentEvent();
            hud.minimapHud.HideHUD();
            Finish();
        }

        /// <summary>
        /// Detaches both handlers before closing, so later openings start without this action's
        /// handlers.
        /// </summary>
        void CloseMinimapEventCompletedPopup()
        {
            var popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");
            popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
            popup.ShareEvent -= MinimapCompletedPopupOnShareEvent;
            popupService.ClosePopup(popup);
        }
    }
}
