/*
 * Drives the title screen. It waits for the save sync, Facebook initialization and, briefly, game
 * constants before revealing the Play and Facebook buttons. From there it sends the player to the
 * first level, the Collection scene or an essential-file download flow. Start is a coroutine that
 * shows the age gate while COPPA age, or GDPR age inside the EU, is unknown. It keeps a flag
 * during its wait so the age handler does not reveal the Facebook button early. Popups are fetched
 * by name, with handlers attached on open and detached on close. Escape opens an exit confirmation
 * only when nothing is loading and no popup is shown.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class TitleScreenController : MonoBehaviour
    {
        [SerializeField] private Button m_playButton;
        [SerializeField] private Button m_facebookButton;
        [SerializeField] private GameObject m_loadingIndicator;

        [SerializeField] private GameObject spaSplash;

        private FacebookLoginFlowController m_facebookLoginFlowController;

        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        private IPopupService PopupService
        {
            get { return NewPopupService.Instance; }
        }

        /// <summary>
        /// True from when the buttons are hidden until the initial wait in Start ends;
        /// HandleAgeReceived reads it to keep the Facebook button hidden meanwhile.
        /// </summary>
        private bool m_isWaitingForInitialServerResponse = false;

        /// <summary>
        /// The custom splash runs only when lastLevelCompleted is -1 in the saved data.
        /// </summary>
        void Awake ()
        {
            if (SaveService.playerData.lastLevelCompleted == -1)
            {

                StartCoroutine(ShowCustomSplashScreen());
            }
        }

        IEnumerator Start()
        {
            // In the EU with no GDPR age yet, any existing Facebook session is logged out once the
            // Facebook service finishes initializing, before the age gate is shown.
            if (!GDPRCompliance.AgeSet && GDPRCompliance.IsInEU)
            {
                yield return new WaitWhile(() =>
                {
                    return !FbService.instance.IsInitialized;
                });

                if(FbService.instance.IsLoggedIn)
                {
                    FbService.instance.LogOut();
                }
            }

         
            // Starts the save sync; the loop below waits on isSyncingPlayerData before quests are
            // initialized.
            SaveService.SyncPlayerData();

            Bind();

            //GDPR COPPA

            if (!CoppaCompliance.AgeSet)
            {
                // The age gate opens when COPPA age is unset, or when it is set but an EU player
                // has no GDPR age; both cases use the same popup, answered through
                // HandleAgeReceived.
                ShowAgeGatePopup();
            }
            else if(CoppaCompliance.AgeSet && !GDPRCompliance.AgeSet && GDPRCompliance.IsInEU)
            {
                ShowAgeGatePopup();
            }

            //Make Localization pick up Load by OTA
            QuameVio.Frameworks.Localization.Localization.CdnRefresh();

            Sony.Analytics.Funnel_event(FunnelEvents.GAME_LAUNCHED);

            m_facebookLoginFlowController = new FacebookLoginFlowController();

            // Both buttons stay hidden behind the loading indicator until the wait below ends.
            m_playButton.gameObject.SetActive(false);
            m_facebookButton.gameObject.SetActive(false);
            m_loadingIndicator.SetActive(true);
            m_isWaitingForInitialServerResponse = true;

            // Only the game-constants condition has a timeout: after about 3 seconds it stops
            // blocking, but the loop still waits without limit for the save sync and Facebook
            // initialization.
            float gameConstantsTimeout = 3;
            float elapsedTime = 0;

            while(SaveService.isSyncingPlayerData || !FbService.instance.IsInitialized || (!GameConstants.ConstantsLoaded && elapsedTime < gameConstantsTimeout))
            {
                yield return null;
                // Time.deltaTime is added after each yielded frame, so elapsedTime counts the time
                // actually waited.
                elapsedTime += Time.deltaTime;
            }

            QuestManager.Initialize(SaveService);

            m_playButton.gameObject.SetActive(true);

            // disallow facebook login for minors
            m_facebookButton.gameObject.SetActive(FbService.instance.IsInitialized && !FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver);

            m_loadingIndicator.SetActive(false);

            m_isWaitingForInitialServerResponse = false;
        }

        /// <summary>
        /// Called from Start after the EU logout step, so clicks are not handled before then;
        /// Unbind in OnDestroy removes both listeners.
        /// </summary>
        void Bind()
        {
            m_playButton.onClick.AddListener(OnPlayButtonClicked);
            m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
        }

        void Unbind()
        {
            if (m_playButton != null)
                m_playButton.onClick.RemoveListener(OnPlayButtonClicked);

            if(m_facebookButton != null)
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
        }

        void OnDestroy()
        {
            Unbind();
        }

        void OnPlayButtonClicked()
        {
            GoToGameplay();
        }

        /// <summary>
        /// Any existing session is logged out before the login flow starts.
        /// </summary>
        void OnFacebookButtonClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }

            StartFacebookLoginFlow();
        }

        void StartFacebookLoginFlow()
        {
            m_facebookButton.gameObject.SetActive(false);
            m_playButton.gameObject.SetActive(false);

            // Removing before adding keeps a single FinishEvent handler across repeated clicks.
            m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
            m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
            m_facebookLoginFlowController.StartFlow();
        }

        /// <summary>
        /// Restores both buttons, keeping Facebook hidden if the player is logged in or the age
        /// rules forbid it; a successful login continues straight to gameplay.
        /// </summary>
        void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
        {
            m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver);
            m_playButton.gameObject.SetActive(true);

            if (controller.isFacebookLoginSuccessful)
            {
                GoToGameplay();
            }
        }

        [SerializeField] private string collectionSceneName = "Collection";

        /// <summary>
        /// GoToGameplay is passed as the download flow's callback, so when invoked it re-checks the
        /// files before moving on.
        /// </summary>
        public void GoToGameplay()
        {           
            // Uses the number the map shows: highestLevelCompletedIndex 98 gives 99, so that
            // player needs all essential CDN files before leaving the title screen.
            if ((SaveService.playerData.highestLevelCompletedIndex + 1) >= 99 && !EssentialCDNFilesManager.AreAllFilesDownloaded)
            {
                EssentialCDNFilesPopupFlowController downloadController = new EssentialCDNFilesPopupFlowController();
                downloadController.StartFlow(GoToGameplay);
                return;
            }

            Sony.Analytics.Funnel_event(FunnelEvents.TITLE_PLAY_CLICKED);
            Sony.Analytics.Basic_Event("smurfstitle_playButon");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.TITLE_COLLECTION);


            // Only an index below -1, such as -2, starts the first level directly; -1 and above go
            // to the Collection scene.
            if (SaveService.playerData.highestLevelCompletedIndex < -1)
            {
                StartLevel0();
                return;
            }
            
            LoadingScreen.LoadLevel(collectionSceneName);
        }

        /// <summary>
        /// Sets the starting mission id and lastLevelCompleted to -1, then passes levelIndex - 1,
        /// which is -1, as the level configuration before loading the gameplay scene.
        /// </summary>
        public void StartLevel0()
        {
            SaveService.playerData.currentMissionId = "FindSmurfette";
            SaveService.playerData.lastLevelCompleted = -1;

            var levelIndex = 0;

            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex - 1);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
            BaseGameInitializer.PlayLevel("LannodexGameplay");
        }

        /// <summary>
        /// Shows the splash object for two seconds of scaled time, then hides it; it runs alongside
        /// the Start coroutine.
        /// </summary>
        IEnumerator ShowCustomSplashScreen()
        {
            spaSplash.SetActive(true);
            yield return new WaitForSeconds(2f);
            spaSplash.SetActive(false);
        }

        #region AgeGatePopup

        private void ShowAgeGatePopup()
        {
            AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");
            popup.AgeReceived += HandleAgeReceived;

            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Stores the COPPA age first so the Facebook button check below uses it. In the EU the
        /// same age is stored for GDPR, and only a non-minor sees the opt-out legal popup. The
        /// analytics user age is sent last, after both ages are set.
        /// </summary>
        private void HandleAgeReceived(int age)
        {
            CoppaCompliance.SetAge(age);

            // Update the visibility of the facebook button (remain inactive if the facebook login flow is in progress/waiting for response from server)
            m_facebookButton.gameObject.SetActive(!FbService.instance.IsLoggedIn && CoppaCompliance.AgeSet && CoppaCompliance.ThirteenOrOver && !m_isWaitingForInitialServerResponse);

            HideAgeGatePopup();

            //GDPR Compliance
            if (GDPRCompliance.IsInEU)
            {
                GDPRCompliance.SetAge(age);

                if(!GDPRCompliance.IsMinor)
                {
                    ShowEULegalPopup();
                }
            }

            Sony.Analytics.SetUserAge();
        }

        /// <summary>
        /// Fetches the same popup by name and detaches HandleAgeReceived, so a later age gate does
        /// not call it twice.
        /// </summary>
        private void HideAgeGatePopup()
        {
            AgeGatePopup popup = PopupService.GetPopup<AgeGatePopup>("AgeGatePopup");
            popup.AgeReceived -= HandleAgeReceived;

            PopupService.ClosePopup(popup);
        }

        #endregion AgeGatePopup

        #region EULegalPopup

        /// <summary>
        /// EuLegalPopupOnCloseEvent is attached here and removed in CloseEULegalPopup, so each
        /// opening holds one handler.
        /// </summary>
        private void ShowEULegalPopup()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("OptOutLegalPopup");
            popup.CloseEvent += EuLegalPopupOnCloseEvent;

            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void EuLegalPopupOnCloseEvent()
        {
            CloseEULegalPopup();
        }

        private void CloseEULegalPopup()
        {
            ClosePopup popup = PopupService.GetPopup<ClosePopup>("OptOutLegalPopup");
            popup.CloseEvent -= EuLegalPopupOnCloseEvent;

            PopupService.ClosePopup(popup);
        }

        #endregion EULegalPopup

        #region ExitConfirmationPopup

        /// <summary>
        /// Unlike the other popups here, this one closes any open popups when it opens; confirming
        /// quits the application, and cancelling detaches both handlers before closing.
        /// </summary>
        private void OpenExitConfirmationPopup()
        {
            ExitPopup popup = PopupService.GetPopup<ExitPopup>("ExitPopup");
            popup.ConfirmEvent += HandleConfirmExitPopup;
            popup.CancelEvent += HandleCancelExitPopup;
            PopupService.OpenAndCloseOthers(popup);
        }

        private void HandleConfirmExitPopup()
        {
            Application.Quit();
        }

        private void HandleCancelExitPopup()
        {
            CloseExitConfirmationPopup();
        }

        private void CloseExitConfirmationPopup()
        {
            ExitPopup popup = PopupService.GetPopup<ExitPopup>("ExitPopup");
            popup.ConfirmEvent -= HandleConfirmExitPopup;
            popup.CancelEvent -= HandleCancelExitPopup;
            PopupService.ClosePopup(popup);
        }

        #endregion ExitConfirmationPopup

        #region BackButton

        /// <summary>
        /// Unity maps the Android back button to KeyCode.Escape, so this handles the hardware back
        /// key as well as Escape.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                OnBackButton();
            }
        }

        private void OnBackButton()
        {
            // Don't open the exit confirmation popup while loading something
            if (LoadingScreen.isLoading)
                return;

            // Only show exit confirmation popup when there is no popup being displayed
            if (PopupService.activePopup == null)
            {
                OpenExitConfirmationPopup();
            }

            // Do nothing (player should close popups using their close buttons)
        }

        #endregion BackButton
    }
}
