/*
 * Drives the on-screen quest widget and walks the player through a chain of popups: first-time
 * tutorial, quest details, pay-to-advance, failure or extension, reward sequence and
 * congratulations. A static instance lets the static Initialize and PopQuestIntro reach the scene
 * object once Start has run. A caller's done callback is stored and fired through
 * DispatchInitCompleteEvent when a flow ends, often several popups later. The flags completed,
 * payingToWin and m_isLastQuestPaidToWin carry decisions from one popup handler to the next. Popup
 * handlers are removed before they are added, so reopening a popup never doubles them.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Controller for the Papa Quest HUD element.
    /// </summary>
    public class PapaQuestHUD : MonoBehaviour
    {
        /// <summary>
        /// Init checks this for null, then hides the widget and still reports done.
        /// </summary>
        [SerializeField] private PapaQuestService m_papaQuestService;
        [SerializeField] private CollectionHudManager m_hudManager;
        [SerializeField] private Transform m_visualElements;
        [SerializeField] private Transform m_timerBar;
        [SerializeField] private Text m_timerText;
        [SerializeField] private GradientColor m_timerTextGrade;
        [SerializeField] private Outline m_timerTextOutline;
        [SerializeField] private Color m_timerTextTopColor;
        [SerializeField] private Color m_timerTextBottomColor;
        [SerializeField] private Color m_timerTextOutColor;
        [SerializeField] private Color m_timerTextTopAlertColor;
        [SerializeField] private Color m_timerTextBottomAlertColor;
        [SerializeField] private Color m_timerTextOutAlertColor;
        [SerializeField] private GameObject m_completeText;
        [SerializeField] private Animator m_GlowAndBurstAnim;
        [SerializeField] private IconDatabase m_iconDatabase;

        /// <summary>
        /// Set in Start; until then the static entry points do nothing.
        /// </summary>
        private static PapaQuestHUD instance;

        /// <summary>
        /// Taken from the service by CheckIfComplete, or set after a pay-to-win. Update then swaps
        /// the timer for the complete text, and OnClick opens the rewards.
        /// </summary>
        private bool completed;
        /// <summary>
        /// Set by OpenPayToWinPopup, so that CloseQuestPopup opens the pay popup instead of
        /// reporting done.
        /// </summary>
        private bool payingToWin;
        private bool questRewardPaid;
        /// <summary>
        /// Makes Init pop the quest popup even for a quest already seen. PopQuestPopupIfReady
        /// resets it.
        /// </summary>
        private bool m_isLastQuestPaidToWin;
        private CoinStoreFlowController m_coinStoreFlowController;

        /// <summary>
        /// Base duration in seconds for the popup fly-out tweens. With 0.5, the hop takes 0.25s
        /// each way, the move takes 0.5s and the shrink takes 1s.
        /// </summary>
        public float popupSpeed = 0.5f;

        private event System.Action m_papaQuestInitCompleteCallback;
        /// <summary>
        /// Assigned by OpenRewardSequencePopup, and invoked by every DispatchInitCompleteEvent
        /// after that.
        /// </summary>
        private System.Action PapasRewardSequenceEventDone;
        /// <summary>
        /// Keeps the reward rolled when the sequence opened, so the same reward is granted when it
        /// finishes.
        /// </summary>
        private RewardData m_rewardData;

        private IPopupService PopupService => NewPopupService.Instance;

        private LannodexSaveService SaveService => LannodexSaveService.Instance;

        private ActivePapaQuest quest { get; set; }

        public void Start()
        {
            // Zero scale hides the widget until GrowToExist or PopQuestPopupIfReady enlarges it.
            this.transform.localScale = Vector3.zero;
            instance = this;
            quest = m_papaQuestService.GetCurrentQuestState();

            this.transform.localScale = Vector3.zero;
            if (quest == null)
            {
                // With no quest, one is rolled. The field stays null, so Update is idle until Init
                // or PopQuestPopupIfReady reads it again.
                m_papaQuestService.RerollQuest(null);
            }
            else
            {
                CheckIfComplete();
            }
        }

        public void Update()
        {
            if (quest != null)
            {
                if (completed)
                {
                    m_timerBar.gameObject.SetActive(false);
                    m_completeText.SetActive(true);
                }
                else
                {
                    m_timerText.text = quest.TimeRemainingText();
                    // Under five hours left, the alert set recolours the text, both gradient stops
                    // and the outline together.
                    if (quest.TimeRemaining().TotalHours < 5)
                    {
                        m_timerText.color = m_timerTextTopAlertColor;
                        m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                        m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                    }
                    else
                    {
                        m_timerText.color = m_timerTextTopColor;
                        m_timerTextGrade.firstColor = m_timerTextTopColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomColor;
                        m_timerTextOutline.effectColor = m_timerTextOutColor;
                    }

                    // An empty remaining-time string means the quest ran out; the localized text
                    // replaces it.
                    if (m_timerText.text == string.Empty) m_timerText.text = Localization.GetText("Expired", null);
                }
            }
        }

        /// <summary>
        /// Dispatch event that signals that the PapaQuestHUD has
        /// been initialized and is ready for use.
        /// </summary>
        private void DispatchInitCompleteEvent()
        {
            // The caller's callback runs first, then the reward-sequence callback if one was set.
            if (m_papaQuestInitCompleteCallback != null)
                m_papaQuestInitCompleteCallback();

            if (PapasRewardSequenceEventDone != null)
                PapasRewardSequenceEventDone();
        }

        /// <summary>
        /// Call and initialize PapaQuestHUD here.
        /// </summary>
        /// <param name="doneCallback">Callback method to execute once initialization is complete.</param>
        public static void Initialize(System.Action doneCallback)
        {
            if (instance != null)
            {
                // CheckIfComplete runs after Init, because PopQuestPopupIfReady clears completed
                // on its way through.
                instance.Init(doneCallback);
                instance.CheckIfComplete();
            }
        }

        /// <summary>
        /// Pops the quest popup.
        /// </summary>
        public static void PopQuestIntro(System.Action doneCallback)
        {
            if (instance != null)
            {
                instance.PopQuestPopupIfReady(doneCallback);
            }
        }

        public void Init(System.Action doneCallback = null)
        {
            m_papaQuestInitCompleteCallback = doneCallback;

            if (m_papaQuestService == null)
            {
                LogIt.Error(this, "null m_papaQuestService");
                // Even without a service, the caller is notified, so a waiting flow does not
                // stall.
                if (m_visualElements != null && m_visualElements.gameObject != null)
                {
                    m_visualElements.gameObject.SetActive(false);
                }

                DispatchInitCompleteEvent();
                this.gameObject.SetActive(false);
                return;
            }

            quest = m_papaQuestService.GetCurrentQuestState();

            this.transform.localScale = Vector3.zero;
            if (quest == null)
            {
                m_visualElements.gameObject.SetActive(false);
                m_papaQuestService.RerollQuest(null);

                // If SetCurrentState fails to save the rolled quest achievement, 
                // the system will not keep the quest, so we should treat it like
                // we failed to roll a quest and hide them.

                if (m_papaQuestService.GetCurrentQuestState() == null)
                {
                    this.gameObject.SetActive(false);
                }

                // The caller is notified whether or not the roll kept a quest.
                DispatchInitCompleteEvent();
            }
            else
            {
                m_visualElements.gameObject.SetActive(true);
                // The popup flow runs for an unseen quest, or right after a pay-to-win completion;
                // otherwise the caller is told at once.
                if (quest.playerHasSeen == false || m_isLastQuestPaidToWin)
                {
                    PopQuestPopupIfReady(doneCallback);
                }
                else
                {
                    DispatchInitCompleteEvent();
                }
            }
        }

        public void PopQuestPopupIfReady(System.Action doneCallback = null)
        {
            m_papaQuestInitCompleteCallback = doneCallback;

            quest = m_papaQuestService.GetCurrentQuestState();
            if (quest == null)
            {
                DispatchInitCompleteEvent();
                return;
            }

            // When the service reports nothing to show, the whole widget is hidden and the caller
            // is notified.
            if (!m_papaQuestService.hasCompletedQuest
                && !m_papaQuestService.hasMissionUpdates
                && !m_papaQuestService.missionIsInProgress)
            {
                m_visualElements.gameObject.SetActive(false);
                DispatchInitCompleteEvent();
                this.gameObject.SetActive(false);
                return;
            }

            m_papaQuestService.DisplayCurrentState();
            // Records the viewed progress that the pay-to-advance popup later uses as its meter
            // start.
            m_papaQuestService.UpdateUserViewedProgress();

            // Check if quest has expired, and remind the player if so.

            bool failedPopupTriggered = false;

            // Expiry counts only for unfinished quests, and only when no other popup is open. For
            // example, a ratio of 0.8 with 0 seconds left and no active popup shows the failed
            // popup.
            if (quest.GetProgressRatio() < 1)
            {
                if (quest.TimeRemaining().TotalSeconds <= 0 && PopupService.activePopup == null)
                {
                    PopQuestFailedPopup();
                    failedPopupTriggered = true;
                }
            }

            // Per-quest flags are reset here; this clears completed even for a finished quest,
            // until CheckIfComplete runs again.
            questRewardPaid = false;
            completed = false;
            m_isLastQuestPaidToWin = false;
            m_timerBar.gameObject.SetActive(true);
            m_completeText.SetActive(false);
            m_visualElements.gameObject.SetActive(true);

            if (!m_papaQuestService.HasUserViewedFTUE())
            {
                // The tutorial comes first and returns without notifying; CloseFtuePopup sends the
                // notification later.
                PopFTUE();
                return;
            }

            if (quest.playerHasSeen)
            {
                this.transform.localScale = Vector3.one;
                m_GlowAndBurstAnim.SetTrigger("Idle");
                // When the failed popup was opened, its extend or give-up handlers carry the flow
                // on instead.
                if (!failedPopupTriggered)
                    DispatchInitCompleteEvent();
            }
            else
            {
                GrowToExist();
                m_GlowAndBurstAnim.SetTrigger("Glow");
                // For an unseen quest the widget grows in, glows and opens the quest popup; the
                // done notification waits for CloseQuestPopup.
                OnClick();
            }
        }

        [ContextMenu("Test FTUE")]
        public void PopFTUE()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");
            popup.CloseEvent -= CloseFtuePopupAnimation;
            popup.CloseEvent += CloseFtuePopupAnimation;
            PopupService.OpenAndCloseOthers(popup);
            // The tutorial is marked viewed as soon as it opens, so later passes skip it.
            m_papaQuestService.UserViewedFTUE();
            m_visualElements.gameObject.SetActive(false);
        }

        public void CloseFtuePopupAnimation()
        {
            // The widget is shown again before the tutorial panel flies toward it.
            m_visualElements.gameObject.SetActive(true);

            ClosePopup popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");
            if (popup == null)
            {
                LogIt.Error(this, "Unable to get FtuePapaQuests popup.");
                CloseFtuePopup();
                return;
            }

            // Child 1 is the animated panel. It shrinks over twice popupSpeed and then closes. The
            // two opposite vertical moves make a hop, while the blendable move carries it to the
            // widget and then regrows the widget.
            popup.transform.GetChild(1).DOScale(Vector3.zero, popupSpeed * 2).OnComplete(CloseFtuePopup).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy(-Vector3.up * 3, popupSpeed * 0.5f).SetEase(Ease.OutCirc).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy(Vector3.up * 3, popupSpeed * 0.5f).SetEase(Ease.InCirc).SetDelay(popupSpeed * 0.5f).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy((this.transform.position - popup.transform.GetChild(1).position), popupSpeed).OnComplete(GrowToExist).SetAutoKill();
        }

        public void CloseFtuePopup()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("FtuePapaQuests");

            if (popup == null)
            {
                LogIt.Error(this, "null popup when trying to CloseFtuePopup");
                // With no popup to close, the flow goes straight to the quest popup.
                OnClick();
                return;
            }

            popup.CloseEvent -= CloseFtuePopupAnimation;
            PopupService.ClosePopup(popup);
            // Resets the panel's scale and position after the shrink tween, so the next open is
            // not tiny or offset.
            popup.transform.GetChild(1).transform.localScale = Vector3.one;
            popup.transform.GetChild(1).transform.localPosition = Vector3.zero;
            m_GlowAndBurstAnim.SetBool("Idle", false);
            m_GlowAndBurstAnim.SetTrigger("PopIn");
            m_GlowAndBurstAnim.SetTrigger("Glow");
            // The tutorial path ends here, so the stored callback fires now.
            DispatchInitCompleteEvent();
        }

        public void OpenRewardSequencePopup(System.Action closeCallback = null)
        {
            m_visualElements.gameObject.SetActive(false);

            RewardSequencePopup rewardSequencePopup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            rewardSequencePopup.rewardSequenceType = RewardSequenceType.PAPAQUEST;
            rewardSequencePopup.chestType = ChestType.Jeweled;

            m_rewardData = m_papaQuestService.GetReward();
            rewardSequencePopup.ClearRewards();
            // NPCUnlock entries are skipped. Each remaining booster's quantity is rolled once
            // here, and zero quantities are not added.
            foreach (BoosterTouple boosterTouple in m_rewardData.boosters)
            {
                if (boosterTouple.booster != BoosterType.NPCUnlock)
                {
                    int quantity = boosterTouple.GetRolledQuantity();
                    if (quantity > 0)
                        rewardSequencePopup.SetBoosterReward(boosterTouple.booster, quantity);
                    else
                        Debug.LogWarning("Quantity is 0.");
                }
            }
            // The closeCallback is kept so that DispatchInitCompleteEvent fires it after the whole
            // chain.
            rewardSequencePopup.DoneEvent += OnRewardSequenceDone;
            PapasRewardSequenceEventDone = closeCallback;
            PopupService.OpenAndGoToFrontOfQueue(rewardSequencePopup);
        }

        private void OnRewardSequenceDone()
        {
            // The sequence is closed, the reward granted and saved, and only then is the quest
            // cleared, before the congratulations show.
            CloseRewardSequencePopup();
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.PAPAQUEST);
            SaveService.Save(true);

            m_papaQuestService.ClearCurrentState();
            PopCongrats();
        }

        private void CloseRewardSequencePopup()
        {
            RewardSequencePopup rewardSequencePopup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            rewardSequencePopup.DoneEvent -= OnRewardSequenceDone;
            PopupService.ClosePopup(rewardSequencePopup);
        }

        [ContextMenu("Test Congrats")]
        public void PopCongrats()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
            if (popup == null)
            {
                // Without the popup, the code goes straight to the reroll and re-init that closing
                // it would do.
                LogIt.Error(this, "Error getting PapaQuestCongratsPopup. Making a workaround for this");
                CloseCongratsPopup();
                return;
            }

            popup.CloseEvent -= CloseCongratsPopupAnimation;
            popup.CloseEvent += CloseCongratsPopupAnimation;

            // Undoes the shrink and move left by the last close animation before reopening.
            popup.transform.GetChild(1).transform.localScale = Vector3.one;
            popup.transform.GetChild(1).transform.localPosition = Vector3.zero;

            PopupService.OpenAndCloseOthers(popup);
        }

        public void CloseCongratsPopupAnimation()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
            if (popup == null)
            {
                LogIt.Error(this, "Error getting PapaQuestCongratsPopup popup");
                CloseCongratsPopup();
                return;
            }
            
            popup.CloseEvent -= CloseCongratsPopupAnimation;
            // Same fly-to-widget animation as the tutorial; the shrink ends in CloseCongratsPopup.
            popup.transform.GetChild(1).DOScale(Vector3.zero, popupSpeed * 2).OnComplete(CloseCongratsPopup).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy(-Vector3.up * 3, popupSpeed * 0.5f).SetEase(Ease.OutCirc).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy(Vector3.up * 3, popupSpeed * 0.5f).SetEase(Ease.InCirc).SetDelay(popupSpeed * 0.5f).SetAutoKill();
            popup.transform.GetChild(1).DOBlendableMoveBy((this.transform.position - popup.transform.GetChild(1).position), popupSpeed).OnComplete(GrowToExist).SetAutoKill();
        }

        public void CloseCongratsPopup()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("PapaQuestCongratsPopup");
            if (popup != null)
            {
                popup.CloseEvent -= CloseCongratsPopupAnimation;
                PopupService.ClosePopup(popup);
            }

            // A new quest is rolled and Init reruns with the stored callback, so the original
            // caller is still notified once the new quest is set up.
            Reroll();
            Init(m_papaQuestInitCompleteCallback);
        }

        public void OnClick()
        {
            // Taps are ignored while HUD scrolling is disabled.
            if (!m_hudManager.IsScrollEnabled)
                return;

            // Branches are checked in order: completed opens rewards, expired opens the failed
            // popup, and an unpaid quest opens details. A paid but uncompleted quest does nothing.
            if (completed)
            {
                OpenRewardSequencePopup(PapasRewardSequenceEventDone);
            }
            else if (quest.TimeRemaining().TotalSeconds <= 0)
            {
                PopQuestFailedPopup();
            }
            else if (!quest.paidToWin)
            {
                if (m_GlowAndBurstAnim == null)
                {
                    LogIt.Error(this, "null m_GlowAndBurstAnim");
                }
                else
                {
                    m_GlowAndBurstAnim.SetBool("Glow", false);
                    m_GlowAndBurstAnim.SetTrigger("Idle");
                }

                // After the first time, we do not need to display the start text.
                quest.playerHasSeen = true;
                // Saves the seen flag so the intro is not forced again.
                m_papaQuestService.SetCurrentQuestState(quest,false);

                PopQuestPopup();
            }
        }

        public void PopQuestPopup()
        {
            PapaQuestPopup popup = PopupService.GetPopup<PapaQuestPopup>("PapaQuestPopup");
            popup.CloseEvent -= CloseQuestPopup;
            popup.CloseEvent += CloseQuestPopup;
            popup.PayToWin -= OpenPayToWinPopup;
            popup.PayToWin += OpenPayToWinPopup;
            // The popup starts at the widget's position at near-zero scale, so it appears to grow
            // out of the widget.
            popup.movementTarget.position = this.transform.position;
            popup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
            popup.Init();
            PopupService.OpenAndCloseOthers(popup);
        }


        /// <summary>
        /// Close the quest according to user choice
        /// </summary>
        public void CloseQuestPopup()
        {
            PapaQuestPopup popup = PopupService.GetPopup<PapaQuestPopup>("PapaQuestPopup");
            popup.CloseEvent -= CloseQuestPopup;
            popup.PayToWin -= OpenPayToWinPopup;
            PopupService.ClosePopup(popup);
            // The pay-to-win choice closes the details and opens the pay popup; otherwise the flow
            // ends here.
            if (payingToWin)
            {
                PopPayToWinPopup();
                // Cleared after use so the next close of the details reports done.
                payingToWin = false;
            }
            else
            {
                DispatchInitCompleteEvent();
            }
        }

        public void OpenPayToWinPopup()
        {
            payingToWin = true;
            // Routed through CloseQuestPopup, which sees the flag and opens the pay popup.
            CloseQuestPopup();
        }


        public void PopPayToWinPopup()
        {
            PapaQuestPayToAdvancePopup popup = PopupService.GetPopup<PapaQuestPayToAdvancePopup>("PapaQuestPaytoAdvancePopup");
            popup.CloseEvent -= QuitPayToWinPopup;
            // Closing the pay popup returns to the details, and its pay button spends coins here.
            popup.CloseEvent += QuitPayToWinPopup;
            popup.WinFillEvent -= OnPayToWinClicked;
            popup.WinFillEvent += OnPayToWinClicked;
            popup.Init();
            PopupService.OpenAndCloseOthers(popup);
        }

        public void OnPayToWinClicked()
        {
            // Subtract the coins for pay-to-win
            if (m_papaQuestService.SpendCoins(quest.PayToWinCost(), CoinEffector.BUYPAPACOMPLETION))
            {
                // Award reward by filling quest progress
                quest.progress = ActivePapaQuest.quest.amount;
                // Progress is filled to the target, so the later OnClick takes the completed
                // branch and opens the rewards.
                quest.paidToWin = true;
                completed = true;

                // Set pay to win to true so that when player quits the popup
                // it DOES NOT GO BACK TO QOTD.
                m_isLastQuestPaidToWin = true;

                //persist the quest
                m_papaQuestService.SetCurrentQuestState(quest, true);

                // Handlers are removed before closing, then OnClick reopens on the reward path.
                ClosePayToWinPopup();

                //reopen the popup
                OnClick();

                // Track Pay-to-win click
                Sony.Analytics.Quest_Event(QuestEffector.PAYWIN, quest, string.Empty);
            }
            else
            {
                // Without enough coins, an in-app message is requested, a fresh coin store flow
                // starts and the pay popup stays as it is.
                Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);

                m_coinStoreFlowController = new CoinStoreFlowController();
                m_coinStoreFlowController.StartFlow(m_iconDatabase);
            }
        }

        public void QuitPayToWinPopup()
        {
            ClosePayToWinPopup();
            // Quitting without paying returns to the quest details.
            PopQuestPopup();
        }

        public void ClosePayToWinPopup()
        {
            PapaQuestPayToAdvancePopup popup = PopupService.GetPopup<PapaQuestPayToAdvancePopup>("PapaQuestPaytoAdvancePopup");
            popup.CloseEvent -= QuitPayToWinPopup;
            popup.WinFillEvent -= OnPayToWinClicked;
            PopupService.ClosePopup(popup);
        }

        [ContextMenu("Test Failure")]
        public void PopQuestFailedPopup()
        {
            PapaQuestFailedPopup popup = PopupService.GetPopup<PapaQuestFailedPopup>("PapaQuestPopupFailed");
            if (popup == null)
            {
                LogIt.Error(this, "null popup in PopQuestFailedPopup");
                return;
            }

            // [NOTE] This hack allows to set first the correct location and then show the popup in it. 
            popup.movementTarget.position = this.transform.position;
            popup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);

            // The close event is the give-up path and Extend is the pay path.
            popup.CloseEvent -= AbortQuestFailedPopup;
            popup.CloseEvent += AbortQuestFailedPopup;
            popup.Extend -= ExtendTimerClicked;
            popup.Extend += ExtendTimerClicked;
            popup.Init();
            PopupService.OpenAndCloseOthers(popup);
        }

        public void CloseQuestFailedPopup()
        {
            PapaQuestFailedPopup popup = PopupService.GetPopup<PapaQuestFailedPopup>("PapaQuestPopupFailed");

            popup.CloseEvent -= AbortQuestFailedPopup;
            popup.Extend -= ExtendTimerClicked;
            PopupService.ClosePopup(popup);
        }

        public void ExtendTimerClicked()
        {
            // Subtract the coins for extention
            if (m_papaQuestService.SpendCoins(quest.ExtentionCost(), CoinEffector.BUYPAPAEXTENTION))
            {
                // Hours come from the static quest definition; the service applies them to the
                // saved state.
                if (ActivePapaQuest.quest == null)
                    LogIt.Error(this, "ExtendTimerClicked has null quest");
                else
                    m_papaQuestService.ExtendTime(ActivePapaQuest.quest.extentionHours);

                // Reloaded so the field holds the new expiry that Update and OnClick read.
                quest = m_papaQuestService.GetCurrentQuestState();

                // Track extention click
                Sony.Analytics.Quest_Event(QuestEffector.EXTEND, quest, string.Empty);

                CloseQuestFailedPopup();
                // As the give-up path does, the extended quest lets the waiting flow go on.
                DispatchInitCompleteEvent();
            }
            else
            {
                // Same no-coins handling as pay-to-win; the failed popup stays open.
                Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);

                m_coinStoreFlowController = new CoinStoreFlowController();
                m_coinStoreFlowController.StartFlow(m_iconDatabase);
            }
        }

        /// <summary>
        /// Abort the quest, choose new one.
        /// </summary>
        public void AbortQuestFailedPopup()
        {
            // Reloaded before tracking so the analytics event carries the current state.
            quest = m_papaQuestService.GetCurrentQuestState();

            // Track late click
            Sony.Analytics.Quest_Event(QuestEffector.FAIL, quest, string.Empty);

            CloseQuestFailedPopup();
            Reroll();
            // After the reroll, the ready check runs again with the stored callback, so the new
            // quest can be introduced and the caller notified.
            PopQuestPopupIfReady(m_papaQuestInitCompleteCallback);
        }

        /// <summary>
        /// Checks for papa quest completedness.
        /// </summary>
        public void CheckIfComplete()
        {
            completed = m_papaQuestService.hasCompletedQuest;
        }
        
        /// <summary>
        /// Grows the hud into view
        /// </summary>
        [ContextMenu("Grow HUD into existance")]
        public void GrowToExist()
        {
            // Starts from zero and bounces to full size over one second.
            this.transform.localScale = Vector3.zero;
            this.transform.DOScale(Vector3.one, 1).SetEase(Ease.OutBounce);
        }

        [ContextMenu("Reroll Papa Quest")]
        public void Reroll()
        {
            m_papaQuestService.RerollQuest(null);
        }

        [ContextMenu("90% Papa Quest")]
        public void CheatAlmostWin()
        {
            ActivePapaQuest quest = m_papaQuestService.GetCurrentQuestState();
            // Leaves the quest one step short; for example, amount 10 saves progress 9.
            quest.progress = ActivePapaQuest.quest.amount - 1;
            m_papaQuestService.SetCurrentQuestState(quest, false);
        }
    }
}
