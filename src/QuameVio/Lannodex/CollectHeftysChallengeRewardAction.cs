/*
 * Runs as a PlayMaker state action: on entry it finishes at once unless an ended challenge's
 * reward is owed, else it fetches that challenge's board and opens the reward sequence for the
 * player's rank. The reward is granted, marked collected and saved only when the sequence reports
 * done, then the challenge HUD hides and the action finishes. m_rewardData carries the rolled
 * reward between the two callbacks.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	/// <summary>The ended challenge's chest for the player's rank on its board, granted once.</summary>
	[ActionCategory("Collection")]
	public class CollectHeftysChallengeRewardAction : CollectionAction
	{
		private RewardData m_rewardData;

		public override void OnEnter ()
		{
			base.OnEnter ();
			if (!ChallengeManager.ShouldRewardPlayerIfChallengeComplete ()) {
				Finish ();
				return;
			}
			LannodexDynamoDB.Instance.GetChallengeScores (saveService.playerData.activeChallengeId, OpenRewardSequencePopup);
		}

		private void OpenRewardSequencePopup (List<ChallengeScore> scores)
		{
			// A player missing from the board gets rank 0, and that 0 is what both reward lookups
			// receive.
			int rank = ChallengeManager.GetRank (scores, saveService.playerData.playerId);
			m_rewardData = RewardSystem.GetRewardBasedOnRankForHeftysChallenge (rank);
			var popup = popupService.GetPopup<RewardSequencePopup> ("RewardSequencePopup");
			popup.chestType = RewardSystem.GetChestTypeForHeftyRank (rank);
			popup.rewardSequenceType = RewardSequenceType.HEFTYSCHALLENGE;
			popup.ClearRewards ();
			foreach (BoosterTouple booster in m_rewardData.boosters) {
				popup.SetBoosterReward (booster.booster, booster.GetRolledQuantity ());
			}
			popup.DoneEvent += OnRewardSequenceDone;
			popupService.OpenAndGoToFrontOfQueue (popup);
		}

		private void OnRewardSequenceDone ()
		{
			var popup = popupService.GetPopup<RewardSequencePopup> ("RewardSequencePopup");
			// Removing the handler stops the shared popup from calling this action again when it
			// is next used.
			popup.DoneEvent -= OnRewardSequenceDone;
			popupService.ClosePopup (popup);
			// Granting, then setting the flag and saving, makes
			// ShouldRewardPlayerIfChallengeComplete false for this challenge afterwards.
			RewardSystem.UpdateRewardDataInInventory (m_rewardData, RewardSequenceType.HEFTYSCHALLENGE);
			saveService.playerData.challengeRewardCollected = true;
			saveService.Save (true);
			hud.challengeModeHud.HideHUD ();
			Finish ();
		}
	}
}
