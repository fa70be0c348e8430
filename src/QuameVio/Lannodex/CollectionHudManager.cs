/*
 * Wires the collection screen's buttons and banners in Awake and turns each request into a flow.
 * Play checks the level cap, the essential downloads and hearts, handing itself to each blocking
 * flow so the checks start over when that flow calls back, and then writes the level configuration
 * and loads the gameplay scene. Popups come from the popup service by name, so each open clears
 * earlier listeners before adding new ones. The coin text follows the inventory only while the
 * object is enabled.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The collection's HUD: the coins, Play (the next level), the coin shop, the placemat, whose
    /// scrolling it turns on and off, and the mission banners: the next mission's level, or the
    /// mission complete, whose tap opens its reward. The friends: their leaderboard and send lives.
    /// </summary>
    public class CollectionHudManager : MonoBehaviour
    {
        /// <summary>
        /// Both story and endless levels load this one scene.
        /// </summary>
        private const string GameplaySceneName = "LannodexGameplay";
        /// <summary>
        /// Requested in Awake so the pinned quests can read it.
        /// </summary>
        private const string PinnedQuestsDatabaseFileName = "PinnedQuestsDatabase.json";

        [SerializeField] private Text m_coinsText;
        [SerializeField] private PulsePlayButton m_playButton;
        [SerializeField] private Button m_coinShopButton;
        [SerializeField] private ScrollRect m_placematScroll;
        [SerializeField] private PlacematViewModel m_placematViewModel;
        [SerializeField] private IconDatabase m_iconDatabase;
        [SerializeField] private MivilinInventory m_inventory;
        [SerializeField] private ChallengeModeHUD m_challengeModeHud;
        [SerializeField] private CollectionPanesController m_panesController;
        [SerializeField] private MissionService m_missionService;
        [SerializeField] private PlaceNpcToPlacematSequence m_placeNpcToPlacematSequence;
        [SerializeField] private MissionGoalHud m_missionGoalHud;
        [SerializeField] private MissionCompleteHud m_missionCompleteHud;
        [SerializeField] private RewardDatabase m_rewardDatabase;
        [SerializeField] private IamSaleButton m_iamSaleButton;
        [SerializeField] private SeasonalEventHUD m_seasonalEventHud;
        [SerializeField] private PlayButtonHud m_playButtonHud;
        [SerializeField] private StreakEventHUD m_streakEventHud;
        [SerializeField] private MinimapEventHUD m_minimapHud;
        [SerializeField] private Button m_friendsButton;
        [SerializeField] private Button m_sendLivesRequestButton;

        /// <summary>
        /// Held in a field so the running coin shop flow stays referenced; each new request
        /// replaces it.
        /// </summary>
        private CoinStoreFlowController m_coinStoreFlowController;

        /// <summary>
        /// Raised just before the level configuration is written and the scene starts loading, on
        /// both the story and challenge paths.
        /// </summary>
        public event Action GoingToGameplayStarted;

        public PlacematViewModel PlacematViewModel
        {
            get { return m_placematViewModel; }
        }

        public MivilinDatabase MivilinDB
        {
            get { return MivilinDatabase.Instance; }
        }

        public CollectionPanesController panesController
        {
            get { return m_panesController; }
        }

        public MissionService missionService
        {
            get { return m_missionService; }
        }

        public PlaceNpcToPlacematSequence placeNpcToPlacematSequence
        {
            get { return m_placeNpcToPlacematSequence; }
        }

        public SeasonalEventHUD seasonalEventHud
        {
            get { return m_seasonalEventHud; }
        }

        public MinimapEventHUD minimapHud
        {
            get { return m_minimapHud; }
        }

        public StreakEventHUD StreakEventHudRef
        {
            get { return m_streakEventHud; }
        }

        public IamSaleButton IamSaleButtonRef
        {
            get { return m_iamSaleButton; }
        }

        public ChallengeModeHUD challengeModeHud
        {
            get { return m_challengeModeHud; }
        }

        public bool IsScrollEnabled
        {
            get { return m_placematScroll.enabled; }
        }

        private static LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        private void Awake()
        {
            // All four buttons are wired once here, as Awake runs once per object.
            m_playButton.GetComponent<Button>().onClick.AddListener(HandleGameplayRequested);
            m_coinShopButton.onClick.AddListener(HandleCoinShopRequested);
            m_friendsButton.onClick.AddListener(HandleFriendsRequested);
            m_sendLivesRequestButton.onClick.AddListener(HandleSendLivesRequested);
            // The placemat gets the same ScrollRect that ModifyScrollInput turns on and off.
            m_placematViewModel.Scroll = m_placematScroll;
            // Initialized before RefreshMissionHud below, which reads the mission service.
            m_missionService.Init(SaveService, MivilinDatabase.Instance);
            m_missionGoalHud.ClickEvent += HandleMissionGoalClicked;
            m_missionCompleteHud.ClickEvent += HandleMissionCompleteClicked;
            // RewardSystem's database and heart service are static, so the collection HUD that
            // wakes last sets them for every later reward grant.
            RewardSystem.rewardDatabase = m_rewardDatabase;
            RewardSystem.heartService = new HeartService();
            RefreshMissionHud();
            // The pinned quests and the challenges read what an earlier visit downloaded.
            PriorityDownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(PinnedQuestsDatabaseFileName, null));
            PriorityDownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(ChallengeManager.DatabaseFileName, null));
            // Runs right after the two requests are started; their results are not waited for
            // here.
            PinnedQuestsManager.CheckForNewQuest();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means a disabled HUD is not updated.
            // The text is set from the save at once, so it is right before any change is raised.
            m_inventory.CoinCountChanged += HandleCoinCountChanged;
            HandleCoinCountChanged(SaveService.playerData.GetCoins());
        }

        private void OnDisable()
        {
            m_inventory.CoinCountChanged -= HandleCoinCountChanged;
        }

        private void HandleCoinCountChanged(int coins)
        {
            m_coinsText.text = coins.ToString();
        }

        /// <summary>Plays the next level, past the essential downloads from next level index 99 and the no-hearts popup; with none left, says so.</summary>
        public void HandleGameplayRequested()
        {
            // A locked PLAY_LEVEL input ignores the request with no popup.
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }
            // Example: a highest completed index of 98 gives levelIndex 99, the level shown as
            // 100, which opens the download flow if essential files are missing.
            int levelIndex = SaveService.playerData.highestLevelCompletedIndex + 1;
            // With every playable level beaten, the CollectionController FSM gets
            // AllLevelsCompleted and no level loads.
            if (levelIndex >= MaxPlayableLevel.MaxLevelNumber)
            {
                GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().SendEvent("AllLevelsCompleted");
                return;
            }
            if (levelIndex >= 99 && !EssentialCDNFilesManager.AreAllFilesDownloaded)
            {
                new EssentialCDNFilesPopupFlowController().StartFlow(HandleGameplayRequested);
                return;
            }
            // Hearts are checked only after the cap and downloads pass, so a player out of hearts
            // at index 99 sees the download flow first.
            if (!NoHeartsFlowController.HasHeart())
            {
                new NoHeartsFlowController().StartFlow(HandleGameplayRequested);
                return;
            }
            GoingToGameplayStarted?.Invoke();
            // All three keys are written on every play, here and in the challenge path, differing
            // only in the index and isInfinity.
            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
            BaseGameInitializer.PlayLevel(GameplaySceneName);
        }

        /// <summary>Plays the next endless level of the challenge.</summary>
        public void HandleHeftysChallengeGameplayRequested()
        {
            // The challenge path checks hearts only, with no level cap or download check.
            if (!NoHeartsFlowController.HasHeart())
            {
                new NoHeartsFlowController().StartFlow(HandleHeftysChallengeGameplayRequested);
                return;
            }
            GoingToGameplayStarted?.Invoke();
            // Endless levels count from highestInfinityLevelCompleted + 1, apart from the story
            // index.
            BaseGameInitializer.SetLevelConfiguration("levelIndex", SaveService.playerData.highestInfinityLevelCompleted + 1);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
            BaseGameInitializer.PlayLevel(GameplaySceneName);
        }

        /// <summary>The complete banner while a won mission's reward waits, else the next mission's level.</summary>
        public void RefreshMissionHud()
        {
            int highestLevelCompletedIndex = SaveService.playerData.highestLevelCompletedIndex;
            // A reward waits when the highest completed level is a mission level whose reward is
            // not collected. Example: completing mission level index 9 shows the complete banner
            // and hides the goal banner.
            bool isRewardWaiting = m_missionService.IsMissionLevel(highestLevelCompletedIndex) && !m_missionService.HasCollectedLastMissionReward();
            int? nextMissionLevelIndex = m_missionService.GetNextMissionLevelIndex();
            m_missionCompleteHud.gameObject.SetActive(isRewardWaiting);
            // Both banners are hidden when no reward waits and there is no next mission.
            m_missionGoalHud.gameObject.SetActive(!isRewardWaiting && nextMissionLevelIndex.HasValue);
            if (nextMissionLevelIndex.HasValue)
            {
                // SetUI gets the index plus one, so index 14 shows 15; it is set even while the
                // goal banner is hidden.
                m_missionGoalHud.SetUI(nextMissionLevelIndex.Value + 1);
            }
        }

        /// <summary>The reward is marked collected as it is granted, at the end of the sequence.</summary>
        private void HandleMissionCompleteClicked()
        {
            // Hidden at once so it cannot be tapped again while the FSM handles MissionReward.
            m_missionCompleteHud.gameObject.SetActive(false);
            GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().SendEvent("MissionReward");
        }

        private void HandleMissionGoalClicked()
        {
            MissionPopup popup = NewPopupService.Instance.GetPopup<MissionPopup>("MissionPopup");
            // Listeners from an earlier open are cleared before the close and play handlers are
            // added.
            popup.ClearListeners();
            popup.CloseEvent += () => NewPopupService.Instance.ClosePopup(popup);
            popup.PlayEvent += () =>
            {
                // Closes the popup first, then runs the same checks as the Play button.
                NewPopupService.Instance.ClosePopup(popup);
                HandleGameplayRequested();
            };
            NewPopupService.Instance.OpenAndCloseOthers(popup);
        }

        /// <summary>The friends leaderboard: its Facebook button signs in, a row opens the friend's card.</summary>
        private void HandleFriendsRequested()
        {
            LannodexLeaderboardPopup popup = NewPopupService.Instance.GetPopup<LannodexLeaderboardPopup>("LannodexLeaderboardPopup");
            // Removing these handlers before adding them back keeps one subscription each when the
            // leaderboard reopens, as it does after sign-in and after a friend's card closes.
            popup.OpenSecondLeaderBoardPopupEvent -= HandleFriendCardRequested;
            popup.FacebookButtonClicked -= HandleLeaderboardFacebookClicked;
            popup.ClearListeners();
            popup.CloseEvent += () => NewPopupService.Instance.ClosePopup(popup);
            popup.OpenSecondLeaderBoardPopupEvent += HandleFriendCardRequested;
            popup.FacebookButtonClicked += HandleLeaderboardFacebookClicked;
            popup.Init(LannodexDynamoDB.Instance);
            NewPopupService.Instance.OpenAndCloseOthers(popup);
        }

        private void HandleLeaderboardFacebookClicked()
        {
            var loginFlow = new FacebookLoginFlowController();
            // When the login flow finishes, the leaderboard is built again with fresh listeners
            // and Init.
            loginFlow.FinishEvent += controller => HandleFriendsRequested();
            loginFlow.StartFlow();
        }

        /// <summary>A friend's card; closing it goes back to the leaderboard, home to the collection.</summary>
        private void HandleFriendCardRequested(LeaderboardUserInfoData data)
        {
            LannodexLeaderboardUserInfoPopup popup = NewPopupService.Instance.GetPopup<LannodexLeaderboardUserInfoPopup>("LannodexLeaderboardUserInfoPopup");
            popup.OpenCollectionFriendsEvent -= HandleFriendCardHome;
            popup.ClearListeners();
            // Closing the card reopens the leaderboard, which closes the other popups.
            popup.CloseEvent += HandleFriendsRequested;
            popup.OpenCollectionFriendsEvent += HandleFriendCardHome;
            popup.Init(data);
            NewPopupService.Instance.OpenAndCloseOthers(popup);
        }

        private void HandleFriendCardHome(LeaderboardUserInfoData data)
        {
            // Closes every popup, leaving the collection screen; the friend's data is not used.
            NewPopupService.Instance.CloseAllPopups();
        }

        private void HandleSendLivesRequested()
        {
            SendLivesPopup popup = NewPopupService.Instance.GetPopup<SendLivesPopup>("SendLivesPopup");
            popup.ClearListeners();
            popup.CloseEvent += () => NewPopupService.Instance.ClosePopup(popup);
            NewPopupService.Instance.OpenAndCloseOthers(popup);
        }

        public void HandleCoinShopRequested()
        {
            // Each request starts a new flow with the icon database.
            m_coinStoreFlowController = new CoinStoreFlowController();
            m_coinStoreFlowController.StartFlow(m_iconDatabase);
        }

        public void ModifyScrollInput(bool isOn)
        {
            // Turning the ScrollRect off stops the placemat from scrolling; IsScrollEnabled reads
            // this same flag.
            m_placematScroll.enabled = isOn;
        }

        /// <summary>The tutorial that shows the way to Play.</summary>
        public void OpenFTUEPlayButtonPopup()
        {
            FtueManager.Instance.OpenCollectionFtue("PlayButton");
        }
    }
}
