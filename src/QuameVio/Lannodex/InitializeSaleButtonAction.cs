/*
 * Initializes the HUD's sale button on entering the state, then finishes at once with no callback
 * to wait for.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex.Collection;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    #region InitializeSaleButtonAction
    public class InitializeSaleButtonAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            hud.IamSaleButtonRef.Initialize();
            Finish();
        }
    }
    #endregion
}
