/*
 * Runs the seasonal event manager's initialization on entering the state and finishes immediately
 * after the call returns.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region InitializeSeasonalEventsAction
    public class InitializeSeasonalEventsAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            SeasonalEventManager.Init();
            Finish();
        }
    }
    #endregion
}
