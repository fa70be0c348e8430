/*
 * Initializes the seasonal event HUD on entering the state; the action logs and finishes only when
 * the HUD's completion callback runs, so the state waits for it.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region InitializeSeasonalEventHUDAction
    public class InitializeSeasonalEventHUDAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            SeasonalEventHUD.Initialize(HandleInitComplete);
        }

        void HandleInitComplete()
        {
            LogIt.Mukul("Init done");
            Finish();
        }
    }
    #endregion
}
