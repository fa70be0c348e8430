/*
 * When the seasonal event manager reports a completed event, opens the seasonal HUD's reward popup
 * and finishes only when its callback runs; otherwise it finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region PopSeasonalQuestRewardIfCompletedAction
    public class PopSeasonalQuestRewardIfCompletedAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (SeasonalEventManager.HasCompletedSeasonalEvent)
            {
                hud.seasonalEventHud.OpenRewardSequencePopup(CloseRewards);
            }
            else
            {
                Finish();
            }
        }

        void CloseRewards()
        {
            Finish();
        }
    }
    #endregion
}
