/*
 * Builds and tears down the missions pane: a pinned-quest banner and up to three quest rows
 * created under an attach point. ShowPane and RefreshContent call LoadContent, which reads
 * PinnedQuestsManager, QuestManager and the save service, spawns active, cooldown or locked rows,
 * and subscribes button and QuestManager handlers. DestroyContent undoes all of that, so each
 * LoadContent needs a DestroyContent before it to avoid duplicate rows and handlers. Resetting or
 * collecting a quest goes through popups from the popup service, with m_selectedQuestItem carrying
 * the chosen row across the popup callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    public class MissionPaneView : MonoBehaviour {
        /// <summary>
        /// Caps the number of quest rows. It also sets the list capacity and the count of locked
        /// placeholders.
        /// </summary>
        private const int MAX_ACTIVE_QUESTS = 3;

        /// <summary>
        /// At most one cooldown row exists at a time; null when none is shown.
        /// </summary>
        private CooldownQuestItem m_cooldownQuestItem;

        public event Action OnPinnedQuestCompleteClicked;

        [SerializeField]
        private Animator m_pinnedQuestAnimator;

        [SerializeField]
        private IconDatabase m_iconDb;

        [SerializeField]
        private Text m_pinnedQuestHeaderText;
        [SerializeField]
        private Text m_pinnedQuestBlurbText;

        [SerializeField]
        private Image m_pinnedQuestRewardIcon;
        [SerializeField]
        private Text m_pinnedQuestProgressText;
        [SerializeField]
        private UIImageFillMeter m_pinnedQuestProgress;
        [SerializeField]
        private Button m_pinnedQuestButton;
        [SerializeField]
        private Image m_pinnedQuestBg;

        [SerializeField]
        private Button m_pinnedQuestInfoButton;

        [SerializeField]
        private RewardChestTooltip m_pinnedQuestChestTooltip;

        [SerializeField]
        private ActiveQuestItem m_activeQuestItemPrefab;

        [SerializeField]
        private CooldownQuestItem m_cooldownQuestItemPrefab;

        [SerializeField]
        private LockedQuestItem m_lockedQuestItemPrefab;

        [SerializeField]
        private Transform m_attachPoint;

        [SerializeField]
        private GameObject m_noQuestObject;

        /// <summary>
        /// The row chosen for a reset or collect. It is set before the popup opens and read again
        /// in ChangeQuestSequence or OnRewardSequenceDone.
        /// </summary>
        private ActiveQuestItem m_selectedQuestItem;

        /// <summary>
        /// The reward rolled when the reward popup opens, kept so the same reward goes into the
        /// inventory when the popup finishes.
        /// </summary>
        private RewardData m_rewardData;

        private IPopupService popupService {
            get { return NewPopupService.Instance; }
        }

        private LannodexSaveService saveService {
            get { return LannodexSaveService.Instance; }
        }

        private List<ActiveQuestItem> m_activeQuestItems = new List<ActiveQuestItem>(MAX_ACTIVE_QUESTS);

        private List<LockedQuestItem> m_lockedQuestItems = new List<LockedQuestItem>(MAX_ACTIVE_QUESTS);

        /// <summary>
        /// The pane starts hidden and is shown only through ShowPane.
        /// </summary>
        private void Start() {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }


        public void ShowPane() {
            gameObject.SetActive(true);
            LoadContent();
        }

        /// <summary>
        /// Content is destroyed before the pane is deactivated, so the QuestManager subscription
        /// and the button listeners go away together with the rows.
        /// </summary>
        public void HidePane() {
            DestroyContent();
            gameObject.SetActive(false);
        }

        void RefreshContent() {
            DestroyContent();
            LoadContent();
        }

        void LoadContent() {
            var pinnedQuest = PinnedQuestsManager.GetActiveEvent();

            // The info button is hidden on each load and shown again only for place-starred-NPC
            // quests. Their listener is removed again in DestroyContent.
            m_pinnedQuestInfoButton.gameObject.SetActive(false);
            if (pinnedQuest.HasValue) {
                PossibleRewards possibleRewards = RewardSystem.GetPossibleRewardsForChestType(pinnedQuest.Value.RewardType);
                m_pinnedQuestChestTooltip.SetContent(possibleRewards);

                PinnedQuestsManager.SetPlayerSeenQuestValue(1);
                if (!string.IsNullOrEmpty(pinnedQuest.Value.LocationId)) {
                    // The background sprite is looked up by location id under Resources
                    // UI/PinnedQuest. A missing sprite falls back to the village location image,
                    // and an empty id keeps the current sprite.
                    var questSprite = Resources.Load<Sprite>("UI/PinnedQuest/" + pinnedQuest.Value.LocationId );
                    if (questSprite == null) {
                        questSprite = Resources.Load<Sprite>("UI/PinnedQuest/villageLocation");
                    }
                    m_pinnedQuestBg.sprite = questSprite; 
                }
                if(pinnedQuest.Value.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.PlaceStarredNpcs) {
                    m_pinnedQuestInfoButton.gameObject.SetActive(true);
                    m_pinnedQuestInfoButton.onClick.AddListener(OnPinnedQuestInfoClicked);
                }
                
                m_pinnedQuestHeaderText.text = Frameworks.Localization.Localization.GetText(pinnedQuest.Value.QuestTitleLocKey);
                m_pinnedQuestBlurbText.text = Frameworks.Localization.Localization.GetText(pinnedQuest.Value.QuestBlurbLocKey);
                m_pinnedQuestRewardIcon.sprite = m_iconDb.GetIconForChest(pinnedQuest.Value.RewardType);


                var pinnedQuestAmount = pinnedQuest.Value.PinnedQuestAmount;
                // The meter starts from the progress saved at the previous view divided by the
                // quest amount, then its fill is set to the current progress over the amount. The
                // current progress is then stored as the next starting point.
                if(saveService.playerData.userViewedPinnedQuestProgress > 0f) {
                    m_pinnedQuestProgress.SetInitialValue(saveService.playerData.userViewedPinnedQuestProgress/pinnedQuestAmount);
                } else {
                    m_pinnedQuestProgress.SetInitialValue(0f);
                }
                
                var progress = PinnedQuestsManager.GetProgressForQuest(pinnedQuest.Value);
                saveService.playerData.userViewedPinnedQuestProgress = progress;
                m_pinnedQuestProgress.fillAmount = progress / pinnedQuestAmount;

                // Shows progress as "current/amount", e.g. "3/5".
                StringBuilder text = new StringBuilder();
                text.Append(progress);
                text.Append("/");
                text.Append(pinnedQuestAmount);
                m_pinnedQuestProgressText.text = text.ToString();

                // A completed quest triggers the Complete animation on every load. Otherwise the
                // NewQuest animation plays only once, guarded by the saved hasSeenNewPinnedQuest
                // flag, and the save keeps both the flag and the viewed progress.
                if (progress >= pinnedQuestAmount) {
                    m_pinnedQuestAnimator.SetTrigger("Complete");
                } else if(!saveService.playerData.hasSeenNewPinnedQuest) {
                    saveService.playerData.hasSeenNewPinnedQuest = true;
                    m_pinnedQuestAnimator.SetBool("NewQuest", true);
                    m_pinnedQuestAnimator.SetTrigger("Reset");
                }
                saveService.Save(false);
            } else {
                // Without a pinned quest the animator shows the no-quest state and nothing is
                // saved.
                m_pinnedQuestAnimator.SetBool("NoQuest", true);
            }

            // Added on every load and removed in DestroyContent.
            if (m_pinnedQuestButton) {
                m_pinnedQuestButton.onClick.AddListener(OnPinnedQuestClicked);
            }

            // Three cases: with quests off, the empty placeholder shows. With quests on but
            // locked, three locked placeholders appear. With quests unlocked, there is one row per
            // active quest.
            if (QuestManager.IsOn()) {
                m_noQuestObject.SetActive(false);
                if (QuestManager.IsUnlocked()) {
                    List<Quest> quests = QuestManager.GetActiveQuests();
                    foreach (var quest in quests) {
                        var activeQuestItem = Instantiate(m_activeQuestItemPrefab, m_attachPoint);
                        m_activeQuestItems.Add(activeQuestItem);
                        activeQuestItem.Init(quest);
                        activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
                        // The new-quest badge is worked out before SetQuestAsSeen, so a quest is
                        // flagged new only on the first load that shows it.
                        activeQuestItem.SetNewQuest(!QuestManager.IsQuestSeen(quest));
                        activeQuestItem.ResetEvent += OnQuestResetRequested;
                        activeQuestItem.CollectEvent += OnQuestCollectRequested;
                        QuestManager.SetQuestAsSeen(quest);
                    }

                    // A cooldown row with the next refresh time fills the gap when fewer than
                    // three quests are active and another is pending. For example, two active
                    // quests plus a pending one show two rows and a cooldown.
                    if (quests.Count < MAX_ACTIVE_QUESTS && QuestManager.HasNextQuest()) {
                        m_cooldownQuestItem = Instantiate(m_cooldownQuestItemPrefab, m_attachPoint);
                        m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
                    }
                    // The empty placeholder shows only when there are no quest rows and no further
                    // quest is pending.
                    m_noQuestObject.SetActive(m_activeQuestItems.Count <= 0 && !QuestManager.HasNextQuest());
                } else {
                    for (int i = 0; i < MAX_ACTIVE_QUESTS; i++) {
                        var lockedQuestItem = Instantiate(m_lockedQuestItemPrefab, m_attachPoint);
                        m_lockedQuestItems.Add(lockedQuestItem);
                    }
                }
            } else {
                m_noQuestObject.SetActive(true);
            }

            // Subscribed on every load and unsubscribed in DestroyContent and OnDestroy, so a
            // quest that arrives while the pane is open adds a row.
            QuestManager.RefreshEvent += OnNewQuest;
        }

        void OnDestroy() {
            QuestManager.RefreshEvent -= OnNewQuest;
        }

        /// <summary>
        /// Destroys every spawned row, clears the lists and detaches the handlers attached by
        /// LoadContent, leaving the pane ready for another load.
        /// </summary>
        void DestroyContent() {
            foreach (var activeQuestItem in m_activeQuestItems) {
                Destroy(activeQuestItem.gameObject);
            }
            m_activeQuestItems.Clear();

            foreach (var lockedQuestItem in m_lockedQuestItems) {
                Destroy(lockedQuestItem.gameObject);
            }
            m_lockedQuestItems.Clear();

            if (m_cooldownQuestItem) {
                Destroy(m_cooldownQuestItem.gameObject);
                m_cooldownQuestItem = null;
            }

            QuestManager.RefreshEvent -= OnNewQuest;

            if (m_pinnedQuestButton) {
                m_pinnedQuestButton.onClick.RemoveListener(OnPinnedQuestClicked);
            }
            m_pinnedQuestInfoButton.onClick.RemoveListener(OnPinnedQuestInfoClicked);
            // Resets the meter so the next load starts again from the saved progress.
            m_pinnedQuestProgress.fillAmount = 0;
        }


        private void OnPinnedQuestInfoClicked() {
            OpenPinnedQuestInfo();
        }

        /// <summary>
        /// The close handler is attached before opening, and ClosePinnedQuestInfo detaches the same
        /// handler, so repeated opens do not pile it up.
        /// </summary>
        private void OpenPinnedQuestInfo() {
            var popup = popupService.GetPopup<ClosePopup>("PinnedQuestInfoPopup");
            popup.CloseEvent += ClosePinnedQuestInfo;
            popupService.OpenAndCloseOthers(popup);
        }

        private void ClosePinnedQuestInfo() {
            var popup = popupService.GetPopup<ClosePopup>("PinnedQuestInfoPopup");
            popup.CloseEvent -= ClosePinnedQuestInfo;
            popupService.ClosePopup(popup);
        }


        void OnQuestResetRequested(ActiveQuestItem activeQuestItem) {
            OpenResetConfirmationPopup(activeQuestItem);
        }

        /// <summary>
        /// Remembers the row so OnRewardSequenceDone can remove it once the reward popup finishes.
        /// </summary>
        void OnQuestCollectRequested(ActiveQuestItem activeQuestItem) {
            m_selectedQuestItem = activeQuestItem;
            OpenRewardSequencePopup(activeQuestItem.quest.questData.rewardType);
        }

        private void OnPinnedQuestClicked() {
            if(OnPinnedQuestCompleteClicked != null) {
                OnPinnedQuestCompleteClicked();
            }
        }

        void UpdateActiveButtonCanReset() {
            foreach (var activeQuestItem in m_activeQuestItems) {
                activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
            }
        }

        /// <summary>
        /// Handles a quest added by QuestManager by taking the last quest in the active list and
        /// adding it as a new row. When three are active the cooldown row is removed; otherwise it
        /// is moved below the new row and reset to the next refresh time.
        /// </summary>
        void OnNewQuest() {
            var quests = QuestManager.GetActiveQuests();

            if (quests.Count >= MAX_ACTIVE_QUESTS && m_cooldownQuestItem) {
                Destroy(m_cooldownQuestItem.gameObject);
                m_cooldownQuestItem = null;
            }

            var quest = quests[quests.Count - 1];
            var activeQuestItem = Instantiate(m_activeQuestItemPrefab, m_attachPoint);
            m_activeQuestItems.Add(activeQuestItem);
            activeQuestItem.Init(quest);
            activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
            activeQuestItem.SetNewQuest(true);
            activeQuestItem.ResetEvent += OnQuestResetRequested;
            activeQuestItem.CollectEvent += OnQuestCollectRequested;
            QuestManager.SetQuestAsSeen(quest);

            if (m_cooldownQuestItem != null) {
                m_cooldownQuestItem.transform.SetAsLastSibling();
                m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
            }
        }

        /// <summary>
        /// Called after a row is removed. It adds a cooldown row if there is room, none exists yet
        /// and another quest is pending, then updates the empty placeholder.
        /// </summary>
        void OnQuestComplete() {
            if (m_activeQuestItems.Count < MAX_ACTIVE_QUESTS && !m_cooldownQuestItem && QuestManager.HasNextQuest()) {
                m_cooldownQuestItem = Instantiate(m_cooldownQuestItemPrefab, m_attachPoint);
                m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
            }

            m_noQuestObject.SetActive(m_activeQuestItems.Count <= 0 && !QuestManager.HasNextQuest());
        }

        /// <summary>
        /// Handlers are attached here and detached in CloseResetConfirmationPopup, which both
        /// confirm and cancel go through.
        /// </summary>
        void OpenResetConfirmationPopup(ActiveQuestItem selectedQuestItem) {
            m_selectedQuestItem = selectedQuestItem;
            var popup = popupService.GetPopup<ConfirmCancelPopup>("ChangeQuestPopup");
            popup.ConfirmEvent += ConfirmationPopupConfirmClicked;
            popup.CancelEvent += ConfirmationPopupCancelClicked;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void ConfirmationPopupConfirmClicked() {
            CloseResetConfirmationPopup();
            StartCoroutine(ChangeQuestSequence());
        }

        void ConfirmationPopupCancelClicked() {
            CloseResetConfirmationPopup();
        }

        void CloseResetConfirmationPopup() {
            var popup = popupService.GetPopup<ConfirmCancelPopup>("ChangeQuestPopup");
            popup.ConfirmEvent -= ConfirmationPopupConfirmClicked;
            popup.CancelEvent -= ConfirmationPopupCancelClicked;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Closes the row and waits 0.2 seconds. It then puts the replacement quest on the same
        /// row, marks it new, and refreshes every row's reset button from CanChangeQuest before
        /// saving.
        /// </summary>
        IEnumerator ChangeQuestSequence() {
            m_selectedQuestItem.Close();
            yield return new WaitForSeconds(0.2f);

            Quest newQuest = QuestManager.ChangeQuest(m_selectedQuestItem.quest);
            UpdateActiveButtonCanReset();

            m_selectedQuestItem.Init(newQuest);
            m_selectedQuestItem.SetNewQuest(true);
            m_selectedQuestItem.ResetAnimation();
            LannodexSaveService.Instance.Save(false);
        }

        void OpenRewardSequencePopup(ChestType chestType) {
            // The reward is rolled for the level after the highest completed index, e.g. index 9
            // rolls for level 10. NPC-unlock boosters are skipped and zero quantities are only
            // logged, so the popup lists only positive booster rewards.
            m_rewardData = RewardSystem.GetRewardForChestType(saveService.playerData.highestLevelCompletedIndex + 1, chestType);
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.chestType = chestType;
            popup.rewardSequenceType = RewardSequenceType.PAPAQUEST;
            popup.ClearRewards();
            foreach (BoosterTouple boosterTouple in m_rewardData.boosters) {
                if (boosterTouple.booster != BoosterType.NPCUnlock) {
                    var quantity = boosterTouple.GetRolledQuantity();
                    if (quantity > 0) {
                        popup.SetBoosterReward(boosterTouple.booster, quantity);
                    } else {
                        Debug.LogWarning("Quantity is 0.");
                    }
                }
            }
            popup.DoneEvent += OnRewardSequenceDone;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Order matters here. The reward is added and saved before the row is removed and the
        /// quest completed, and OnQuestComplete runs last so its cooldown check sees the lower row
        /// count.
        /// </summary>
        void OnRewardSequenceDone() {
            CloseRewardSequencePopup();
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.PAPAQUEST);
            saveService.Save(true);

            var quest = m_selectedQuestItem.quest;
            m_activeQuestItems.Remove(m_selectedQuestItem);
            Destroy(m_selectedQuestItem.gameObject);

            QuestManager.CompleteQuest(quest);
            OnQuestComplete();
        }

        void CloseRewardSequencePopup() {
            var popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= OnRewardSequenceDone;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Pressing B completes the first non-null active row, removing it the same way a collected
        /// quest is removed but without giving a reward.
        /// </summary>
        void Update() {
            if (Input.GetKeyDown(KeyCode.B)) {
                for (int i = 0; i < m_activeQuestItems.Count; i++) {
                    var item = m_activeQuestItems[i];
                    if (!item) {
                        continue;
                    }
                    var q = item.quest;
                    Destroy(m_activeQuestItems[i].gameObject);
                    m_activeQuestItems.RemoveAt(i);
                    QuestManager.CompleteQuest(q);
                    OnQuestComplete();
                    break;
                }
            }
        }
    }
}
