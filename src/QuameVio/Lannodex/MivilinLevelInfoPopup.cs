/*
 * Fills the pre-level information popup from the level's data and mission items, and on intro can
 * attach a shared rewarded-video button that grants a random booster. UpdateLevelInfoPopupData
 * sets the streak crown and character images, and picks the mode title and subtext by comparing
 * the level's game-mode string with GameMode names. It then either returns early for the infinity
 * or minimap variants or fills up to two mission rows from the item array. The lifecycle overrides
 * pair up: OnIntroStart subscribes to the video's finish event and attaches the button, and
 * OnOutroStart unsubscribes and detaches it. OnOutroEnd undoes the crown's gray material and click
 * listener that the update may have added. The video attachment is looked up in the scene on first
 * use and kept once found.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using QuameVio.ToolTips;
using UnityEngine.SceneManagement;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using Sony;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Child class of the LevelInfoPopup. Takes care of the mivilin specific changes to the level info
    /// popup.
    /// </summary>
    public class MivilinLevelInfoPopup : LevelInfoPopup
    {
        [SerializeField] private Text m_gameModeTitleText;
        [SerializeField] private Text m_gameModeSubText;
        [SerializeField] private LevelInfoBoosterHud m_boosterHud;
        [SerializeField] private GameObject m_mission1Object;
        [SerializeField] private GameObject m_mission2Object;
        [SerializeField] private Image m_missionItemImage1;
        [SerializeField] private Text m_missionItemProgress1;
        [SerializeField] private Image m_missionItemImage2;
        [SerializeField] private Text m_missionItemProgress2;
        /// <summary>
        /// Supplies the streak crown sprite, the mission item icons and the gold box fallback icon.
        /// </summary>
        [SerializeField] private IconDatabase m_iconDatabase;
        /// <summary>
        /// Used for the booster tutorial check that grays the crown, and for the unlock levels that
        /// decide whether the pre-level video is offered and which booster it grants.
        /// </summary>
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        [SerializeField] private GameObject m_clearAllBubblesImage;
        /// <summary>
        /// PickSuperMivilinImage shows at most one of these four character images, because it
        /// compares one id against four different strings. The two boss images after them are only
        /// switched on for boss-only levels and are hidden again in OnOutroStart.
        /// </summary>
        [SerializeField] private Image m_smurfetteImage;
        [SerializeField] private Image m_heftyImage;
        [SerializeField] private Image m_brainyImage;
        [SerializeField] private Image m_clumsyImage;
        [SerializeField] private Image m_azraelImage;
        [SerializeField] private Image m_gargamelImage;
        [SerializeField] private GameObject m_mivilinCollectTitleTextObject;
        [SerializeField] private Text m_debugHeftysChallengeText;
        [SerializeField] private Image m_decorationGiftImage;
        [SerializeField] private GameObject m_blueSwipePaintObject;
        [SerializeField] private GameObject m_minimapImage;
        [SerializeField] private GameObject m_missionGoalParent;
        [SerializeField] private GameObject m_rainbowChestParent;
        [SerializeField] private Image m_streakCrownImage;
        /// <summary>
        /// Applied to the crown while a booster tutorial is due at this level. OnOutroEnd resets
        /// the crown's material to null.
        /// </summary>
        [SerializeField] private Material m_grayMat;
        [SerializeField] private Button m_streakCrownButton;

        private bool m_dirty;

        private CollectNpcAnimController m_mivilinAnim;
        private ItemProgress[] m_items;
        private ILevelData m_levelData;
        /// <summary>
        /// Filled by the rewardedVideoAttachment property after its first successful scene lookup.
        /// </summary>
        private RewardedVideoAttachment m_rewardedVideoAttachment;
        
        /// <summary>
        /// Parent for the shared video button while this popup is shown. OnOutroStart detaches the
        /// button only if it is still a direct child of this transform.
        /// </summary>
        [SerializeField] private Transform videoButtonAttachPoint;

        /// <summary>
        /// The lifecycle overrides below read the booster HUD through this property to refresh
        /// counts. Only the start hooks check it for null.
        /// </summary>
        public LevelInfoBoosterHud boosters
        {
            get
            {
                return m_boosterHud;
            }
        }

        /// <summary>
        /// Updates all the info on the level info popup
        /// </summary>
        public void UpdateLevelInfoPopupData(ItemProgress[] items, ILevelData lData, int streakLevel, bool isInfinityMode = false, bool isMinimapLevel = false)
        {
            // levelIndex is inherited from the base popup and is read here and in later checks, so
            // it should already refer to the level being shown when this is called.
            var showFtue = FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase,
                levelIndex);
                
                
            // show / hide crown image if this is a max streak level
            if (streakLevel > 0 && !isMinimapLevel)
            {
                // The crown is shown for any positive streak, and its sprite is chosen by the icon
                // database from the streak level.
                m_streakCrownImage.gameObject.SetActive(true);
                m_streakCrownImage.sprite = m_iconDatabase.GetIconForStreak(streakLevel);
                
                // While a super or booster tutorial is due at this level, the crown is grayed and
                // clicking it opens the tutorial tooltip. OnOutroEnd removes both the material and
                // the listener.
                if (showFtue)
                {
                    m_streakCrownImage.material = m_grayMat;
                    
                    if (m_streakCrownButton)
                    {
                        m_streakCrownButton.onClick.AddListener(HandleStreakCrownClicked);
                    }
                }
            }
            else
            {
                // Minimap levels never show the crown, even with a positive streak.
                m_streakCrownImage.gameObject.SetActive(false);
            }

            // The mode is a string compared against enum names. A mode matching none of the three
            // branches leaves the title text, subtext and all-bubbles image as they were from an
            // earlier call.
            string gameMode = lData.GameMode;
            bool isBossLevel = false;

            // The character images are chosen before any mode checks, so they are also set for the
            // infinity and minimap early returns.
            PickSuperMivilinImage(lData);

            // Resets the variant-specific objects to the standard layout on every call. The
            // minimap branch below flips the paint and minimap objects back.
            m_minimapImage.SetActive(false);
            m_blueSwipePaintObject.SetActive(true);
            m_mivilinCollectTitleTextObject.SetActive(false);
            m_decorationGiftImage.gameObject.SetActive(false);
            m_debugHeftysChallengeText.gameObject.SetActive(false);

            if (gameMode == GameMode.PopBubbles.ToString())
            {
                m_gameModeSubText.text = Localization.GetText("Clear_All_Bubbles_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Clear_All_Bubbles_Title");
                m_clearAllBubblesImage.SetActive(true);
            }
            else if (gameMode == GameMode.RescueMivilin.ToString())
            {
                m_gameModeSubText.text = Localization.GetText("Collect_Items_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Collect_Items_Title");
                m_clearAllBubblesImage.SetActive(false);
            }
            else if (gameMode == GameMode.BossWithNpc.ToString() || gameMode == GameMode.BossOnly.ToString())
            {
                // Recorded so that a mivilin target found later does not blank the boss title and
                // subtext.
                isBossLevel = true;
                m_gameModeSubText.text = Localization.GetText("Boss_Mode_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Boss_Mode_Title");
                m_clearAllBubblesImage.SetActive(false);
            }

            // Infinity mode returns before the mission rows are filled and before the goal and
            // chest parents are set at the end. Those objects keep whatever state they had before.
            if (isInfinityMode)
            {
                m_mission1Object.SetActive(false);
                m_mission2Object.SetActive(false);
                UpdateLevelHeaderText(Localization.GetText("HeftysChallenge"));
                return;
            }
            else if (isMinimapLevel)
            {
                m_blueSwipePaintObject.SetActive(false);
                m_minimapImage.SetActive(true);
                m_clearAllBubblesImage.SetActive(false);
                m_mission1Object.SetActive(false);
                m_mission2Object.SetActive(false);

                // Example: with numberOfLevels 5 and a progress of 4, levelsLeft is 1 and the
                // singular header is used. With a progress of 2, levelsLeft is 3 and is formatted
                // into the plural text.
                int levelsLeft = QuameVio.MinimapEvent.MinimapEventManager.numberOfLevels - LannodexMinimapEventService.Instance.GetCurrentEventProgress();
                string header = string.Empty;
                if (levelsLeft == 1)
                {
                    header = Localization.GetText("Minimap_PreLevelPopup_1LevelLeft_Header");
                }
                else
                {
                    try
                    {
                        // A localized string whose placeholders do not fit throws FormatException
                        // here. That error is logged and the header stays empty instead of the
                        // exception escaping the popup update.
                        header = string.Format(Localization.GetText("Minimap_PreLevelPopup_Header"), levelsLeft);
                    }
                    catch (System.FormatException ex)
                    {
                        LogIt.Error(this, "Format exception : " + ex.ToString());
                    }
                }

                UpdateLevelHeaderText(header);

                QuameVio.MinimapEvent.MinimapEventData eData = QuameVio.MinimapEvent.MinimapEventManager.Instance.GetActiveEvent();
                // Without an active event the header is kept, but the subtext stays as the mode
                // branch above set it.
                if(eData == null)
                {
                    LogIt.Error(this, "null eData");
                    return;
                }
                m_gameModeSubText.text = Localization.GetText(eData.eventPreLevelBlurb_id);
                return;
            }
            // Only the first two entries of items are read and any further entries are ignored. A
            // null array, a missing entry or an empty stringId hides that row.
            if (items != null && items.Length >= 1)
            {
                if (!string.IsNullOrEmpty(items[0].stringId))
                {
                    bool isItMivilin = false;

                    m_mission1Object.SetActive(true);
                    string itemPath = "MissionItemSprites/" + items[0].stringId;
                    // Resources.Load returns null when no sprite exists at this path, and that
                    // null is what triggers the gold box and mivilin fallbacks below.
                    Sprite itemSprite = Resources.Load<Sprite>(itemPath);
                    // A missing sprite with no gold box name is treated as a mivilin or character
                    // target. The generic collect title replaces the mode text, except on boss
                    // levels.
                    if (itemSprite == null)
                    {
                        // The id is upper-cased before the search, so any casing of the gold box
                        // name matches.
                        if (items[0].stringId.ToUpper().Contains("GOLDBOX"))
                        {
                            LogIt.Tom("Finding Gold box icon", null);
                            itemSprite = m_iconDatabase.GetIcon("goldBox");
                        }
                        else
                        {
                            LogIt.Warn("MivilinLevelInfoPopup : Received a null sprite at " + itemPath + " . Loading a temp icon for now.");
                            isItMivilin = true;
                            if (!isBossLevel)
                            {
                                LogIt.Warn("***** Sam ***** Currently changed to just say collect since we don't have text for each smecial character(animals).");
                                m_gameModeSubText.text = string.Empty;
                                m_gameModeTitleText.text = string.Empty;
                                m_mivilinCollectTitleTextObject.SetActive(true);
                            }
                            // Because isItMivilin is passed on, ShowFirstMainProgressBar leaves
                            // this placeholder sprite and the row's count text untouched.
                            itemSprite = Resources.Load<Sprite>("MissionItemSprites/Unknown");
                        }
                    }
                    m_missionItemImage1.sprite = itemSprite;

                    // For non-mivilin items, this overwrites the sprite just loaded with the icon
                    // database entry.
                    ShowFirstMainProgressBar(items[0], isItMivilin);
                }
                else
                {
                    m_mission1Object.SetActive(false);
                }
            }
            else
            {
                m_mission1Object.SetActive(false);
            }
            // The second row has no gold box or mivilin fallback. A missing Resources sprite is
            // assigned as null and then replaced by the icon database entry in
            // ShowSecondMainProgressBar.
            if (items != null && items.Length >= 2)
            {
                if (!string.IsNullOrEmpty(items[1].stringId))
                {
                    m_mission2Object.SetActive(true);
                    string itemPath = "MissionItemSprites/" + items[1].stringId;
                    Sprite itemSprite = Resources.Load<Sprite>(itemPath);
                    m_missionItemImage2.sprite = itemSprite;

                    ShowSecondMainProgressBar(items[1]);
                }
                else
                {
                    m_mission2Object.SetActive(false);
                }
            }
            else
            {
                m_mission2Object.SetActive(false);
            }

            if (items == null) // null items is a special case for boss mode only levels
            {
                if (gameMode == GameMode.BossOnly.ToString())
                {
                    // On boss-only levels the boss image is picked by the mission-level check.
                    // These images stay active until OnOutroStart hides them, because nothing here
                    // turns them off.
                    if (!LevelMetaDatabase.IsMissionLevel(levelIndex))
                    {
                        if (m_azraelImage)
                        {
                            m_azraelImage.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (m_gargamelImage)
                        {
                            m_gargamelImage.gameObject.SetActive(true);
                        }
                    }
                }
            }

            // Both calls use the same mission-level check, so exactly one of the mission goal and
            // the rainbow chest is shown.
            m_missionGoalParent.SetActive(!LevelMetaDatabase.IsMissionLevel(levelIndex));
            m_rainbowChestParent.SetActive(LevelMetaDatabase.IsMissionLevel(levelIndex));
        }

        #region Handler Methods

        /// <summary>
        /// Opens a specific tooltip text for the streaks if the player clicks on the crown (while tutorial is in effect)
        /// </summary>
        private void HandleStreakCrownClicked()
        {
            // open a tooltip here
            ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
            // A missing tooltip or text component is logged and the click does nothing.
            if(textTip == null || textTip.toolTipText == null)
            {
                LogIt.Error(this, "null textTip or toolTipText");
                return;
            }
            // The shared tooltip's text id is overwritten before opening, so it shows the tutorial
            // streak text regardless of what it held before.
            textTip.toolTipText.id = "ToolTip_Streak_DIsabled_Tutorial";
            ToolTipService.instance.OpenAt(textTip, m_streakCrownButton.transform.position);
        }

        #endregion

        #region Wrapper Methods

        /// <summary>
        /// Helper method to pick the appropriate images for the lefthand item depiction. if we don't have one
        /// then this method logs an error if they can't find the appropriate image
        /// </summary>
        /// <param name="lData"></param>
        private void PickSuperMivilinImage(ILevelData lData)
        {
            // Each image is toggled by an exact, case-sensitive string match. An id matching none
            // of them, including a null id, leaves all four hidden and logs an error.
            string superMivilinId = LannodexLevelData.GetSuperMivilinId(lData);

            m_brainyImage.gameObject.SetActive(superMivilinId == "BrainyMivilin");
            m_clumsyImage.gameObject.SetActive(superMivilinId == "ClumsyMivilin");
            m_smurfetteImage.gameObject.SetActive(superMivilinId == "Smurfette");
            m_heftyImage.gameObject.SetActive(superMivilinId == "HeftyMivilin");

            if(!m_brainyImage.gameObject.activeSelf && !m_clumsyImage.gameObject.activeSelf && 
                !m_smurfetteImage.gameObject.activeSelf && !m_heftyImage.gameObject.activeSelf)
            {
                LogIt.Error("MivilinLevelInfoPopup", "Could not find a super mivilin image for " + superMivilinId);
            }
        }

        /// <summary>
        /// For a mivilin target neither the count nor the sprite is set here, so the row keeps its
        /// earlier count text and the placeholder sprite.
        /// </summary>
        private void ShowFirstMainProgressBar(ItemProgress ip, bool isItAMivilin = false)
        {
            if (!isItAMivilin)
            {
                // Shows the target quantity with an x prefix, for example a totalQuantity of 12
                // displays x12.
                m_missionItemProgress1.text = "x" + ip.totalQuantity;
                m_missionItemImage1.sprite = m_iconDatabase.GetIcon(ip.stringId);
            }
        }

        /// <summary>
        /// Unlike the first row, this always overwrites both the sprite and the count.
        /// </summary>
        private void ShowSecondMainProgressBar(ItemProgress ip)
        {
            m_missionItemProgress2.text = "x" + ip.totalQuantity;
            m_missionItemImage2.sprite = m_iconDatabase.GetIcon(ip.stringId);
        }
        
        protected override void OnBackButton()
        {
            // Back presses are ignored while the loading screen is up.
            if(LoadingScreen.isLoading)
            {
                return;
            }
            base.OnBackButton();
        }

        protected override void OnIntroEnd()
        {
            // Booster counts are refreshed again once the intro has finished.
            boosters.UpdateInventoryCount();
            
            base.OnIntroEnd();
        }

        protected override void OnIntroStart() {
            if(boosters == null) {
                LogIt.Error(this, "null boosters");
            } else {
                // Counts are refreshed before the HUD's remembered toggles are consumed on each
                // intro.
                boosters.UpdateInventoryCount();
                boosters.ConsumeRememberedToggles();
            }
            
            // The base intro runs before the ad logic, so every early return below still leaves
            // the intro started.
            base.OnIntroStart();

            // Special logic for prelevel rewarded ad
			if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.PRERANDOMBOOSTER)==false)
				return;
			
			// The video button is only offered in the gameplay scene while the game constant is 0,
			// and only after the placement reported ready above.
			var activeScene = SceneManager.GetActiveScene();
            bool isInGame = activeScene.name == "LannodexGameplay";
			//don't perform logic on ftue levels
			if (isInGame && GameConstants.GetInt("PRELEVEL_REWARDED_AD_TOGGLE") == 0) {
				// levelIndex+1 is the level number, so each check matches the level right after a
				// booster's required level. For example, a booster requiring level 8 blocks the ad
				// on level 9, where levelIndex is 8.
				if (levelIndex+1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.StarShower)+1 ||
					levelIndex+1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFill)+1 ||
					levelIndex+1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.MoreBubbles)+1) {
					LogIt.Log(this,"We're on a booster FTUE level, so skipping rewarded ad placement.");
					return; 
				}
				// The video rewards one of these three boosters, so it is not offered before one unlocks.
				if (m_boosterDatabase.BoosterIsLocked(BoosterType.StarShower, levelIndex) && m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFill, levelIndex) &&
					m_boosterDatabase.BoosterIsLocked(BoosterType.MoreBubbles, levelIndex)) {
					return;
				}
				// With no attachment in the scene, the missing button is logged and nothing is
				// attached.
				if(rewardedVideoAttachment == null) {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                    return;
                }
				// Removing before adding keeps a single subscription when the intro runs again on
				// the same cached attachment.
				rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
				rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;
				// Reparents the shared button under this popup with the random booster reward
				// name, for the placement checked above.
				rewardedVideoAttachment.Attach(videoButtonAttachPoint, Sony.AdLocation.PRERANDOMBOOSTER, "randomBooster");
			}
        }

        private void HandleRewardedVideoWatched(bool didCompleteVideo) {
			// Only a completed video grants a booster; an unfinished one does nothing.
			if (didCompleteVideo) {
				BoosterType booster = BoosterType.None;
				// Example: on levelIndex 9 the level number is 10. A drawn booster whose required
				// level is 10 or higher is redrawn, while one requiring 9 or -1 is accepted.
				var currentLevelNumber = levelIndex + 1;
				bool isBoosterValid = false;
				// The loop repeats until it draws a booster that is already unlocked, or one whose
				// required level is -1. The video is offered only once one of the three is.
				while (!isBoosterValid) {
					BoosterType[] possibleBoosters = new BoosterType[3]
                    {
						BoosterType.StarShower,
						BoosterType.SuperFill,
						BoosterType.MoreBubbles
					};
					// Random.Range with integer bounds excludes the upper bound, so the index is
					// 0, 1 or 2.
					booster = possibleBoosters[UnityEngine.Random.Range(0,possibleBoosters.Length)];
					var boosterUnlockLevelNumber = m_boosterDatabase.GetRequiredLevelToComplete(booster);
					//if the booster has a later unlock, we fail the condition
					if (boosterUnlockLevelNumber >= currentLevelNumber && boosterUnlockLevelNumber != -1) {
						//try again
					} else {
						isBoosterValid = true;
					}
				}

				//might be risky if the game doesn't have the rewardedVideoAttachment.
				GameObject.FindObjectOfType<LannodexActualGame>().HandleRandomBoosterAwarded(booster);
			}
        }

        protected override void OnOutroEnd()
        {
            boosters.UpdateInventoryCount();
            // Undoes the tutorial styling and click listener from UpdateLevelInfoPopupData, so the
            // next showing starts from a plain crown.
            if (m_streakCrownImage)
            {
                m_streakCrownImage.material = null;
            }
            if (m_streakCrownButton)
            {
                m_streakCrownButton.onClick.RemoveListener(HandleStreakCrownClicked);
            }

            base.OnOutroEnd();
        }

        protected override void OnOutroStart() {
            #region Rewarded Video Attachment Cleanup
            if(rewardedVideoAttachment == null) {
                LogIt.Error(this, "OnOutroStart has a null rewardedVideoAttachment");
            } else {
                // Unsubscribing here means a video that finishes after the popup starts closing
                // grants nothing through this popup.
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;

                // The button is detached only while it is still under this popup's attach point.
                // If a watch press already moved it back to its default parent, it is left there.
                if(rewardedVideoAttachment.transform.parent == videoButtonAttachPoint) {
                    rewardedVideoAttachment.Detach();
                }
            }
            #endregion

            if (boosters == null) {
                LogIt.Error(this, "OnOutroStart experienced a null boosters");
            } else {
                boosters.UpdateInventoryCount();
            }
			
            // The boss images are hidden here because UpdateLevelInfoPopupData only ever turns
            // them on.
            if(m_azraelImage)
            {
                m_azraelImage.gameObject.SetActive(false);
            }
            if (m_gargamelImage)
            {
                m_gargamelImage.gameObject.SetActive(false);
            }

            base.OnOutroStart();
        }

        private RewardedVideoAttachment rewardedVideoAttachment {
            get {
                // While no attachment exists in the scene this returns null, and the scene search
                // repeats on the next access.
                if (m_rewardedVideoAttachment == null) {
                    m_rewardedVideoAttachment = GameObject.FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        #endregion
    }
}
