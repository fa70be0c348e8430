/*
 * Opens the challenge leaderboard the first time it is reached for each challenge id. The record
 * is kept in secure player prefs under the constant prefix joined with the id, so id "abc" gives
 * KEY_FIRSTTIME_LEADERBOARDOPENabc. The leaderboard call receives Finish as its callback. With no
 * challenge in progress, a repeat visit, or a state without an id, the action finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region PopHeftysLeaderboardFirstTimeAction
	public class PopHeftysLeaderboardFirstTimeAction : CollectionAction
	{
		const string KEY_FIRSTTIME_LEADERBOARDOPEN = "KEY_FIRSTTIME_LEADERBOARDOPEN";

		public override void OnEnter ()
		{			
			base.OnEnter ();
			if (ChallengeManager.challengeIsInProgress) {
				ActiveChallengeData challengeState = ChallengeManager.GetCurrentChallengeState ();
				if (challengeState == null || string.IsNullOrEmpty (challengeState.challengeId)) {
					LogIt.Error (this, "Challenge in progress and active challenge mismatch.");
					Finish ();
				} else {
					string key = KEY_FIRSTTIME_LEADERBOARDOPEN + challengeState.challengeId;
					if (SecurePlayerPrefs.GetInt (key, 0) == 0) {
						hud.challengeModeHud.OpenHeftysChallengeLeaderboard (Finish);
						SecurePlayerPrefs.SetInt (key, 1);
						SecurePlayerPrefs.Save ();
					} else {
						Finish ();
					}
				}
			} else {
				Finish ();
			}
		}
	}
	#endregion
}
