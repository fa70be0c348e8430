/*
 * Resets the input locker, then pulses the play button and finishes immediately.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex {
	[ActionCategory("Collection")]
	#region PulsePlayButtonAction
	public class PulsePlayButtonAction : CollectionAction {
		public override void OnEnter () {
			base.OnEnter ();
			InputLocker.Reset ();
			SendPulseEvent ();
			Finish ();
		}

		void SendPulseEvent () {
			PulsePlayButton.Pulse ();
		}
	}
	#endregion
}
