/*
 * Sets the panes controller's location-tutorial flag before simulating a locations tab click, so
 * the flag is already set when the click is handled, then finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region OpenLocationsTabJournalForFTUEAction
	public class OpenLocationsTabJournalForFTUEAction : CollectionAction
	{
		public override void OnEnter ()
		{						
			base.OnEnter ();
			PanesController.ShouldShowLocationFTUE = true;
			PanesController.HandleLocationsTabClick();
			Finish ();
		}
	}
	#endregion
}
