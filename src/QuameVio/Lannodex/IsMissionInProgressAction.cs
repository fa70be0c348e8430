/*
 * Sends yesEvent while a mission remains or the last mission's reward is uncollected, and noEvent
 * only when neither holds, so an uncollected reward counts as in progress.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region IsMissionInProgressAction
    public class IsMissionInProgressAction : CollectionAction
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public override void OnEnter()
        {
            base.OnEnter();
            if (missionService.HasNextMission() || !missionService.HasCollectedLastMissionReward())
            {
                Fsm.Event(yesEvent);
            }
            else
            {
                Fsm.Event(noEvent);
            }
        }
    }
    #endregion
}
