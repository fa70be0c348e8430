/*
 * Shows a HUD button and countdown for the streak event the player is in, and opens either the
 * event popup or the event-ended popup when tapped. The object starts inactive, and Init binds it
 * to the event returned by StreakEventsManager and records that event's id in the save data. After
 * that, FixedUpdate keeps the timer text current. Each popup is fetched by name from the popup
 * service, given a close handler when opened and stripped of it when closed. Closing raises the
 * matching public event so other code can react.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public class StreakEventHUD : MonoBehaviour
    {
        /// <summary>
        /// Raised after the streak event popup closes, including when it closes because Play was
        /// pressed.
        /// </summary>
        public event Action StreakEventPopupCloseAction;
        public event Action StreakEventEndedPopupCloseAction;
        /// <summary>
        /// Raised after Play in the streak event popup, once input locks are reset and the popup is
        /// closed.
        /// </summary>
        public event Action StreakEventPopupPlayAction;

        [SerializeField] private Text m_timerText;
        [SerializeField] private Button m_hudButton;

        [SerializeField] private PlayButtonHud m_mainPlayButtonHud;
        [SerializeField] private IconDatabase m_iconDb;

        private StreakEventData m_streakEventData;
        /// <summary>
        /// Stays false until Init finds an active event; FixedUpdate skips the timer until then,
        /// since m_streakEventData holds no event before that.
        /// </summary>
        private bool m_isInited;

        private void Awake()
        {
            // StreakEventHUD needs to wait for a call to Init before it is turned active.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Init never activates the object itself; it only deactivates it again when
        /// StreakEventsManager returns no event.
        /// </summary>
        public void Init()
        {
            var activeEvent = StreakEventsManager.GetActiveEvent();
            if (activeEvent != null)
            {
                // The struct is copied here and kept until Init runs again. Storing its id below
                // makes GetActiveEvent return this same event by id on later calls, skipping its
                // scene, server-time and date checks, until CompleteCurrentEvent clears the id.
                m_streakEventData = activeEvent.Value;
                m_isInited = true;
                // The event the player sees is the one the levels count for.
                LannodexSaveService.Instance.playerData.currentStreakEventId = activeEvent.Value.Id;

                if (m_mainPlayButtonHud)
                {
                    // Pushes the saved progress count to the main play button so it matches the
                    // event being shown.
                    m_mainPlayButtonHud.UpdateStreakLevel(LannodexSaveService.Instance.playerData.currentStreakProgress);
                }
            }
            else
            {
                // There is no active event so the HUD won't be shown.
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The listener is added on enable and removed on disable, so deactivating the HUD when an
        /// event ends also detaches the click handler.
        /// </summary>
        private void OnEnable()
        {
            if (m_hudButton)
                m_hudButton.onClick.AddListener(HandleHudButtonClick);
        }

        private void OnDisable()
        {
            if (m_hudButton)
                m_hudButton.onClick.RemoveListener(HandleHudButtonClick);
        }

        private void HandleHudButtonClick()
        {
            // A missing time, or one at or below zero, counts as ended; with 0.5 seconds left the
            // normal event popup still opens.
            if (!m_streakEventData.TimeRemaining.HasValue || m_streakEventData.TimeRemaining.Value.TotalSeconds <= 0)
            {
                OpenStreakEventEndedPopup();
            }
            else
            {
                OpenStreakEventPopup();
            }
        }

        /// <summary>
        /// Runs every physics step, rewriting the text from TimeRemainingText so the countdown
        /// keeps moving without a separate timer.
        /// </summary>
        private void FixedUpdate()
        {
            if (!m_isInited)
                return;

            if (m_timerText)
                m_timerText.text = m_streakEventData.TimeRemainingText;
        }

        #region StreakEvent

        public void OpenStreakEventPopup(bool isFirstTime = false)
        {
            // The started analytics event is sent only when isFirstTime is set, and only if an
            // event is still active at that moment.
            if (isFirstTime)
            {
                StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();
                if (activeEvent != null)
                    Sony.Analytics.Streak_Event(StreakEffector.STARTED, activeEvent.Value.Id, activeEvent.Value.BoostersInOrder);
            }

            // Set up the view
            StreakEventPopupView view = NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
            // PlayButtonClickAction is handed to the view model so the popup's Play button routes
            // back through this HUD.
            StreakEventPopupViewModel viewModel = new StreakEventPopupViewModel(isFirstTime, true, m_iconDb, PlayButtonClickAction);

            view.ViewModel = viewModel;
            // CloseStreakEventPopup removes this handler, so opening the popup again after a close
            // does not call it twice.
            view.CloseEvent += CloseStreakEventPopup;

            NewPopupService.Instance.OpenAndGoToFrontOfQueue(view);
        }

        private void PlayButtonClickAction()
        {
            // Clears any input locks before the popup closes and before StreakEventPopupPlayAction
            // runs.
            InputLocker.Reset();
            CloseStreakEventPopup();
            if (StreakEventPopupPlayAction != null)
            {
                StreakEventPopupPlayAction();
            }
        }

        private void CloseStreakEventPopup()
        {
            // Fetches the same popup by name, since no reference is kept from
            // OpenStreakEventPopup.
            StreakEventPopupView view = NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
            view.CloseEvent -= CloseStreakEventPopup;
            NewPopupService.Instance.ClosePopup(view);

            if (StreakEventPopupCloseAction != null)
            {
                StreakEventPopupCloseAction();
            }
        }

        #endregion StreakEvent

        #region StreakEnd

        public void OpenStreakEventEndedPopup()
        {
            StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();
            // The ended analytics event must go out before CompleteCurrentEvent below: once the
            // saved id is cleared, GetActiveEvent no longer finds the event by id and may return
            // null or a different event by date.
            if (activeEvent != null)
                Sony.Analytics.Streak_Event(StreakEffector.ENDED, activeEvent.Value.Id, activeEvent.Value.BoostersInOrder);

            ClosePopup view = NewPopupService.Instance.GetPopup<ClosePopup>("StreakEventEndedPopup");
            // StreakPopupEndedOnCloseEvent is removed again in CloseStreakEventEndedPopup, keeping
            // one handler per opening.
            view.CloseEvent += StreakPopupEndedOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(view);

            // Reset the player's streak event so we know it's over.
            StreakEventsManager.CompleteCurrentEvent();
        }

        private void StreakPopupEndedOnCloseEvent()
        {
            CloseStreakEventEndedPopup();
        }

        private void CloseStreakEventEndedPopup()
        {
            ClosePopup view = NewPopupService.Instance.GetPopup<ClosePopup>("StreakEventEndedPopup");
            view.CloseEvent -= StreakPopupEndedOnCloseEvent;
            NewPopupService.Instance.ClosePopup(view);

            // Listeners run before the HUD deactivates itself; that deactivation fires OnDisable,
            // which removes the click listener.
            if (StreakEventEndedPopupCloseAction != null)
            {
                StreakEventEndedPopupCloseAction();
            }

            // disable ourselves
            gameObject.SetActive(false);
        }

        #endregion StreakEnd
    }
}
