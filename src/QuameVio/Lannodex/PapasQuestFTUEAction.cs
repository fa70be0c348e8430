/*
 * Shows the quest tutorial popup once, when quests are unlocked and the tutorial has not been
 * seen. Confirming closes the popup, opens the mission tab and finishes; otherwise the action
 * finishes at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region PapasQuestFTUEAction
    public class PapasQuestFTUEAction : CollectionAction
    {
        public override void OnEnter()
        {
            if (QuestManager.IsUnlocked() && !QuestManager.HasSeenFtue())
            {
                OpenQuestFtuePopup();
                // The tutorial is marked seen as soon as the popup is queued, not on confirm, so
                // it is not offered again even if never confirmed.
                QuestManager.SetFtueAsSeen();
            }
            else
            {
                Finish();
            }
        }

        void OpenQuestFtuePopup()
        {
            var popup = popupService.GetPopup<ConfirmPopup>("QuestFtuePopup");
            popup.ConfirmEvent += QuestFtuePopupConfirmClicked;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void QuestFtuePopupConfirmClicked()
        {
            CloseQuestFtuePopup();
            hud.panesController.HandleMissionTabClick();
            Finish();
        }

        void CloseQuestFtuePopup()
        {
            var popup = popupService.GetPopup<ConfirmPopup>("QuestFtuePopup");
            popup.ConfirmEvent -= QuestFtuePopupConfirmClicked;
            popupService.ClosePopup(popup);
        }
    }
    #endregion
}
