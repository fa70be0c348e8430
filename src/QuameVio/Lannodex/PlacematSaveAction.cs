/*
 * Saves player data through the save service on entering the state and finishes immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region PlacematSaveAction
	public class PlacematSaveAction : CollectionAction
	{
		public override void OnEnter ()
		{
			base.OnEnter ();
			saveService.Save();
			Finish ();
		}
	}
	#endregion
}
