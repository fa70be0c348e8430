/*
 * Resets the input locker before the base entry logic runs, then finishes immediately.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region ResetInputLockerAction
	public class ResetInputLockerAction : CollectionAction
	{
		public override void OnEnter ()
		{
			InputLocker.Reset ();
			base.OnEnter ();

			Finish ();
		}
	}
	#endregion
}
