/*
 * Drives the seasonal event badge through one scene instance, which the static Initialize reaches.
 * Refresh shows the badge only while an event runs and is not yet finished, and Update rewrites
 * the time left each frame. Paying to win spends coins, marks the event paid and opens the gold
 * chest. When the chest sequence ends, its reward goes to the inventory, the event is completed
 * and the completed popup opens. Closing that popup runs the stored callback. Without enough
 * coins, the coin store flow starts instead.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The seasonal event's badge on the collection HUD: its time left and progress, paying to
    /// finish it for coins, and its chest once it is done, then the completed popup.
    /// </summary>
    public class SeasonalEventHUD : MonoBehaviour
    {
        [SerializeField] private Text m_timerText;
        [SerializeField] private Text m_progressText;
        [SerializeField] private Button m_payToWinButton;
        [SerializeField] private Text m_payToWinCostText;
        [SerializeField] private IconDatabase m_iconDatabase;

        private static SeasonalEventHUD s_instance;

        private RewardData m_rewardData;
        private Action m_rewardDone;
        private CoinStoreFlowController m_coinStoreFlowController;

        private static IPopupService PopupService
        {
            get { return NewPopupService.Instance; }
        }

        private void Awake()
        {
            s_instance = this;
            m_payToWinButton.onClick.AddListener(HandlePayToWinClicked);
        }

        /// <summary>Shows the badge while an event runs; then the machine goes on.</summary>
        public static void Initialize(Action doneCallback)
        {
            // With no badge in the scene there is nothing to refresh, but a given callback still
            // runs so the caller goes on.
            if (s_instance != null)
            {
                s_instance.Refresh();
            }
            if (doneCallback != null)
            {
                doneCallback();
            }
        }

        private void Refresh()
        {
            ActiveSeasonalEvent state = SeasonalEventManager.GetCurrentSeasonalEventState();
            // The badge is visible only while the manager reports time left and neither payment
            // nor progress has finished the event. For example, progress 10 of amount 10 hides it.
            gameObject.SetActive(SeasonalEventManager.seasonalEventInProgress && !SeasonalEventManager.HasCompletedSeasonalEvent);
            // With no event state, the texts keep whatever they last showed.
            if (state != null)
            {
                m_progressText.text = state.progress + "/" + ActiveSeasonalEvent.seasonalEventData.amount;
                m_payToWinCostText.text = state.PayToWinCost().ToString();
            }
        }

        private void Update()
        {
            // The state is read again each frame because the time left keeps changing; the timer
            // text is left alone when there is no event.
            ActiveSeasonalEvent state = SeasonalEventManager.GetCurrentSeasonalEventState();
            if (state != null)
            {
                m_timerText.text = state.TimeRemainingText();
            }
        }

        private void HandlePayToWinClicked()
        {
            ActiveSeasonalEvent state = SeasonalEventManager.GetCurrentSeasonalEventState();
            if (state == null)
            {
                return;
            }
            int cost = state.PayToWinCost();
            // With too few coins, only the coin store flow opens; nothing is spent or marked.
            if (LannodexSaveService.Instance.playerData.GetCoins() < cost)
            {
                m_coinStoreFlowController = new CoinStoreFlowController();
                m_coinStoreFlowController.StartFlow(m_iconDatabase);
                return;
            }
            // Coins are removed before the state is marked paid and saved, which makes
            // HasCompletedSeasonalEvent true. Refresh is the callback, so once the completed popup
            // closes the badge hides, because the completed event no longer yields a state.
            MivilinInventory.RemoveCoins(cost, CoinEffector.OTHER, "seasonalEvent");
            state.paidToWin = true;
            SeasonalEventManager.SetCurrentSeasonalEventState(state);
            OpenRewardSequencePopup(Refresh);
        }

        /// <summary>Opens the event's chest; granted once it closes, and the event counts as played.</summary>
        public void OpenRewardSequencePopup(Action doneCallback)
        {
            // The callback and the rolled reward are kept in fields because they are used only
            // when the popups close. A second call before then overwrites them.
            m_rewardDone = doneCallback;
            // The reward is rolled for a gold chest at the player's highest completed level index.
            // Only its boosters are put on the popup, but the whole RewardData is handed to the
            // inventory later.
            m_rewardData = RewardSystem.GetRewardForChestType(LannodexSaveService.Instance.playerData.highestLevelCompletedIndex, ChestType.Gold);
            RewardSequencePopup popup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.chestType = ChestType.Gold;
            popup.rewardSequenceType = RewardSequenceType.SEASONAL;
            popup.ClearRewards();
            foreach (BoosterTouple booster in m_rewardData.boosters)
            {
                popup.SetBoosterReward(booster.booster, booster.GetRolledQuantity());
            }
            // This subscription is removed in HandleRewardSequenceDone, so each opening adds and
            // removes one handler.
            popup.DoneEvent += HandleRewardSequenceDone;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleRewardSequenceDone()
        {
            RewardSequencePopup popup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= HandleRewardSequenceDone;
            PopupService.ClosePopup(popup);
            // The reward is applied before CompleteCurrentSeasonalEvent records the event as
            // played, clears the active id and saves.
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.SEASONAL);
            SeasonalEventManager.CompleteCurrentSeasonalEvent();

            SeasonalEventCompletedPopup completed = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
            completed.CloseEvent += HandleCompletedPopupClosed;
            PopupService.OpenAndGoToFrontOfQueue(completed);
        }

        private void HandleCompletedPopupClosed()
        {
            // Closing the completed popup ends the flow: its handler is removed, and the stored
            // callback runs (Refresh, when the event was paid for).
            SeasonalEventCompletedPopup completed = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
            completed.CloseEvent -= HandleCompletedPopupClosed;
            PopupService.ClosePopup(completed);
            if (m_rewardDone != null)
            {
                m_rewardDone();
            }
        }
    }
}
