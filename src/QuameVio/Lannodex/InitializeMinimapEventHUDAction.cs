/*
 * Initializes the minimap HUD on entering the state and finishes the action only when the HUD's
 * completion callback runs.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region InitializeMinimapEventHUDAction
    public class InitializeMinimapEventHUDAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            hud.minimapHud.Init(HandleInitComplete);
        }

        void HandleInitComplete()
        {
            Finish();
        }
    }
    #endregion
}
