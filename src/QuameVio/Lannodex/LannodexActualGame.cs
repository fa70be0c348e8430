/*
 * Runs one level of the bubble shooter on top of the base Game class. Init either shows the
 * pre-level popup or starts play at once. The play handler then builds or reloads the shooter and
 * HUD, applies pre-level boosters and starts the game. A loss opens a second-chance offer paid by
 * coins, a rewarded video or a one-time freebie; declining it costs a heart and opens the lose
 * popup. A win saves progress and streak rewards, then chains victory popups toward the next
 * level, the collection scene or the minimap scene. Shared flags such as didTriggerGameLossPopup
 * and didDeductLife decide what later handlers may still do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;
using QuameVio.UnityConnectedServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace QuameVio.Lannodex {
    public class LannodexActualGame : Game {
        /// <summary>
        /// Zero-based level index. Every level number that is shown or reported is levelIndex + 1,
        /// so index 4 appears as level 5. The value -1 starts play without the pre-level popup, and
        /// ApplicationPause then skips all heart handling.
        /// </summary>
        public int levelIndex { get; protected set; }

        /// <summary>
        /// Supplied only through the six-argument Init. Used to take hearts on a quit, a declined
        /// second chance or backgrounding, and to refill or add hearts from the no-hearts popup.
        /// </summary>
        protected IHeartService heartService;
        /// <summary>
        /// Set when a rewarded video completes and cleared by the handler it calls. While set, that
        /// handler skips the coin check and charges nothing, so the video grants one heart or one
        /// second chance.
        /// </summary>
        bool isRewardingFreeItem;

        /// <summary>
        /// Set once the player confirms quitting mid-level. The lose popup then sends the quit IAM
        /// event, and tracking records QUITTED rather than LOST.
        /// </summary>
        protected bool didJustQuit;

        /// <summary>
        /// True while backgrounding has taken a heart. It stops a second pause from taking another,
        /// and lets resuming give exactly one back.
        /// </summary>
        protected bool didDeductLife;

        /// <summary>
        /// Makes DisplayEndGamePopupDelayed start its coroutine at most once per level.
        /// </summary>
        private bool didTriggerEndGamePopup;

        /// <summary>
        /// Set when a quit is confirmed or a second chance is declined. After that,
        /// OpenSecondChancePopup does nothing and ApplicationPause no longer pauses or charges
        /// hearts.
        /// </summary>
        bool didTriggerGameLossPopup;

        [SerializeField]
        MivilinDatabase m_mivilinDatabase;

        [SerializeField]
        string m_collectionSceneName = "Collection";

        const string m_minimapSceneName = "LannodexMiniMap";

        BoosterHelper m_boosterHelper;

        [SerializeField]
        BossBubbleShooter m_bossBubbleShooterPrefab;

        [SerializeField]
        IconDatabase m_iconDatabase;

        [SerializeField]
        BoosterDatabase m_boosterDatabase;

        [SerializeField]
        AudioClip m_victorySFX;

        /// <summary>
        /// Ignored when the shooter reports the win sequence as skipped; DisplayEndGamePopupDelayed
        /// then waits zero seconds.
        /// </summary>
        [SerializeField, Tooltip("Delay after every bubble has been launched from the launcher before the win popup appears")]
        float m_winPopupDelay;


        /// <summary>
        /// Read from the game constants on every use rather than cached, so a changed constant
        /// applies to the next refill check.
        /// </summary>
        int m_refillHeartCoinPrice {
            get { return GameConstants.GetInt("HEART_COST"); }
        }

        protected LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        /// <summary>
        /// Paid second chances in this level. It picks the price tier in secondChanceCoinCost and
        /// the bonus boosters in OnSecondChancePopupBuyClicked. It is reset to 0 when the shooter
        /// is created, and stepped back when the booster of the next tier is still locked.
        /// </summary>
        int secondChancesBought;

        const string FB_WIN_SHARE_TEXT_KEY = "FB_Win_Share";

        /// <summary>
        /// Seasonal event progress taken in Init before play. The victory flow popup receives it
        /// together with the current state to show the change this level made.
        /// </summary>
        int m_pSeasonalEventProgressBeforeLevel;

        ChallengeManager m_challengeManager;

        ILevelData m_levelData;

        bool m_isInfinityLevel;
        public bool isInfinityLevel {
            get { return m_isInfinityLevel; }
            set { m_isInfinityLevel = value; }
        }

        LannodexBubbleShooter mivilinShooter;
        bool m_winSequenceSkipped;

        bool m_isMinimapLevel;
        public bool isMinimapLevel {
            get { return m_isMinimapLevel; }
            set { m_isMinimapLevel = value; }
        }

        RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Looked up in the scene on first access and cached in the field above. It stays null if
        /// the scene has none; the close and no-hearts paths log that case instead of using it.
        /// </summary>
        RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null) {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        /// <summary>
        /// One flag per victory popup step in OpenNextVictoryPopup. Each is set before its popup
        /// opens, so when the close handler calls back in, the chain moves on to the next step.
        /// </summary>
        bool m_hasShownBossBeatenPopup, m_hasShownLevelsChallengeVictoryPopup, m_hasShownStreakEventPopup, m_hasShownPapaQuestPopup;
        /// <summary>
        /// Captured in Awake, before this level can change seasonal progress, and later passed to
        /// the seasonal victory popup.
        /// </summary>
        bool m_didStartGameWithSeasonalQuestCompleted;

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<MivilinLevelInfoPopup> LevelInfoPopupOpened = new Action<MivilinLevelInfoPopup>(a => { });
        public event Action<MivilinLevelInfoPopup> LevelInfoPopupClosed = new Action<MivilinLevelInfoPopup>(a => { });

        CoinStoreFlowController m_coinStoreFlowController;

        /// <summary>
        /// Filled by ConsumePrelevelBoosters from the level configuration and shared with the
        /// shooter; stays null when the configuration holds none.
        /// </summary>
        public HashSet<BoosterType> prelevelBoosters { get; private set; }
        public Animator starShowerAnimator { get; set; }

        ConfirmCancelPopup m_quitConfirmationPopup;

        /// <summary>
        /// Creates the booster helper and starts level stat tracking before Init can bind popups to
        /// them or record level details.
        /// </summary>
        void Awake()
        {
            m_boosterHelper = new BoosterHelper();

            UserLevelStats.BeginTracking();

            m_didStartGameWithSeasonalQuestCompleted = SeasonalEventManager.HasCompletedSeasonalEvent;
        }

        /// <summary>
        /// Forwards to the booster helper so it can account for a booster handed out at random.
        /// </summary>
        public void HandleRandomBoosterAwarded(BoosterType type)
        {
            m_boosterHelper.HandleRandomBoosterAwarded(type);
        }

        /// <summary>
        /// Subscribes to the shooter's win-start and win-skip signals, but only when a shooter
        /// exists; Unbind removes the same two handlers under the same check.
        /// </summary>
        protected override void Bind()
        {
            if (bubbleShooter)
            {
                bubbleShooter.WinEventStart += HandleWinEventStart;

                bubbleShooter.WinSequenceSkippedEvent += WinSequenceSkipped;
            }

            base.Bind();
        }

        protected override void Unbind()
        {
            if(bubbleShooter)
            {
                bubbleShooter.WinEventStart -= HandleWinEventStart;

                bubbleShooter.WinSequenceSkippedEvent -= WinSequenceSkipped;
            }

            base.Unbind();
        }

        /// <summary>
        /// Reads the pre-level boosters chosen for this run and hands them, with the star shower
        /// animator, to the shooter. Each one is counted as used both in the save and in the
        /// shooter's used-booster tally. A null configuration leaves the shooter untouched and
        /// counts nothing.
        /// </summary>
        void ConsumePrelevelBoosters()
        {
            prelevelBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>("startBoosters");

            if (prelevelBoosters == null)
            {
                return;
            }

            mivilinShooter.prelevelBoosters = prelevelBoosters;
            mivilinShooter.starShowerAnimator = starShowerAnimator;

            // Only SuperFill, MoreBubbles and StarShower are handled. MoreBubbles and StarShower
            // also set their level stat flags. Any other type is only logged and is not counted as
            // used.
            foreach (BoosterType storedBooster in prelevelBoosters)
            {
                if(storedBooster == BoosterType.SuperFill)
                {
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.SuperFill);
                    continue;
                }

                if (storedBooster == BoosterType.MoreBubbles)
                {
                    UserLevelStats.boostersUsed_extraBubbles = true;
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.MoreBubbles);
                    continue;
                }

                if (storedBooster == BoosterType.StarShower)
                {
                    UserLevelStats.boostersUsed_starShower = true;
                    SaveService.playerData.totalBoostersUsed++;
                    IncrementUsedBooster(BoosterType.StarShower);
                    continue;
                }

                LogIt.Error(this, "LannodexActualGame doesn't know how to deal with pre-level booster " + storedBooster);
            }
        }

        /// <summary>
        /// Both rewarded video handlers act only on a completed video. They set isRewardingFreeItem
        /// and run the same confirm path a coin purchase uses, and that path clears the flag again.
        /// </summary>
        void HandleRewardedVideoWatchedForHearts(bool didCompleteVideo) {
            if (didCompleteVideo) {
                isRewardingFreeItem = true;
                HandleNoHeartsPopupConfirmEvent();
            }
        }

        void HandleRewardedVideoWatchedForSecondChance(bool didCompleteVideo) {
            if (didCompleteVideo) {
                isRewardingFreeItem = true;
                OnSecondChancePopupBuyClicked();
            }
        }

        /// <summary>
        /// Stores the level index and heart service before handing the rest to base.Init, so both
        /// are already set for anything that runs from there.
        /// </summary>
        public virtual void Init(int levelIndex, ILevelData lData, IHeartService heartService, QuameVio.Popups.IPopupService popupService, MivilinInventory inventory, LannodexGameplayHud hud)
        {
            this.levelIndex = levelIndex;
            this.heartService = heartService;
            base.Init(lData, popupService, inventory, hud);
        }

        /// <summary>
        /// Keeps the level data and stamps each booster inventory change with a time. It then
        /// either opens the pre-level popup or, for levelIndex -1, plays at once as if Play had
        /// been pressed. Finally it records seasonal progress and the endless or minimap details
        /// for level stats.
        /// </summary>
        public override void Init(ILevelData lData)
        {
            m_levelData = lData;

            LogIt.Log("LannodexActualGame.Init()");

            LogIt.Warn("Need to move the AudioListener somewhere else.");

            // The stamp is whole seconds since the Unix epoch in UTC, cast to int, and it is taken
            // again each time the inventory reports an update.
            SaveService.playerData.boosterInventory.onInventoryUpdated = delegate ()
            {
                SaveService.playerData.boosterInventoryUpdatedOn = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            };

            if (levelIndex != -1) {
                OpenLevelInfoPopup();
            }
            else {
                HandleLevelInfoPlayEvent(-1);
            }

            // Progress is read only while a seasonal event is running and has a state; otherwise
            // the field keeps its default of 0.
            if(SeasonalEventManager.seasonalEventInProgress && SeasonalEventManager.GetCurrentSeasonalEventState() != null)
            {
                m_pSeasonalEventProgressBeforeLevel = SeasonalEventManager.GetCurrentSeasonalEventState().progress;
            }

            UserLevelStats.isHeftyLevel = m_isInfinityLevel;

            if(m_isInfinityLevel)
            {
                // The loaded endless level info is a comma-separated string. Element 0 is stored
                // as the difficulty and element 1 is parsed as the level number, so the string
                // needs at least two parts and a numeric second part.
                string[] infinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');

                UserLevelStats.heftyLevelDifficulty = infinityLevelInfo[0];
                UserLevelStats.heftyLevelNumber = Convert.ToInt32(infinityLevelInfo[1]);
            }

            UserLevelStats.isMinimapLevel = m_isMinimapLevel;

            if (m_isMinimapLevel) {
                // Minimap stats use the one-based level number. A missing active event is logged,
                // and minimapId is then left unset.
                UserLevelStats.minimapLevelNumber = levelIndex + 1;

                MinimapEventData eData = MinimapEventManager.Instance.GetActiveEvent();

                if (eData == null) {
                    LogIt.Error(this, "null eData when an active minimap event was expected.");
                } else {
                    UserLevelStats.minimapId = eData.ID;
                }
            }
        }

        /// <summary>
        /// Opens the second-chance offer first, then stops FPS sampling and sends a boss or regular
        /// level-fail IAM request. The amount sent is currentLevelAttempts + 1, so a stored count
        /// of 2 is sent as 3.
        /// </summary>
        protected override void Lose()
        {
            OpenSecondChancePopup();

            UserLevelStats.StopFPS();

            // Boss levels are recognized by comparing the level's GameMode string with the
            // BossWithNpc and BossOnly enum names, the same test that InitializeBubbleShooter and
            // OpenNextVictoryPopup use.
            if (m_levelData.GameMode == GameMode.BossWithNpc.ToString()
                || m_levelData.GameMode == GameMode.BossOnly.ToString())
            {
                Sony.IAM.Request("iam.game.bossLevelFail",
                                 new Dictionary<string, string>() {
                { "levelNumber", (levelIndex + 1).ToString() },
                { "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
            });
            }
            else
            {
                Sony.IAM.Request("iam.game.levelFail",
                                 new Dictionary<string, string>() {
                { "levelNumber", (levelIndex + 1).ToString() },
                { "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
            });
            }
        }

        /// <summary>
        /// Runs when the shooter raises its win-start signal. It finishes stat tracking as WON,
        /// then updates story progress, the minimap win or the streak. It also advances the endless
        /// counter, resets attempts and saves with sync.
        /// </summary>
        void HandleWinEventStart()
        {
            UserLevelStats.FinishTracking(LevelOutcome.WON);
            Sony.Analytics.SetUserLevel(levelIndex + 1);

            // Story levels only. The highest completed index never goes down, so replaying index 3
            // after reaching 7 keeps 7, while lastLevelCompleted takes this level's one-based
            // number.
            if (!isMinimapLevel && !isInfinityLevel) {
                SaveService.playerData.highestLevelCompletedIndex = Mathf.Max(SaveService.playerData.highestLevelCompletedIndex, levelIndex);
            }

            if (!isMinimapLevel && !isInfinityLevel) {
                SaveService.playerData.lastLevelCompleted = levelIndex + 1;
            }

            // Minimap wins are recorded by the minimap event service and skip the streak entirely.
            if(isMinimapLevel) {
                LannodexMinimapEventService.Instance.RecordLevelWin(levelIndex + 1);
            } else {
                //handle streak event
                if (!FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex)) {
                    // A level that is a super or booster FTUE level adds no streak step. On other
                    // levels, only an active event with more than zero seconds left counts the
                    // win.
                    StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();
                    if (activeEvent.HasValue
                        && activeEvent.Value.TimeRemaining.HasValue
                        && activeEvent.Value.TimeRemaining.Value.TotalSeconds > 0
                        ) {
                        // Each win on a non-FTUE level adds one streak step while the event still
                        // has time left, and grants that step's booster. The value is capped at
                        // MaxStreakCount, so a win at the cap leaves it unchanged.
                        int previousStreakProgress = SaveService.playerData.currentStreakProgress;
                        SaveService.playerData.currentStreakProgress++;

                        if (SaveService.playerData.currentStreakProgress >= activeEvent.Value.MaxStreakCount) {
                            SaveService.playerData.currentStreakProgress = activeEvent.Value.MaxStreakCount;
                        }
                        // Example: progress 2 with MaxStreakCount 3 becomes 3 and grants
                        // BoostersInOrder[2]. At progress 3, a win raises it to 4, it is capped
                        // back to 3, and nothing is granted.
                        if (SaveService.playerData.currentStreakProgress > previousStreakProgress) {
                            SaveService.playerData.boosterInventory.Add(activeEvent.Value.BoostersInOrder[SaveService.playerData.currentStreakProgress - 1], 1);
                        }
                        // The analytics event is sent for every counted win, including one that is
                        // already at the cap.
                        Sony.Analytics.Streak_Event(StreakEffector.LEVELWON,
                                                    activeEvent.Value.Id,
                                                    activeEvent.Value.BoostersInOrder,
                                                    SaveService.playerData.currentStreakProgress);
                    }
                }
            }

            // The endless level counter moves on before PrepNextLevel asks for the next endless
            // level based on it, and before the synced save, so the merge keeps the endless levels
            // played; the attempts reset before it too, so the cloud keeps none for the next level.
            if (isInfinityLevel) {
                SaveService.playerData.currentInfinityLevelInfo = String.Empty;
                SaveService.playerData.highestInfinityLevelCompleted = SaveService.playerData.highestInfinityLevelCompleted + 1;
                ChallengeManager.RecordInfinityLevelWon();
            }
            // Attempts reset on every win, whether story, minimap or endless.
            SaveService.playerData.currentLevelAttempts = 0;

            SaveService.Save(shouldSync: true);
        }

        void WinSequenceSkipped()
        {
            m_winSequenceSkipped = true;
        }

        /// <summary>
        /// Stops FPS sampling and slides the HUD out, then clears the launcher's slide-in
        /// parameter. It sends the endless or regular win IAM request and logs selected app events.
        /// Finally it saves without sync and schedules the victory popups.
        /// </summary>
        protected override void Win()
        {
            UserLevelStats.StopFPS();

            GameplayHudSlide.SlideOut();

            Animator launcherAnimator = bubbleShooter.BubbleLauncher.GetComponent<Animator>();
            if (launcherAnimator)
            {
                // The parameter name must match the launcher animator's parameter exactly as
                // written here, SildeIn.
                launcherAnimator.SetBool("SildeIn", false);
            }

            if (isInfinityLevel)
            {
                // Endless wins report the level number parsed from the loaded info string, not
                // levelIndex.
                string[] infinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');

                int levelNumber = Convert.ToInt32(infinityLevelInfo[1]);

                Sony.IAM.Request("iam.heftychallenge.levelWin", new Dictionary<string, string>()
                    {
                        { "levelNumber",  levelNumber.ToString()},
                    });
            }
            else
            {
                Sony.IAM.Request("iam.game.levelWin", new Dictionary<string, string>()
                                 {
                        { "levelNumber", (levelIndex + 1).ToString() },
                                 });    
            }

            // Facebook app events are logged only for level numbers 5 through 15 and for 37. Index
            // 6 logs level_complete_7, while index 15 (number 16) logs nothing.
            int shareableLevel = levelIndex +1;
            if ((shareableLevel > 4 && shareableLevel < 16) || shareableLevel == 37) {
                FB.LogAppEvent("level_complete_" + shareableLevel, null);
            }

            SaveService.Save(false);

            // Both index 0 and the -1 direct-start run count as winning the first level for the
            // funnel.
            if (levelIndex == 0 || levelIndex == -1) {
                Sony.Analytics.Funnel_event(FunnelEvents.WIN_FIRST_LEVEL);
            }

            DisplayEndGamePopupDelayed();
        }

        /// <summary>
        /// Repeated calls are harmless because of the guard flag. The first call waits
        /// m_winPopupDelay seconds, or zero if the win sequence was skipped, then the coroutine
        /// plays the victory sound and opens the first victory popup.
        /// </summary>
        private void DisplayEndGamePopupDelayed()
        {
            if (didTriggerEndGamePopup)
            {
                return;
            }

            didTriggerEndGamePopup = true;

            float delay = m_winSequenceSkipped ? 0 : m_winPopupDelay;
            StartCoroutine(DelayGameEndVictoryPopupRoutine(delay));
        }

        /// <summary>
        /// Stops the background music with a 0.1 second argument, plays the victory clip, and then
        /// starts the victory popup chain.
        /// </summary>
        IEnumerator DelayGameEndVictoryPopupRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);

            AudioManager.instance.StopBackgroundMusic(0.1f);

            AudioManager.instance.PlaySoundEffect(m_victorySFX);

            OpenNextVictoryPopup();
        }

        /// <summary>
        /// The close handler closes this popup and calls OpenNextVictoryPopup, which then skips the
        /// boss step because its flag is already set.
        /// </summary>
        void OpenBossBeatenPopup() {
            BossBeatenPopup popup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
            popup.CloseEvent += HandleCloseBossBeatenPopup;

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCloseBossBeatenPopup() {
            CloseBossBeatenPopup();
            OpenNextVictoryPopup();
        }

        void CloseBossBeatenPopup() {
            BossBeatenPopup popup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
            popup.CloseEvent -= HandleCloseBossBeatenPopup;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// The popup receives the total of tracked bubbles only when the HUD is a
        /// LannodexGameplayHud. Closing it loads the minimap scene, which ends the victory chain.
        /// </summary>
        void OpenMinimapEventWinPopup() {
            LannodexMinimapEventWinPopup popup = popupService.GetPopup<LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
            popup.CloseEvent += HandleCloseLannodexMinimapEventWinPopup;

            LannodexGameplayHud _hud = (gameplayHud as LannodexGameplayHud);
            if (_hud != null) {
                popup.PopuplateData(_hud.bubbleObjectiveHud.TotalTrackedBubbles);
            }

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCloseLannodexMinimapEventWinPopup() {
            CloseMinimapEventWinPopup();
            GoToLannodexMiniMapScene();
        }

        void CloseMinimapEventWinPopup() {
            LannodexMinimapEventWinPopup popup = popupService.GetPopup<LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
            popup.CloseEvent -= HandleCloseLannodexMinimapEventWinPopup;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Finishes the HUD, shooter and booster helper, moves the level configuration on to the
        /// next level, then reloads the active scene through the loading screen.
        /// </summary>
        void GoToNextLevel()
        {
            FinishEverything();
            PrepNextLevel();

            LogIt.Warn("Reloading Gameplay scene. TODO: Reuse the current scene.");
            string sceneName = SceneManager.GetActiveScene().name;
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel(sceneName);
        }

        void FinishEverything()
        {
            hud.Finish();
            bubbleShooter.Finish();
            m_boosterHelper.Finish();
        }

        void PrepNextLevel()
        {
            hud.isOn = false;

            // Story levels: the index steps up by one and the level data is fetched by the new
            // one-based number. For example, index 4 becomes 5 and loads level number 6; the
            // configuration then stores the new index.
            if (!isInfinityLevel) {
                ++levelIndex;

                m_levelData = LevelDatabase.GetLevelData(levelIndex + 1);

                BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
            } else {
                // Endless levels: the next level is chosen from highestInfinityLevelCompleted, and
                // infinityLevelsPlayed is updated in place through ref. A null result is only
                // logged. The last levelIndex write wins, so endless runs store
                // highestLevelCompletedIndex in the configuration, together with isInfinity set to
                // true.
                m_levelData = InfinityModeLevelDatabase.GetInfinityLevel(SaveService.playerData.highestInfinityLevelCompleted, ref SaveService.playerData.infinityLevelsPlayed, "");
                if (m_levelData == null) {
                    LogIt.Error("LannodexActualGame", "Infinity Leveldata is null");
                }

                SaveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
                SaveService.Save(false);

                BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
                BaseGameInitializer.SetLevelConfiguration("isInfinity", true);

                BaseGameInitializer.SetLevelConfiguration("levelIndex", SaveService.playerData.highestLevelCompletedIndex);
            }
        }

        /// <summary>
        /// An empty or null Error string counts as success; anything else is logged with its
        /// reason.
        /// </summary>
        void HandleFacebookShareEvent(IShareResult result) {
            if (string.IsNullOrEmpty(result.Error)) {
                LogIt.Warn("Facebook share success.");
            } else {
                LogIt.Error("LannodexACtualGame", "Facebook share failed. Error reason:" + result.Error);
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per subscription, then clears the cloud sync success
        /// flag.
        /// </summary>
        void HandleFacebookLoginSuccessEvent() {
            FbService.instance.LoginSuccessEvent -= HandleFacebookLoginSuccessEvent;

            LannodexSaveService.cloudSyncSuccessful = false;
        }

        /// <summary>
        /// Closes every popup and waits until none is active or transitioning, then one more frame
        /// and 0.2 seconds. It then raises the generic no-internet event, passing
        /// OpenMissionTallyScreen as its callback.
        /// </summary>
        IEnumerator ReportNoInternet() {
            popupService.CloseAllPopups();
            yield return new WaitWhile(() => popupService.isTransitioning || popupService.activePopup != null);
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.2f);                        

            NetworkServiceErrorHandler.CallGenericNoInternetEvent(OpenMissionTallyScreen);
        }

        #region Seasonal Event Logic
        /// <summary>
        /// Passes the progress from before the level and whether the event was already complete at
        /// Awake. Closing the popup moves the victory chain on.
        /// </summary>
        void OpenSeasonalEventProgressPopup(ActiveSeasonalEvent currentSeasonalEvent) {
            SeasonalEventVictoryFlowPopup popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
            popup.CloseEvent += HandleCloseSeasonEventProgressPopup;
            popup.PopulateData(currentSeasonalEvent, m_pSeasonalEventProgressBeforeLevel, m_didStartGameWithSeasonalQuestCompleted);

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleCloseSeasonEventProgressPopup() {
            CloseSeasonalEventProgressPopup();
            OpenNextVictoryPopup();
        }

        void CloseSeasonalEventProgressPopup() {
            SeasonalEventVictoryFlowPopup popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
            popup.CloseEvent -= HandleCloseSeasonEventProgressPopup;

            popupService.ClosePopup(popup);
        }
        #endregion

        #region Papa Quest Logic
        /// <summary>
        /// Counts this win as one quest step before the popup opens. Progress is read, incremented
        /// and stored back, so 3 becomes 4, and the popup gets both the new state and the old value
        /// 3.
        /// </summary>
        void OpenPapaQuestProgressPopup(PapaQuestService papaQuestService) {
            ActivePapaQuest quest = papaQuestService.GetCurrentQuestState();
            int progressBeforeLevel = quest.progress;
            quest.progress += 1;
            papaQuestService.SetCurrentQuestState(quest, true);

            PapaQuestVictoryFlowPopup popup = popupService.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            popup.CloseEvent += HandleClosePapaQuestProgressPopup;
            popup.PopulateData(quest, progressBeforeLevel);
            popupService.OpenAndCloseOthers(popup);
        }

        void HandleClosePapaQuestProgressPopup() {
            PapaQuestVictoryFlowPopup popup = popupService.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            popup.CloseEvent -= HandleClosePapaQuestProgressPopup;
            popupService.ClosePopup(popup);
            OpenNextVictoryPopup();
        }
        #endregion

        /// <summary>
        /// Saves, then opens the tally with the one-based level number, the rainbow chest flag,
        /// streak progress, the daily gift day and the three button callbacks. Streak progress is
        /// shown only for an event with time left, otherwise 0.
        /// </summary>
        void OpenMissionTallyScreen()
        {
            MissionTallyPopupView popup = popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");

            int? dailyGiftDay = SaveService.playerData.GetDailyGiftDay();
            StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();

            int currentStreakProgress = 0;
            if (activeEvent.HasValue
                && activeEvent.Value.TimeRemaining.HasValue
                && activeEvent.Value.TimeRemaining.Value.TotalSeconds > 0) {
                currentStreakProgress = SaveService.playerData.currentStreakProgress;

            }
            SaveService.Save();

            IMissionTallyPopupViewModel viewModel = new MissionTallyPopupViewModel(levelIndex + 1,
                                                                          mivilinShooter.hasRainbowChest,
                                                                          currentStreakProgress,
                                                                          dailyGiftDay,
                                                                          m_iconDatabase,
                                                                          OnMissionTallyCloseClicked,
                                                                          OnMissionTallyShareClicked,
                                                                          OnMissionTallyNextClicked);
            popup.ViewModel = viewModel;
            popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Once levelIndex is at or above MaxLevelNumber, Next goes to the collection scene instead
        /// of advancing to another level.
        /// </summary>
        void OnMissionTallyNextClicked()
        {
            if (levelIndex >= MaxPlayableLevel.MaxLevelNumber) {
                CloseMissionTallyScreen();
                GoToCollectionScene();
            } else {
                CloseMissionTallyScreen();
                GoToNextLevel();
            }
        }

        void OnMissionTallyCloseClicked()
        {
            CloseMissionTallyScreen();
            GoToCollectionScene();
        }

        /// <summary>
        /// Without internet, the share is replaced by the no-internet report. Otherwise the
        /// one-based level number is formatted into the localized share text, and the icon path is
        /// looked up; a missing path is logged but sharing continues. The subject is localized only
        /// when a text exists for it.
        /// </summary>
        void OnMissionTallyShareClicked()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                StartCoroutine(ReportNoInternet());
                return;
            }
            string shareText = Localization.GetText(FB_WIN_SHARE_TEXT_KEY);
            string formattedLevelNumber = (levelIndex + 1).ToString();

            shareText = string.Format(shareText, formattedLevelNumber);

            string iconPath = DownloadManager.Instance.GetLocalPath("AppIcon_e.png");

            if(string.IsNullOrEmpty(iconPath))
            {
                LogIt.Error(this, "null imagePath when sharing");
            }

            String subjectText = "Lannodex Bubble Story";

            if(Localization.HasTextId(subjectText))
            {
                subjectText = Localization.GetText(subjectText);
            }
            else
            {
                LogIt.Error(this, "Missing localization for "+subjectText);
            }

            try
            {
                // Exceptions from the native share are caught here. The message is sent as an
                // analytics key cut to at most 71 characters and is also logged, so nothing
                // propagates from a failed share.
                NativeShare.Share(shareText, iconPath, "https://social.example/BubbleGame/", subjectText, "text/html", false, "Select sharing app");
            }
            catch(Exception ex)
            {
                string analyticsKey = "nativeShare_error_" + ex.Message;

                Sony.Analytics.Basic_Event(analyticsKey.Substring(0, Math.Min(71, analyticsKey.Length))); // substring to avoid 100 character limit

                LogIt.Error(this, ex.Message);
            }
        }

        void CloseMissionTallyScreen()
        {
            MissionTallyPopupView popup = popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Close, Home and Collect all route to the home handler, which goes to the collection
        /// scene; only Play advances to the next endless level. A missing daily gift day is passed
        /// as 0.
        /// </summary>
        void OpenHeftysLeaderboardPopup()
        {
            HeftysChallengeLeaderboardPopup popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
            popup.CloseEvent += HandleHomeButtonClickHeftysLeaderboard;
            popup.PlayButtonClickedEvent += HandlePlayButtonClickHeftysLeaderboard;
            popup.HomeButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
            popup.CollectButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;

            popup.InitPopup(ChallengeManager.GetCurrentChallengeState(), SaveService.playerData.playerId, true);
            int? dailyGiftDay = SaveService.playerData.GetDailyGiftDay();
            if(dailyGiftDay != null)
            {
                popup.DailyGiveActive = dailyGiftDay.Value;
            }
            else
            {
                popup.DailyGiveActive = 0;
            }
            popupService.OpenAndCloseOthers(popup);
        }

        void HandlePlayButtonClickHeftysLeaderboard()
        {
            CloseHeftysLeaderboardPopup();
            GoToNextLevel();
        }

        void HandleHomeButtonClickHeftysLeaderboard()
        {
            CloseHeftysLeaderboardPopup();
            GoToCollectionScene();
        }

        void CloseHeftysLeaderboardPopup()
        {
            HeftysChallengeLeaderboardPopup popup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");
            popup.CloseEvent -= HandleHomeButtonClickHeftysLeaderboard;
            popup.PlayButtonClickedEvent -= HandlePlayButtonClickHeftysLeaderboard;
            popup.HomeButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
            popup.CollectButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;

            popupService.ClosePopup(popup);
        }

        #region Streak Event
        /// <summary>
        /// Uses the NewPopupService instance rather than popupService, and puts the popup at the
        /// front of its queue. Both the view model and the close event point at the close method,
        /// which resumes the victory chain.
        /// </summary>
        void OpenStreakEventPopup()
        {
            StreakEventPopupView popup = NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
            StreakEventPopupViewModel viewModel = new StreakEventPopupViewModel(false, false, m_iconDatabase,
                                                                                CloseStreakEventPopup);
            popup.ViewModel = viewModel;
            popup.CloseEvent += CloseStreakEventPopup;

            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }

        void CloseStreakEventPopup()
        {
            StreakEventPopupView popup = NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
            popup.CloseEvent -= CloseStreakEventPopup;
            NewPopupService.Instance.ClosePopup(popup);

            OpenNextVictoryPopup();
        }
        #endregion

        /// <summary>
        /// Fills the pre-level popup with collect objectives, level data, streak progress (only for
        /// an event with time left) and the mode flags. It then wires its buttons and the booster
        /// helper, opens it and raises LevelInfoPopupOpened. A null popup is logged and nothing
        /// else happens.
        /// </summary>
        void OpenLevelInfoPopup() {
            MivilinLevelInfoPopup levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");

            if(levelInfoPopup == null) {
                LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
                return;
            }

            int currentStreakProgress = 0;
            StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();
            if (activeEvent.HasValue
                && activeEvent.Value.TimeRemaining.HasValue
                && activeEvent.Value.TimeRemaining.Value.TotalSeconds > 0) {
                currentStreakProgress = SaveService.playerData.currentStreakProgress;
            }

            var collectibleObjectives = LannodexLevelData.GetLevelCollectObjectives(m_levelData);

            levelInfoPopup.levelIndex = levelIndex;
            levelInfoPopup.UpdateLevelInfoPopupData(collectibleObjectives, m_levelData,
                                                    currentStreakProgress, isInfinityLevel,isMinimapLevel);

            // Removing each handler before adding it keeps a reopened popup from calling the same
            // handler twice.
            levelInfoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
            levelInfoPopup.CancelEvent += HandleLevelInfoCancelEvent;

            levelInfoPopup.PlayEvent -= HandleLevelInfoPlayEvent;
            levelInfoPopup.PlayEvent += HandleLevelInfoPlayEvent;

            m_boosterHelper.BindTo(levelInfoPopup, popupService, inventory, m_boosterDatabase, m_iconDatabase);

            popupService.OpenAndCloseOthers(levelInfoPopup);

            LevelInfoPopupOpened(levelInfoPopup);

            Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_LOADED);
        }

        /// <summary>
        /// Backing out of the pre-level popup sends minimap levels to the minimap scene and all
        /// other levels to the collection.
        /// </summary>
        void HandleLevelInfoCancelEvent()
        {
            CloseLevelInfoPopup();

            if (isMinimapLevel) {
                GoToLannodexMiniMapScene();
            } else {
                GoToCollectionScene();
            }
        }

        void CloseLevelInfoPopup() {
            MivilinLevelInfoPopup levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");

            if (levelInfoPopup == null) {
                LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
                return;
            }

            levelInfoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
            levelInfoPopup.PlayEvent -= HandleLevelInfoPlayEvent;

            m_boosterHelper.UnbindFrom(levelInfoPopup);

            popupService.ClosePopup(levelInfoPopup);

            LevelInfoPopupClosed(levelInfoPopup);
        }

        /// <summary>
        /// A real index means the Play button was pressed, so the funnel event is sent and the
        /// pre-level popup is closed. The value -1 comes from Init's direct start, where no popup
        /// was open.
        /// </summary>
        void HandleLevelInfoPlayEvent(int playedLevelIndex)
        {
            if(playedLevelIndex != -1)
            {
                Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_PLAYCLICKED);

                CloseLevelInfoPopup();
            }

            // On the first play, the shooter and HUD are created; on a later play, the existing
            // shooter is reset and reloaded. Bind must run after mivilinShooter is assigned, and
            // boosters are consumed before StartGame so the pre-level effects are in place when
            // play begins.
            if (bubbleShooter == null)
            {
                bubbleShooter = InitializeBubbleShooter(m_levelData);
            }
            else
            {
                bubbleShooter.Init();
                bubbleShooter.Load(m_levelData, levelIndex, false);
            }

            if (gameplayHud == null)
            {
                gameplayHud = InitializeHUD();
            }

            mivilinShooter = bubbleShooter as LannodexBubbleShooter;

            Bind();

            mivilinShooter.SetupDataForModes();
            ConsumePrelevelBoosters();
            StartGame();

            // The level-start analytics event is sent only in the LannodexGameplay scene. The
            // endless fields are added only when loaded endless info exists, and are split the
            // same way as in Init.
            if(SceneManager.GetActiveScene().name == "LannodexGameplay")
            {
                var basicCustomEventParams = new Dictionary<string, object>();
                basicCustomEventParams.Add("elementName", "levelStarted");
                basicCustomEventParams.Add("isHeftyLevel", !string.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo));
                if (!string.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo))
                {
                    string[] infinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(',');

                    string difficulty = infinityLevelInfo[0];
                    int levelNumber = Convert.ToInt32(infinityLevelInfo[1]);
                    
                    basicCustomEventParams.Add("heftyLevelNumer",levelNumber);
                    basicCustomEventParams.Add("heftyLevelDifficulty", difficulty);
                }

                basicCustomEventParams.Add("isMinimapLevel", isMinimapLevel);
                if (isMinimapLevel) {
                    basicCustomEventParams.Add("miniMapLevelNumber", levelIndex + 1);

                    MinimapEventData eData = MinimapEventManager.Instance.GetActiveEvent();
                    // As in Init, a minimap event that is no longer active is not reported.
                    if (eData != null) {
                        basicCustomEventParams.Add("minimapId", eData.ID);
                    }
                }
                Sony.Analytics.Custom_Event("basicEvent", basicCustomEventParams);
            }
        }

        /// <summary>
        /// Charges coins for a second chance, or grants it free after a rewarded video. With too
        /// few coins and no free reward, it opens the coin store and leaves the second-chance popup
        /// open. A paid purchase also advances the bonus tier.
        /// </summary>
        protected virtual void OnSecondChancePopupBuyClicked()
        {
            LogIt.Log("OnSecondChanecPopupBuyClicked");

            if (SaveService == null)
            {
                LogIt.Error(this, "null SaveService");
                return;
            }

            // The cost is read before the counter changes, so it is the price of this purchase.
            if (inventory.coinCount < secondChanceCoinCost && !isRewardingFreeItem)
            {
                LogIt.Log("OnSecondChanecPopupBuyClicked is opening the coin store because we do not have enough coins.");

                Sony.IAM.Request("iam.shop.noCoinsPopup");
                OpenCoinStorePopup();
                return;
            }

            CloseSecondChancePopup();

            LogIt.Log("OnSecondChanecPopupBuyClicked is awarding a second chance and should not open the coin store.");

            if (isRewardingFreeItem)
            {
                isRewardingFreeItem = false;
            }
            else {
                MivilinInventory.RemoveCoins(secondChanceCoinCost, CoinEffector.BUYSECONDCHANCE, null);

                Sony.Analytics.VirtualPurchase_Event("SecondChance", secondChanceCoinCost, -1);

                // Bonus by counter value: 1 gives nothing, 2 a RainbowBubble, 3 RainbowBubble and
                // VerticalZap, 4 or more RainbowBubble and HorizontalZap. The first three tiers
                // step the counter back while the next tier's booster is locked at the next level
                // number. With VerticalZap locked, every purchase after the first costs
                // SECOND_CHANCE_COST_2 and gives a RainbowBubble.
                ++secondChancesBought;

                if (secondChancesBought == 1)
                {
                    if (m_boosterDatabase.BoosterIsLocked(BoosterType.RainbowBubble, SaveService.playerData.highestLevelCompletedIndex + 1))
                    {
                        --secondChancesBought;
                    }
                }
                else if (secondChancesBought == 2)
                {
                    RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1, string.Empty), RewardSequenceType.SECONDCHANCE);

                    if (m_boosterDatabase.BoosterIsLocked(BoosterType.VerticalZap, SaveService.playerData.highestLevelCompletedIndex + 1))
                    {
                        --secondChancesBought;
                    }
                }
                else if (secondChancesBought == 3)
                {
                    RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1, string.Empty), RewardSequenceType.SECONDCHANCE);
                    RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.VerticalZap, 1, string.Empty), RewardSequenceType.SECONDCHANCE);

                    if (m_boosterDatabase.BoosterIsLocked(BoosterType.HorizontalZap, SaveService.playerData.highestLevelCompletedIndex + 1))
                    {
                        --secondChancesBought;
                    }
                }
                else if (secondChancesBought >= 4)
                {
                    RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1, string.Empty), RewardSequenceType.SECONDCHANCE);
                    RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.HorizontalZap, 1, string.Empty), RewardSequenceType.SECONDCHANCE);
                }
            }

            // Saves with sync before the shooter resumes play, then counts the second chance in
            // level stats whether it was paid or free.
            SaveService.Save(shouldSync: true);

            bubbleShooter.SecondChance();

            UserLevelStats.secondChancesPurchased++;
        }

        /// <summary>
        /// The freebie is marked used in the save, so later second-chance popups hide it. Otherwise
        /// it works like a paid second chance, without coins or a bonus tier.
        /// </summary>
        protected void OnSecondChancePopupFreebeeClicked()
        {
            LogIt.Log("OnSecondChanecPopupFreebeeClicked");

            CloseSecondChancePopup();

            SaveService.playerData.usedFreebeeSecondChance = true;
            SaveService.Save(shouldSync: true);

            bubbleShooter.SecondChance();

            UserLevelStats.secondChancesPurchased++;
        }

        /// <summary>
        /// Entry point from a deeplink; it opens the coin store only when the save service is
        /// available.
        /// </summary>
        public void OpenCoinStoreFromDeeplink() {
            if (SaveService == null) {
                LogIt.Error(this, "null SaveService");
                return;
            }

            OpenCoinStorePopup();
        }

        /// <summary>
        /// A new flow controller is created on every call and replaces the previous reference.
        /// </summary>
        void OpenCoinStorePopup() {
            m_coinStoreFlowController = new CoinStoreFlowController();
            m_coinStoreFlowController.StartFlow(m_iconDatabase);
        }

        /// <summary>
        /// Runs the same store flow as OpenCoinStorePopup, plus an IAM request carrying the current
        /// coin balance.
        /// </summary>
        void OpenCoinStoreNoHeartsPopup()
        {
            m_coinStoreFlowController = new CoinStoreFlowController();
            m_coinStoreFlowController.StartFlow(m_iconDatabase);

            Sony.IAM.Request("iam.shop.opened_noHearts", new Dictionary<string, string>() {
                { "coins", SaveService.playerData.GetCoins().ToString() }
            });
        }

        /// <summary>
        /// A positive amountOverride is shown as the quantity. Otherwise the quantity comes from
        /// the IAP key, and a result of 0 or less is logged but still shown. Closing this popup
        /// reopens the second-chance offer.
        /// </summary>
        public void OpenCoinPurchaseSuccessPopup(string iapKey, int amountOverride=0)
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
            popup.CloseEvent += HandleCoinPurchaseSuccessCloseEvent;

            int coinPurchaseQuantity = 0;

            if (amountOverride > 0) {
                coinPurchaseQuantity = amountOverride;
            } else { 
                coinPurchaseQuantity = GameConstants.GetCoinQuantityForIap(iapKey);

                if (coinPurchaseQuantity <= 0) {
                    LogIt.Error(this, "coinPurchaseQuantity " + coinPurchaseQuantity + " for " + iapKey);
                }
            }

            popup.quantity = coinPurchaseQuantity;
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

            popupService.OpenAndCloseOthers(popup);
        }

        void CloseCoinPurchaseSuccessPopup()
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Uses the same success popup as the coin flow, with its own close handler. It adds the
        /// boosters to the saved inventory right after opening, without saving here.
        /// </summary>
        public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount) {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseBoosterGrantedPopup;
            popup.CloseEvent += CloseBoosterGrantedPopup;

            popup.quantity = rewardAmount;
            popup.productIcon = m_iconDatabase.GetIcon(rewardType);

            popupService.OpenAndGoToFrontOfQueue(popup);

            SaveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
        }

        void CloseBoosterGrantedPopup()
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseBoosterGrantedPopup;

            popupService.ClosePopup(popup);
        }

        void HandleCoinPurchaseSuccessCloseEvent()
        {
            CloseCoinPurchaseSuccessPopup();
            OpenSecondChancePopup();
        }

        /// <summary>
        /// Minimap levels get the lose-progress warning with 5 - (levelIndex + 1) levels to go, so
        /// index 1 gives 3. Other levels get the heart warning, told whether hearts are unlimited
        /// and whether the streak is at risk.
        /// </summary>
        protected virtual void OpenQuitConfirmationPopup()
        {
            if (isMinimapLevel) {
                MinimapLoseProgressWarningPopup minimapPopup = popupService.GetPopup<MinimapLoseProgressWarningPopup>("MinimapLoseProgressWarningPopup");

                minimapPopup.SetNumberOfLevelsToGo(5 - (levelIndex + 1));
                m_quitConfirmationPopup = minimapPopup;
            } else {
                m_quitConfirmationPopup = popupService.GetPopup<LoseHeartWarningPopup>("LoseHeartWarningPopup");
                // The streak is at risk only with progress above 0, an active event, and a level
                // that is not a super or booster FTUE level.
                bool canLoseStreak = SaveService.playerData.currentStreakProgress > 0
                    ? StreakEventsManager.GetActiveEvent().HasValue
                      && !FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex)
                    : false;

                ((LoseHeartWarningPopup)m_quitConfirmationPopup).UpdateData(heartService.isUnlimitedHeartsActive, canLoseStreak);
            }

            m_quitConfirmationPopup.ConfirmEvent += OnQuitConfirmationConfirmClicked;
            m_quitConfirmationPopup.CancelEvent += OnQuitConfirmationCancelClicked;

            popupService.OpenAndGoToFrontOfQueue(m_quitConfirmationPopup);
        }

        /// <summary>
        /// Takes a heart unless hearts are unlimited, and saves. It then marks the loss as final
        /// and the run as quit, so the lose popup reports a quit and no second-chance offer can
        /// open again.
        /// </summary>
        void OnQuitConfirmationConfirmClicked()
        {
            //remove heart
            if (!heartService.isUnlimitedHeartsActive)
            {
                heartService.RemoveHeart();
                SaveService.Save(false);
                Sony.Analytics.Lives_Event(LifeEffector.LEVELQUIT);
            }

            didTriggerGameLossPopup = true;
            didJustQuit = true;

            CloseQuitConfirmationPopup();
            OpenLosePopup();
        }

        /// <summary>
        /// Cancelling returns to the pause popup, which is where the quit warning was opened from.
        /// </summary>
        void OnQuitConfirmationCancelClicked()
        {
            CloseQuitConfirmationPopup();
            OpenPausePopup();
        }

        void CloseQuitConfirmationPopup()
        {
            m_quitConfirmationPopup.ConfirmEvent -= OnQuitConfirmationConfirmClicked;
            m_quitConfirmationPopup.CancelEvent -= OnQuitConfirmationCancelClicked;

            popupService.ClosePopup(m_quitConfirmationPopup);
        }

        /// <summary>
        /// Does nothing once the loss is final. Otherwise it wires the buttons and initializes the
        /// popup with the current cost and purchase count, then handles the FTUE and freebie
        /// display and opens it. A rewarded video is attached when the second-chance placement is
        /// ready.
        /// </summary>
        protected virtual void OpenSecondChancePopup()
        {
            if(didTriggerGameLossPopup)
            {
                return;
            }

            MivilinSecondChancePopup popup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");

            // Removing first keeps a reopening after a coin purchase from adding the handlers twice.
            popup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
            popup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
            popup.CancelEvent -= OnSecondChancePopupCloseClicked;
            popup.ConfirmEvent += OnSecondChancePopupBuyClicked;
            popup.FreebeeEvent += OnSecondChancePopupFreebeeClicked;
            popup.CancelEvent += OnSecondChancePopupCloseClicked;

            popup.Init(secondChanceCoinCost, secondChancesBought, m_boosterDatabase, levelIndex);
            // The first showing only marks the FTUE as seen and leaves it as the popup has it;
            // every later showing calls OnFTUEClicked on the popup straight away.
            if(!SaveService.playerData.seenFTUESecondChance)
            {
                SaveService.playerData.seenFTUESecondChance = true;
            }
            else
            {
                popup.OnFTUEClicked();
            }
            // Once the freebie has been used, it is hidden and OnFTUEClicked is called; otherwise
            // the FTUE name and text are filled from localization.
            if (SaveService.playerData.usedFreebeeSecondChance) {
                popup.HideFreebee();

                popup.OnFTUEClicked();
            } else {
                popup.FTUEName.text = Localization.GetText("CharacterPapa");
                popup.FTUEText.text = Localization.GetText("FTUE_Second_Chance");
            }

            popupService.OpenAndCloseOthers(popup);

            // The video handler grants the second chance only if the video completes;
            // CloseSecondChancePopup removes it and detaches the attachment.
            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.SECONDCHANCE)) {
                rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatchedForSecondChance;
                rewardedVideoAttachment.Attach(popup.attachPoint, Sony.AdLocation.SECONDCHANCE, "SECONDCHANCE");
            }
        }

        /// <summary>
        /// Declining closes the popup and takes a heart unless hearts are unlimited; a failed
        /// removal is logged. It then marks the loss as final, saves with sync and opens the lose
        /// popup.
        /// </summary>
        protected void OnSecondChancePopupCloseClicked()
        {
            CloseSecondChancePopup();

            //remove heart
            if (!heartService.isUnlimitedHeartsActive)
            {
                bool heartWasLost = heartService.RemoveHeart();

                Sony.Analytics.Lives_Event(LifeEffector.LEVELLOST);
                
                if(!heartWasLost)
                {
                    LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
                }
            }

            didTriggerGameLossPopup = true;
            SaveService.Save(true);
            OpenLosePopup();
        }

        /// <summary>
        /// Shows the refill offer. The Facebook button logs out a logged-in user, or runs the login
        /// flow and reloads the scene on success. Confirm buys or earns hearts, and Cancel goes
        /// back to the lose popup. Missing services or a missing popup are logged and nothing
        /// opens.
        /// </summary>
        protected virtual void OpenNoHeartsPopup()
        {
            if (popupService == null || SaveService == null) {
                LogIt.Error(this, "OpenNoHeartsPopup is missing services");
                return;
            }

            NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            if (noHeartsPopup == null) {
                LogIt.Error(this, "null noHeartsPopup");
                return;
            }

            FacebookLoginFlowController facebookLoginFlowController = new FacebookLoginFlowController();
            // While the login flow runs, the popup is non-interactive; it is made interactive
            // again whatever the result.
            Action facebookButtonClicked = delegate ()
            {
                if (FbService.instance.IsLoggedIn)
                {
                    FbService.instance.LogOut();
                }
                else
                {
                    noHeartsPopup.interactable = false;

                    Action<FacebookLoginFlowController> callback = delegate (FacebookLoginFlowController controller)
                    {
                        noHeartsPopup.interactable = true;

                        if (controller.isFacebookLoginSuccessful)
                        {
                            noHeartsPopup.ClearListeners();
                            QuameVio.BubbleShooter.LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                        }
                    };

                    facebookLoginFlowController.FinishEvent -= callback;
                    facebookLoginFlowController.FinishEvent += callback;
                    facebookLoginFlowController.StartFlow();
                }
            };

            noHeartsPopup.FacebookButtonClickedEvent -= facebookButtonClicked;
            noHeartsPopup.FacebookButtonClickedEvent += facebookButtonClicked;

            noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
            noHeartsPopup.CancelEvent += HandleNoHeartsPopupCancelEvent;

            noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
            noHeartsPopup.ConfirmEvent += HandleNoHeartsPopupConfirmEvent;

            // The timer text comes from GetPrettyHeartTimerString, and CloseNoHeartsPopup clears
            // this delegate again.
            noHeartsPopup.prettyHeartTimerDelegate = GetPrettyHeartTimerString;
            noHeartsPopup.EarnedFacebookIncent = SaveService.playerData.earnedFacebookIncent;

            popupService.OpenAndCloseOthers(noHeartsPopup);

            // A rewarded video is attached only when the out-of-hearts placement is ready; a
            // missing attachment is logged.
            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.OUTOFHEARTS)) {
                if (rewardedVideoAttachment == null) {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                }
                else {
                    rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForHearts;
                    rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatchedForHearts;
                    rewardedVideoAttachment.Attach(noHeartsPopup.attachPoint, Sony.AdLocation.OUTOFHEARTS, "HEART");
                }
            }
        }

        void HandleNoHeartsPopupCancelEvent()
        {
            CloseNoHeartsPopup();
            OpenLosePopup();
        }

        /// <summary>
        /// A null popup service ends the cleanup at once. A missing popup or attachment is logged,
        /// and the rest of the cleanup still runs.
        /// </summary>
        void CloseNoHeartsPopup()
        {
            if (popupService == null) {
                LogIt.Error(this, "null popupService");
                return;
            }

            NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            if (noHeartsPopup == null) {
                LogIt.Error(this, "null noHeartsPopup");
            }
            else {
                noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
                noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
                noHeartsPopup.prettyHeartTimerDelegate = null;
            }
            if (rewardedVideoAttachment == null) {
                LogIt.Error(this, "null rewardedVideoAttachment");
            }
            else {
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForHearts;
                rewardedVideoAttachment.Detach();
            }

            if (popupService != null && noHeartsPopup != null) {
                popupService.ClosePopup(noHeartsPopup);
            }
        }

        /// <summary>
        /// Short on coins with no video reward, it opens the coin store and keeps the popup.
        /// Otherwise it closes the popup: a video adds one heart and clears the flag, while a
        /// purchase fills all hearts and charges the refill price. Either way it saves and replays.
        /// </summary>
        void HandleNoHeartsPopupConfirmEvent()
        {
            if (SaveService == null) {
                LogIt.Error(this, "missing SaveService");
                return;
            }

            if (inventory.coinCount < m_refillHeartCoinPrice && !isRewardingFreeItem)
            {
                OpenCoinStoreNoHeartsPopup();
            }
            else
            {
                CloseNoHeartsPopup();

                if (isRewardingFreeItem)
                {
                    heartService.AddHeart();

                    Sony.Analytics.Lives_Event(LifeEffector.VIDEO);

                    isRewardingFreeItem = false;
                }
                else {
                    heartService.FillHearts();

                    Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);

                    MivilinInventory.RemoveCoins(m_refillHeartCoinPrice, CoinEffector.BUYHEARTS, null);
                }

                SaveService.Save(false);
                Replay();
            }
        }

        /// <summary>
        /// Returns the heart service's countdown as text, or MAX when there is no time to the next
        /// heart.
        /// </summary>
        string GetPrettyHeartTimerString()
        {
            if (heartService.timeUntilNextHeart != null)
            {
                return heartService.timeUntilNextHeart.Value.ToPrettyString();
            }

            return "MAX";
        }

        /// <summary>
        /// Removes the three popup handlers and the video handler, detaches the video and closes
        /// the popup. On endless levels it also sends the quit IAM request. A missing service or
        /// popup is logged and stops it.
        /// </summary>
        protected virtual void CloseSecondChancePopup()
        {
            if (popupService == null) {
                LogIt.Error(this, "CloseSecondChancePopup has a null popupService");
                return;
            }

            MivilinSecondChancePopup popup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");
            if (popup == null) {
                LogIt.Error(this, "CloseSecondChancePopup received a null popup");
                return;
            }

            popup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
            popup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
            popup.CancelEvent -= OnSecondChancePopupCloseClicked;

            if (rewardedVideoAttachment == null) {
                LogIt.Error(this, "null rewardedVideoAttachment");
            }
            else {
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatchedForSecondChance;
                rewardedVideoAttachment.Detach();
            }

            popupService.ClosePopup(popup);

            if (isInfinityLevel) {
                Sony.IAM.Request("iam.heftyLevelFailQuit");
            }
        }

        /// <summary>
        /// Closing the failure popup only closes it; no other flow resumes from here.
        /// </summary>
        public void OpenPurchaseFailedPopup()
        {
            ExtraClosePopup popup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            popup.CloseEvent -= HandleFailPopupCloseEvent;
            popup.CloseEvent += HandleFailPopupCloseEvent;

            popupService.OpenAndCloseOthers(popup);
        }

        void HandleFailPopupCloseEvent()
        {
            ClosePurchaseFailedPopup();
        }

        void ClosePurchaseFailedPopup()
        {
            ExtraClosePopup popup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            popup.CloseEvent -= HandleFailPopupCloseEvent;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Price tier by purchases so far: 0 or less reads SECOND_CHANCE_COST_1, 1 reads COST_2, 2
        /// reads COST_3, and 3 or more reads COST_4. When a key cannot be read, whatever TryGetInt
        /// left in cost is returned.
        /// </summary>
        int secondChanceCoinCost
        {
            get
            {
                int cost = 0;

                if (secondChancesBought <= 0)
                {
                    if(GameConstants.TryGetInt("SECOND_CHANCE_COST_1", out cost))
                    {
                        return cost;
                    }
                }
                else if (secondChancesBought == 1)
                {
                    if(GameConstants.TryGetInt("SECOND_CHANCE_COST_2", out cost))
                    {
                        return cost;
                    }
                }
                else if (secondChancesBought == 2)
                {
                    if(GameConstants.TryGetInt("SECOND_CHANCE_COST_3", out cost))
                    {
                        return cost;
                    }
                }
                else
                {
                    if(GameConstants.TryGetInt("SECOND_CHANCE_COST_4", out cost))
                    {
                        return cost;
                    }
                }

                return cost;
            }
        }

        /// <summary>
        /// Clears the retry count, loads the collection scene through the loading screen, and
        /// starts timing that load.
        /// </summary>
        void GoToCollectionScene()
        {
            UserLevelStats.retryAmount = 0;
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_collectionSceneName);
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_COLLECTION);
        }

        void GoToLannodexMiniMapScene() {
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_minimapSceneName);
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_MINIMAP);
        }

        /// <summary>
        /// Minimap levels leave to the minimap scene and all others to the collection, with
        /// shooting turned off first.
        /// </summary>
        protected override void GoToWorldMap()
        {
            bubbleShooter.BubbleLauncher.shootingEnabled = false;

            if (isMinimapLevel) {
                GoToLannodexMiniMapScene();
            } else {
                GoToCollectionScene();
            }
        }

        /// <summary>
        /// Boss modes get the boss shooter prefab and all others the regular one. The new shooter
        /// is announced, initialized, loaded, and registered with the FTUE manager if there is one.
        /// With null level data nothing is created, and the existing bubbleShooter field is used
        /// for the bubble count.
        /// </summary>
        protected override BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
        {
            if (lData != null)
            {
                LogIt.Log("currentLevelData.gameMode: " + lData.GameMode);
                bool isBoss = lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString();
                if (isBoss)
                {
                    bubbleShooter = Instantiate(m_bossBubbleShooterPrefab);
                }
                else
                {
                    bubbleShooter = Instantiate(bubbleShooterPrefab);
                }

                AnnounceBubbleShooterInstantiated(bubbleShooter);

                bubbleShooter.Init();
                bubbleShooter.Load(lData, levelIndex, false);

                if (FtueManager.Instance != null)
                {
                    FtueManager.Instance.SetBubbleShooter(bubbleShooter);
                }
            }

            // Level stats start from the bubble count in the shooter's queue.
            UserLevelStats.bubblesRemaining = bubbleShooter.BubbleQueue.bubbleCount;

            // A new shooter starts the second-chance price and bonus from the first tier.
            secondChancesBought = 0;

            return bubbleShooter;
        }

        /// <summary>
        /// Minimap levels replay by returning to the minimap scene; other levels time the load and
        /// use the base replay.
        /// </summary>
        protected override void Replay()
        {
            if (isMinimapLevel) {
                GoToLannodexMiniMapScene();
            } else {
                LogIt.Log("Want to make this not reload the scene.");

                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_GAME);
                base.Replay();
            }
        }

        /// <summary>
        /// Does nothing when the shooter is not a LannodexBubbleShooter.
        /// </summary>
        void IncrementUsedBooster(BoosterType type)
        {
            LannodexBubbleShooter shooter = bubbleShooter as LannodexBubbleShooter;
            if (shooter != null)
            {
                shooter.IncrementUsedBooster(type);
            }
        }

        /// <summary>
        /// Locks input and cuts the streak where it applies, then wires the replay and quit
        /// buttons. The lose popup opens from the IAM request callback, whatever didShow reports.
        /// Minimap levels also record the loss.
        /// </summary>
        protected virtual void OpenLosePopup()
        {
            bubbleShooter.InputEnabled = false;

            int previousStreakCount = SaveService.playerData.currentStreakProgress;
            bool isStreakCountReduced = false;
            // A streak loss needs a level that is not a super or booster FTUE level, an active
            // event, and a level that is not a minimap level. OneDrop lowers progress by one
            // without going below 0, so 3 becomes 2 and 0 stays 0; any other lose type resets it
            // to 0.
            if (!FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex)) {
                StreakEventData? activeEvent = StreakEventsManager.GetActiveEvent();
                if (activeEvent.HasValue && !isMinimapLevel) {

                    isStreakCountReduced = true;

                    if (activeEvent.Value.LoseType == StreakEventData.StreakLoseType.OneDrop) {
                        SaveService.playerData.currentStreakProgress = Mathf.Max(0, SaveService.playerData.currentStreakProgress - 1);
                    } else {
                        SaveService.playerData.currentStreakProgress = 0;
                    }

                    Sony.Analytics.Streak_Event(StreakEffector.LEVELFAILED,
                                                    activeEvent.Value.Id,
                                                    activeEvent.Value.BoostersInOrder,
                                                    SaveService.playerData.currentStreakProgress);
                    SaveService.Save(false);
                }
            }

            MivilinLosePopup losePopup = popupService.GetPopup<MivilinLosePopup>("LosePopup");
            losePopup.ConfirmEvent -= OnLosePopupReplayClicked;
            losePopup.ConfirmEvent += OnLosePopupReplayClicked;

            losePopup.CancelEvent -= OnLosePopupQuitClicked;
            losePopup.CancelEvent += OnLosePopupQuitClicked;

            losePopup.heartCount = heartService.heartsRemaining;
            // The popup receives the hearts left and the streak before and after, so it can show
            // any drop.
            losePopup.UpdateData(isStreakCountReduced, previousStreakCount, SaveService.playerData.currentStreakProgress);

            // A confirmed quit sends levelQuit and a declined second chance sends levelFail_retry;
            // both carry the one-based level number and attempts + 1.
            string eventName = didJustQuit ? "iam.game.levelQuit" : "iam.game.levelFail_retry";

            Sony.IAM.Request(eventName, new Dictionary<string, string>() {
                { "levelNumber", (levelIndex + 1).ToString() },
                { "amount", (SaveService.playerData.currentLevelAttempts + 1).ToString() }
            },
                             delegate (bool didShow) {
                                 popupService.OpenAndCloseOthers(losePopup);
                             },
                             null);

            if (isMinimapLevel) {
                LannodexMinimapEventService.Instance.RecordLevelLoss();
            }
        }

        /// <summary>
        /// Leaves for the world map and closes level tracking as either a quit or a loss.
        /// </summary>
        void OnLosePopupQuitClicked()
        {
            CloseLosePopup();
            GoToWorldMap();
            UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUITTED : LevelOutcome.LOST);
        }

        /// <summary>
        /// Minimap levels return to the minimap scene. Other levels replay only while a heart is
        /// left; with none, the no-hearts popup opens and tracking is not finished here.
        /// </summary>
        void OnLosePopupReplayClicked()
        {
            CloseLosePopup();

            if (isMinimapLevel) {
                GoToLannodexMiniMapScene();
                UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUITTED : LevelOutcome.LOST, true);
            } else {
                if (heartService.heartsRemaining > 0) {
                    Replay();
                    UserLevelStats.FinishTracking(didJustQuit ? LevelOutcome.QUITTED : LevelOutcome.LOST, true);
                } else {
                    OpenNoHeartsPopup();
                }
            }
        }

        void CloseLosePopup()
        {
            ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("LosePopup");
            popup.ConfirmEvent -= OnLosePopupReplayClicked;
            popup.CancelEvent -= OnLosePopupQuitClicked;

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Adds every booster the shooter recorded as used back to the saved inventory, and saves
        /// with sync only when at least one was returned. DeductRefundedBoosters removes the same
        /// amounts.
        /// </summary>
        protected virtual void RefundBoosters()
        {
            LannodexBubbleShooter shooter = bubbleShooter as LannodexBubbleShooter;
            if (shooter == null)
            {
                return;
            }

            bool saveNeeded = false;
            foreach(KeyValuePair<BoosterType, int> item in shooter.UsedBoosters)
            {
                saveNeeded = true;
                SaveService.playerData.boosterInventory.Add(item.Key, item.Value);
            }

            if (saveNeeded)
            {
                SaveService.Save(shouldSync: true);
            }
        }

        void DeductRefundedBoosters()
        {
            LannodexBubbleShooter shooter = bubbleShooter as LannodexBubbleShooter;
            if (shooter == null)
            {
                return;
            }

            bool saveNeeded = false;
            foreach (KeyValuePair<BoosterType, int> item in shooter.UsedBoosters)
            {
                saveNeeded = true;
                SaveService.playerData.boosterInventory.Remove(item.Key, item.Value);
            }

            if (saveNeeded)
            {
                SaveService.Save(shouldSync: true);
            }
        }

        /// <summary>
        /// Escape opens the pause popup only when no popup is transitioning, no scene is loading,
        /// and the HUD exists and is on.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (Input.GetKeyUp (KeyCode.Escape)
                && !popupService.isTransitioning
                && !QuameVio.BubbleShooter.LoadingScreen.isLoading
                && gameplayHud != null
                && gameplayHud.isOn)
            {
                Pause();
            }
        }

        /// <summary>
        /// Quit, focus loss and system pause all go through ApplicationPause. Losing focus counts
        /// as pausing, so one backgrounding can arrive twice, and didDeductLife keeps the heart
        /// charge to one.
        /// </summary>
        void OnApplicationQuit()
        {
            ApplicationPause(true);
        }

        void OnApplicationFocus(bool hasFocus)
        {
			ApplicationPause(!hasFocus);
        }

        void OnApplicationPause(bool paused)
        {
            ApplicationPause(paused);
        }

        /// <summary>
        /// On pause, it charges one heart and refunds pre-level boosters if no bubble was shot; on
        /// resume, it undoes both. It does nothing without a shooter, after a win, after a final
        /// loss, or for a -1 level. It saves in every other case.
        /// </summary>
        protected virtual void ApplicationPause(bool paused)
        {
            if(!bubbleShooter)
            {
                return;
            }

            // The bubbles-popped quest is triggered on every pause with a shooter, even after a
            // win or a final loss, because this runs before those checks.
            if(paused) {
                mivilinShooter.TriggerNewBubblesPoppedQuest();
            }

            if (bubbleShooter.IsGameWon()) {
                return;
            }

            if (didTriggerGameLossPopup) {
                return;
            }

            if(levelIndex == -1)
			{
				return;
			}

            if (paused)
            {
                Pause();

                // A heart is charged only when one remains and none was taken yet, so repeated
                // pause signals take at most one heart.
                if (heartService != null && heartService.heartsRemaining > 0 && !didDeductLife)
                {
                    //remove heart
                    if (!heartService.isUnlimitedHeartsActive)
                    {
                        bool heartWasLost = heartService.RemoveHeart();

                        if (!heartWasLost)
                        {
                            LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
                        }
                    }

                    // Set even with unlimited hearts or when RemoveHeart reports no heart was lost,
                    // so resuming still takes the refunded boosters back and adds a heart back.
                    didDeductLife = true;

                    // A null last shot means play has not begun, so the pre-level boosters go back
                    // to the inventory.
                    if (bubbleShooter.BubbleLauncher.lastBubbleShot == null) {
                        RefundBoosters();
                    }


                    if (isMinimapLevel) {
                        LannodexMinimapEventService.Instance.RecordLevelLoss();
                    }
                }
            }
            else
            {
                //add back the heart, if we took it away
                if (didDeductLife)
                {
                    // Gives the heart back unless hearts are unlimited, then clears the flag and
                    // resets the minimap win status. It takes back the refunded boosters under the
                    // same no-shot test used on pause.
                    if (!heartService.isUnlimitedHeartsActive)
                    {
                        heartService.AddHeart();
                    }
                    didDeductLife = false;

                    if (isMinimapLevel) {
                        LannodexMinimapEventService.Instance.ResetLevelWinStatus();
                    }

                    if (bubbleShooter.BubbleLauncher.lastBubbleShot == null)
                    {
                        DeductRefundedBoosters();
                    }
                }
            }

            // Every pass that gets past the early returns saves without sync, including a resume
            // that had nothing to undo.
            SaveService.Save(false);
        }

        protected override void Pause()
        {
            OpenPausePopup();
        }

        /// <summary>
        /// Does not open while another popup is shown, while a transition runs, or before the first
        /// turn (TurnCount 0). Otherwise it pauses the shooter and opens the popup with the current
        /// sound settings, rewiring its four handlers without duplicates.
        /// </summary>
        void OpenPausePopup()
        {
            if ((popupService.activePopup != null && popupService.activePopup.isOn) || popupService.isTransitioning)
            {
                return;
            }

            if (bubbleShooter.TurnCount == 0)
            {
                return;
            }

            bubbleShooter.Pause();

            PausePopup popup = popupService.GetPopup<PausePopup>("PausePopup");
            popup.levelIndex = levelIndex;
            popup.SetSfxToggleValue(AudioManager.instance.sfxVolume > 0);
            popup.SetBgmToggleValue(AudioManager.instance.bgmVolume > 0);
            popup.SfxToggleEvent -= OnPausePopupSfxToggled;
            popup.BgmToggleEvent -= OnPausePopupBgmToggled;
            popup.QuitEvent -= OnPausePopupQuitClicked;
            popup.CloseEvent -= OnPausePopupCloseClicked;

            popup.SfxToggleEvent += OnPausePopupSfxToggled;
            popup.BgmToggleEvent += OnPausePopupBgmToggled;
            popup.QuitEvent += OnPausePopupQuitClicked;
            popup.CloseEvent += OnPausePopupCloseClicked;

            popupService.OpenAndCloseOthers(popup);
        }

        void OnPausePopupCloseClicked()
        {
            ClosePausePopup();
        }

        /// <summary>
        /// Each toggle maps to full volume or silence, with nothing in between.
        /// </summary>
        void OnPausePopupSfxToggled(bool isOn)
        {
            AudioManager.instance.SetSoundEffectsVolume(isOn ? 1f : 0);
        }

        void OnPausePopupBgmToggled(bool isOn)
        {
            AudioManager.instance.SetBackgroundMusicVolume(isOn ? 1f : 0);
        }

        /// <summary>
        /// Before the first shot, quitting refunds boosters and leaves with no heart lost and no
        /// warning; after it, the quit warning opens.
        /// </summary>
        void OnPausePopupQuitClicked()
        {
            ClosePausePopup();

            bool gameNotStarted = bubbleShooter.BubbleLauncher.lastBubbleShot == null;
            if (gameNotStarted)
            {
                RefundBoosters();
                GoToWorldMap();
            }
            else
            {
                OpenQuitConfirmationPopup();
            }
        }

        /// <summary>
        /// Turns bubble swapping and shooting back on, resumes the shooter, then closes the popup.
        /// </summary>
        void ClosePausePopup()
        {
            PausePopup popup = popupService.GetPopup<PausePopup>("PausePopup");
            popup.SfxToggleEvent -= OnPausePopupSfxToggled;
            popup.BgmToggleEvent -= OnPausePopupBgmToggled;
            popup.QuitEvent -= OnPausePopupQuitClicked;
            popup.CloseEvent -= OnPausePopupCloseClicked;

            bubbleShooter.BubbleQueue.swappingEnabled = true;
            bubbleShooter.BubbleLauncher.shootingEnabled = true;
            bubbleShooter.Resume();

            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Victory popups are chained in a fixed order. Each closing handler calls this method
        /// again, and the m_hasShown flags skip the steps already done. The order is boss beaten,
        /// then minimap (which ends the chain by loading the minimap scene), then seasonal
        /// progress, then the timed quest (a won level counts one), then streak, then the endless
        /// leaderboard or the mission tally.
        /// </summary>
        void OpenNextVictoryPopup() {

            // The boss step runs once per win. The minimap step has no flag, because opening it
            // leads to a scene load.
            bool isBossGame = m_levelData.GameMode == GameMode.BossOnly.ToString()
                              || m_levelData.GameMode == GameMode.BossWithNpc.ToString();

            //Boss first
            if (isBossGame && !m_hasShownBossBeatenPopup) {
                m_hasShownBossBeatenPopup = true;

                OpenBossBeatenPopup();
                return;
            }

            //Minimap
            if (isMinimapLevel) {
                OpenMinimapEventWinPopup();
                return;
            }

            //seasonal event
            ActiveSeasonalEvent seasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
            // The seasonal step depends only on a current state object being returned, not on
            // whether the event is marked in progress.
            bool seasonalEventPopupWillOpen = seasonalEvent != null;
            if (seasonalEventPopupWillOpen && !m_hasShownLevelsChallengeVictoryPopup) {
                m_hasShownLevelsChallengeVictoryPopup = true;

                OpenSeasonalEventProgressPopup(seasonalEvent);
                return;
            }

            //timed quest
            PapaQuestService papaQuestService = PapaQuestService.instance;
            // Endless levels never count toward the timed quest.
            if (papaQuestService != null && !isInfinityLevel && !m_hasShownPapaQuestPopup && papaQuestService.missionIsInProgress) {
                m_hasShownPapaQuestPopup = true;

                OpenPapaQuestProgressPopup(papaQuestService);
                return;
            }

            //streak event
            if (StreakEventsManager.GetActiveEvent().HasValue && !m_hasShownStreakEventPopup) {
                m_hasShownStreakEventPopup = true;

                OpenStreakEventPopup();
                return;
            }

            //infinity mode
            if (isInfinityLevel) {
                OpenHeftysLeaderboardPopup();
                return;
            }

            //normal level
            OpenMissionTallyScreen();
        }
    }
}
