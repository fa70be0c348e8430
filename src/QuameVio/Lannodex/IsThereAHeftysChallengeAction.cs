/*
 * Branches on whether the challenge manager reports a current challenge state: any non-null state
 * sends yesEvent and null sends noEvent; the state's contents, such as its challenge id, are not
 * checked here.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region IsThereAHeftysChallengeAction
    public class IsThereAHeftysChallengeAction : CollectionAction
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public override void OnEnter()
        {
            base.OnEnter();
            ActiveChallengeData challengeState = ChallengeManager.GetCurrentChallengeState();
            if (challengeState != null)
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
