/*
 * Records the initial location tutorial as completed, under the key IsLocationFTUEShownAction
 * checks, then saves at once and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region LocationFTUEShownAction
	public class LocationFTUEShownAction : CollectionAction
	{
		public override void OnEnter ()
		{
			base.OnEnter ();
			saveService.playerData.completedFtues.Add (IsLocationFTUEShownAction.INITIAL_LOCATION_FTUE);
			saveService.Save ();
			Finish ();
		}
	}
	#endregion
}
