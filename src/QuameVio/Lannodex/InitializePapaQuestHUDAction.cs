using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	/// <summary>Shows the timed quest's badge, and its tutorial or popup when there is news; done once they close.</summary>
	[ActionCategory("Collection")]
	public class InitializePapaQuestHUDAction : CollectionAction
	{
		public override void OnEnter ()
		{
			base.OnEnter ();
			PapaQuestHUD.Initialize (Finish);
		}
	}
}
