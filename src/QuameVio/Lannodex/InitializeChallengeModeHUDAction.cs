using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	/// <summary>Shows the challenge's badge while a challenge runs or its reward waits; hides it otherwise.</summary>
	[ActionCategory("Collection")]
	public class InitializeChallengeModeHUDAction : CollectionAction
	{
		public override void OnEnter ()
		{
			base.OnEnter ();
			if (ChallengeManager.challengeIsInProgress || ChallengeManager.ShouldRewardPlayerIfChallengeComplete ()) {
				hud.challengeModeHud.InitHUD ();
			} else {
				hud.challengeModeHud.gameObject.SetActive (false);
			}
			Finish ();
		}
	}
}
