/*
 * Activates the streak event HUD's object before initializing it, then finishes at once without
 * waiting for a callback.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region InitializeStreakEventHUD
    public class InitializeStreakEventHUD : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            hud.StreakEventHudRef.gameObject.SetActive(true);
            hud.StreakEventHudRef.Init();
            Finish();
        }
    }
    #endregion
}
