/*
 * Processes any saved deeplink on entering the state and finishes only when that processing calls
 * back.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region ProcessDeeplinkAction
	public class ProcessDeeplinkAction : CollectionAction
	{
		public override void OnEnter ()
		{
			base.OnEnter ();
			Sony.Deeplinks.ProcessSavedDeeplink (() => { Finish (); });

		}
	}
	#endregion
}
