/*
 * Runs the mission reward flow in three steps linked by callbacks. First, a rainbow chest popup
 * lists the rolled boosters and the mission's NPC. Next, a HUD sequence places that NPC on the
 * placemat. Finally, the reward, with the NPC added, is written to inventory and the mission is
 * marked collected. The fields carry the reward, the NPC id and the popup's animation controller
 * between callbacks, so they are reset on each entry.
 */
using HutongGames.PlayMaker;
using JetBrains.Annotations;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [PublicAPI]
    [ActionCategory("Collection")]
    public class MissionRewardSequenceAction : CollectionAction
    {
        bool m_didRewardNpc;
        CollectNpcAnimController m_npcAnimationController;
        RewardData m_rewardData;
        string m_rewardedNpcId;

        public override void OnEnter()
        {
            base.OnEnter();
            m_didRewardNpc = false;
            m_rewardedNpcId = null;
            m_npcAnimationController = null;
            OpenRewardSequencePopup();
        }

        void OpenRewardSequencePopup()
        {
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

            popup.chestType = ChestType.Rainbow;
            popup.rewardSequenceType = RewardSequenceType.MISSION;

            popup.ClearRewards();

            m_didRewardNpc = true;

            // The reward, the NPC and the mission later marked collected all come from the highest
            // completed level index, so that index must stay the same until the flow finishes.
            m_rewardData = RewardSystem.GetRewardForChestType(saveService.playerData.highestLevelCompletedIndex, ChestType.Rainbow);

            m_rewardedNpcId = missionService.GetNpcRewardForMission(saveService.playerData.highestLevelCompletedIndex);
            popup.SetNpcReward(m_rewardedNpcId);

            // NPCUnlock boosters are left off the popup, since the NPC is shown through
            // SetNpcReward and its unlock is added only after placement. Rolls of zero or less are
            // logged and skipped.
            foreach (var booster in m_rewardData.boosters)
            {
                if (booster.booster == BoosterType.NPCUnlock)
                    continue;

                var quantity = booster.GetRolledQuantity();
                if (quantity <= 0)
                {
                    Debug.LogWarning("Quantity is 0.");
                }
                else
                {
                    popup.SetBoosterReward(booster.booster, quantity);
                }
            }

            // Unsubscribed again in CloseRewardSequencePopup, so each opening leaves no handler
            // behind.
            popup.DoneEvent += OnRewardSequenceDone;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void OnRewardSequenceDone()
        {
            if (m_didRewardNpc)
            {
                // The controller is read before the popup closes so the placement sequence can
                // animate the NPC the popup showed.
                var rewardSequencePopup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
                m_npcAnimationController = rewardSequencePopup.npcAnimationController;
                CloseRewardSequencePopup();
                PlayNpcPlacementSequence();
            }
            else
            {
                CloseRewardSequencePopup();
                Finish();
            }
        }

        void CloseRewardSequencePopup()
        {
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= OnRewardSequenceDone;
            popupService.ClosePopup(popup);
        }

        void PlayNpcPlacementSequence()
        {
            BasePlaceableData basePlaceableData;
            mivilinDatabase.TryGetBasePlaceableData(m_rewardedNpcId, out basePlaceableData);
            var npcType = mivilinDatabase.GetNpcType(m_rewardedNpcId);
            // The handler is subscribed before the sequence starts, so even an immediate
            // completion reaches it.
            hud.placeNpcToPlacematSequence.SequenceDoneEvent += OnPlaceNpcToPlacematSequenceDone;
            hud.placeNpcToPlacematSequence.StartSequence(
                PlacematViewModel, PanesController, hud, basePlaceableData, npcType, m_npcAnimationController);
        }

        void OnPlaceNpcToPlacematSequenceDone()
        {
            hud.placeNpcToPlacematSequence.SequenceDoneEvent -= OnPlaceNpcToPlacematSequenceDone;

            // The NPC unlock joins the reward only after placement, so inventory receives the
            // boosters and the NPC in one update.
            var npcRewardBooster = new BoosterTouple();
            npcRewardBooster.NPCID = m_rewardedNpcId;
            npcRewardBooster.booster = BoosterType.NPCUnlock;
            m_rewardData.boosters.Add(npcRewardBooster);
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.MISSION);
            PanesController.InitBadges();
            missionService.SetMissionRewardCollected(saveService.playerData.highestLevelCompletedIndex);
            hud.RefreshMissionHud();
            Finish();
        }
    }
}
