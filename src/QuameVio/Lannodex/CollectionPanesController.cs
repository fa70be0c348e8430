/*
 * Drives a sliding collection pane with four tabs (mission, lannodex, decorations, locations),
 * shows one tab view at a time and counts the unseen items behind each tab badge. Tab clicks go
 * through SwitchOrOpenPane, which opens the pane through an animator bool, swaps the visible view
 * and remembers it in m_lastOpenedTab. Closing waits for the animator to reach its idle-out state
 * before hiding that view, and each hide recounts badges with InitBadges. Views get view models
 * carrying callbacks into this class, so placing an item from a pane closes it and runs
 * TweenAnimToPlacemat, which flies the item's animation to the nearest free placemat tile and
 * records it there. A completed pinned quest opens a reward popup whose done event grants the
 * reward, completes the quest and saves.
 */
using Newtonsoft.Json.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Popups;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class CollectionPanesController : MonoBehaviour
	{
		[SerializeField] private Button m_lannodexTabButton = null;
		[SerializeField] private LannodexPaneView m_lannodexPaneView = null;

		[SerializeField] private Button m_decorationsTabButton = null;
		[SerializeField] private DecorationsPaneView m_decorationsPaneView = null;

		[SerializeField] private Button m_locationsTabButton = null;
		[SerializeField] private LocationsPaneView m_locationsPaneView = null;

		[SerializeField] private Button m_missionTabButton = null;
		[SerializeField] private MissionPaneView m_missionPaneView = null;
		/// <summary>
		/// Missions badge object; RefreshMissionsBadge decides whether it is shown.
		/// </summary>
		[SerializeField] private GameObject m_pinnedQuestBadge = null;

		[SerializeField] private Animator m_paneAnimator = null;
		[SerializeField] private Button m_closeButton = null;
		[SerializeField] private Button m_closeScrimButton = null;
		[SerializeField] private CollectionHudManager m_collectionHudManager = null;

		[SerializeField] private GameObject m_lannodexTabBadge = null;
		[SerializeField] private Text m_lannodexBadgeValue = null;
		[SerializeField] private GameObject m_decorationsTabBadge = null;
		[SerializeField] private Text m_decorationBadgeValue = null;
		[SerializeField] private GameObject m_locationsTabBadge = null;
		[SerializeField] private Text m_locationBadgeValue = null;

		[SerializeField] private GameObject m_FTUEPurchase_DecorationObject = null;
		[SerializeField] private Button m_FTUEPurchase_DecorationButton = null;

		[SerializeField] private AudioClip m_npcDropSFX = null;

		/// <summary>
		/// Full-path hashes compared with the animator's fullPathHash, so they must match the base
		/// layer's state names exactly; the slide states feed IsPaneTransitioning and IdleOut ends
		/// WaitForPaneClose.
		/// </summary>
		private static readonly int IdleInState  = Animator.StringToHash("Base Layer.IdleIn");
		private static readonly int IdleOutState  = Animator.StringToHash("Base Layer.IdleOut");
		private static readonly int SlideInState = Animator.StringToHash("Base Layer.SlideIn");
		private static readonly int SlideOutState = Animator.StringToHash("Base Layer.SlideOut");

		/// <summary>
		/// Animator bool that drives the slide; OpenPane sets it true and ClosePane sets it false.
		/// </summary>
		private const string PANESLIDINGKEY = "SlideIn";

		/// <summary>
		/// Length in seconds of the scale and move tween in TweenAnimToPlacemat.
		/// </summary>
		private const float NpcPlacementAnimTime = 1.25f;

		[SerializeField] private GameObject m_decorationTabLockedObject;

		/// <summary>
		/// Found on the first locations-pane show and reused after that.
		/// </summary>
		private PlayMakerFSM m_collectionFsm;

		public event Action DecorationsPaneLoadedEvent;

		/// <summary>
		/// Lets only one TweenAnimToPlacemat run at a time; every exit path of that coroutine
		/// clears it.
		/// </summary>
		private bool m_isNpcBeingPlaced = false;

		/// <summary>
		/// Reward computed when the pinned quest popup opens and kept until its done event grants
		/// it.
		/// </summary>
		private RewardData m_pinnedQuestReward;

		private enum Tabs
		{
			MISSION,
			LANNODEX,
			DECORATION,
			LOCATION,
			NONE
		}
		/// <summary>
		/// NONE means no tab view is shown; it is reset to NONE only after the close animation has
		/// finished.
		/// </summary>
		private Tabs m_lastOpenedTab = Tabs.NONE;

		public CollectionPanesController()
		{
			this.LannodexBadgeCount = 0;
			this.DecorationsBadgeCount = 0;
		}

		/// <summary>
		/// Changes as soon as the slide bool is set, not when the animation finishes.
		/// </summary>
		public bool IsPaneOpen { get; private set; }
		/// <summary>
		/// True while the animator's base layer is in SlideIn or SlideOut; tab clicks are dropped
		/// during that time.
		/// </summary>
		private bool IsPaneTransitioning
		{
			get
			{
				AnimatorStateInfo currentBaseState = m_paneAnimator.GetCurrentAnimatorStateInfo(0);
				return currentBaseState.fullPathHash == SlideInState || currentBaseState.fullPathHash == SlideOutState;
			}
		}
		/// <summary>
		/// Read by the next locations-pane show, which then clears it.
		/// </summary>
		public bool ShouldShowLocationFTUE { private get; set; }

		private int LannodexBadgeCount { get; set; }
		private int DecorationsBadgeCount { get; set; }
		private int LocationsBadgeCount { get; set; }

		public bool OverrideShopFtueBool { private get; set; }

		public bool IsInShopFTUE { get; set; }

		/// <summary>
		/// Unlocked once saved data records the shop FTUE popup as shown, or while
		/// OverrideShopFtueBool is set.
		/// </summary>
		private bool IsDecorationTabUnlocked
		{
			get
			{
				return LannodexSaveService.Instance.playerData.shopFTUEPopupShown || this.OverrideShopFtueBool;
			}
		}
		public Transform GetTransformOfLannodexTab()
		{
			return this.m_lannodexTabButton.transform;
		}

		public Transform GetTransformOfMissionTab()
		{
			return this.m_missionTabButton.transform;
		}

		public Transform GetTransformOfDecorationsTab()
		{
			return this.m_decorationsTabButton.transform;
		}

		public Transform GetTransformOfLocationsTab()
		{
			return this.m_locationsTabButton.transform;
		}

		public GameObject GetGameObjectOfFTUEPurchase_DecorationTab()
		{
			return this.m_FTUEPurchase_DecorationObject;
		}

		public Button GetButtonOfFTUEPurchase_DecorationTab()
		{
			return this.m_FTUEPurchase_DecorationButton;
		}

		public DecorationsPaneView GetPaneOfFTUEPurchase_DecorationTab()
		{
			return this.m_decorationsPaneView;
		}

		private void OnEnable()
		{
			// Each subscription here is undone in OnDisable with the same handler, so repeated
			// enable and disable cycles do not add duplicate listeners.
			QuestManager.RefreshEvent += OnNewQuest;

			if (this.m_lannodexTabButton)
			{
				this.m_lannodexTabButton.onClick.AddListener(this.HandleLannodexTabClick);
			}

			if (this.m_decorationsTabButton)
			{
				this.m_decorationsTabButton.onClick.AddListener(this.HandleDecorationsTabClick);
			}

			// The FTUE purchase button shares the decorations tab handler, so it passes the same
			// scroll and unlock checks.
			if (this.m_FTUEPurchase_DecorationButton)
			{
				this.m_FTUEPurchase_DecorationButton.onClick.AddListener(this.HandleDecorationsTabClick);
			}

			if (this.m_locationsTabButton)
			{
				this.m_locationsTabButton.onClick.AddListener(this.HandleLocationsTabClick);
			}

			if (this.m_missionTabButton)
			{
				this.m_missionTabButton.onClick.AddListener(this.HandleMissionTabClick);
			}

			if (this.m_closeButton)
			{
				this.m_closeButton.onClick.AddListener(this.HandleCloseButtonClick);
			}

			if(this.m_closeScrimButton)
			{
				this.m_closeScrimButton.onClick.AddListener(this.HandleCloseButtonClick);
			}

			// Pinned-quest completion clicks from the mission view start the reward flow.
			if (this.m_missionPaneView)
			{
				this.m_missionPaneView.OnPinnedQuestCompleteClicked += HandlePinnedQuestCompleteEvent;
			}
		}

		private void OnDisable()
		{
			QuestManager.RefreshEvent -= OnNewQuest;
			if (this.m_lannodexTabButton)
			{
				this.m_lannodexTabButton.onClick.RemoveListener(this.HandleLannodexTabClick);
			}

			if (this.m_decorationsTabButton)
			{
				this.m_decorationsTabButton.onClick.RemoveListener(this.HandleDecorationsTabClick);
			}

			if (this.m_FTUEPurchase_DecorationButton)
			{
				this.m_FTUEPurchase_DecorationButton.onClick.RemoveListener(this.HandleDecorationsTabClick);
			}

			if (this.m_locationsTabButton)
			{
				this.m_locationsTabButton.onClick.RemoveListener(this.HandleLocationsTabClick);
			}

			if (this.m_missionTabButton)
			{
				this.m_missionTabButton.onClick.RemoveListener(this.HandleMissionTabClick);
			}

			if (this.m_closeButton)
			{
				this.m_closeButton.onClick.RemoveListener(this.HandleCloseButtonClick);
			}

			if (this.m_closeScrimButton)
			{
				this.m_closeScrimButton.onClick.RemoveListener(this.HandleCloseButtonClick);
			}

			if (this.m_missionPaneView)
			{
				this.m_missionPaneView.OnPinnedQuestCompleteClicked -= HandlePinnedQuestCompleteEvent;
			}
		}

		private void Start()
		{
			// Badges are counted once at startup; after that every pane hide recounts them.
			this.InitBadges();
		}

		/// <summary>
		/// Recounts the badges from scratch each time. A mivilin or decoration counts only when its
		/// id is unlocked and not yet in the matching seen inventory.
		/// </summary>
		public void InitBadges()
		{
			// Buyable decoration ids for all unlocked locations are merged into this list without
			// duplicates, so those decorations count as unlocked in the loops below.
			List<string> unlockedNpcs = LannodexSaveService.Instance.playerData.unlockedNPCs;

			List<string> allUnlockedLocationIds = CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(LannodexSaveService.Instance.playerData);
			unlockedNpcs.AddRangeDistinct(MivilinDatabase.Instance.GetBuyableDecorationIds(allUnlockedLocationIds));

			// Copies of the database lists, walked by index.
			List<DecorationData> decs = new List<DecorationData>(MivilinDatabase.Instance.GetAllDecorations());
			List<MivilinData> lannodex = new List<MivilinData>(MivilinDatabase.Instance.GetAllLannodex());

			this.LannodexBadgeCount = 0;
			this.DecorationsBadgeCount = 0;

			// With no unlocked ids the lannodex and decoration counts stay at zero.
			if (unlockedNpcs != null && unlockedNpcs.Count > 0)
			{
				// Example: three lannodex entries, two of them unlocked and one of those two in
				// lannodexSeenInventory, gives a count of 1.
				for (int i = 0; i < lannodex.Count; i++)
				{
					if (!unlockedNpcs.Contains(lannodex[i].id))
					{
						continue;
					}

					if (!LannodexSaveService.Instance.playerData.lannodexSeenInventory.Contains(lannodex[i].id))
					{
						this.LannodexBadgeCount += 1;
					}
				}

				for (int i = 0; i < decs.Count; i++)
				{
					if (!unlockedNpcs.Contains(decs[i].id))
					{
						continue;
					}

					if (!LannodexSaveService.Instance.playerData.decorationsSeenInventory.Contains(decs[i].id))
					{
						this.DecorationsBadgeCount += 1;
					}
				}
			}

			// Locations use a plain difference of counts rather than matching ids: 5 unlocked and
			// 3 seen give 2. The badge appears only when the result is above zero.
			this.LocationsBadgeCount = allUnlockedLocationIds.Count - LannodexSaveService.Instance.playerData.locationsSeenInventory.Count;

			this.RefreshLannodexBadge();
			this.RefreshDecorationsBadge();
			this.RefreshLocationsBadge();
			this.RefreshMissionsBadge();
		}

		private void OpenPane()
		{
			this.m_paneAnimator.SetBool(CollectionPanesController.PANESLIDINGKEY, true);
			this.IsPaneOpen = true;
		}

		/// <summary>
		/// Also reached when a location is picked, when an item placement starts and when a pinned
		/// quest completes.
		/// </summary>
		public void ClosePane()
		{
			this.m_paneAnimator.SetBool(CollectionPanesController.PANESLIDINGKEY, false);
			this.IsPaneOpen = false;

			// The tab view stays visible during the slide-out; the coroutine hides it afterwards.
			this.StartCoroutine(WaitForPaneClose());
		}

		private IEnumerator WaitForPaneClose()
		{
			// Gives the animator a frame to act on the cleared bool before its state is polled.
			yield return new WaitForEndOfFrame();

			bool isInIdleState = false;
			// Polls once per frame until the base layer reaches IdleOut.
			while (!isInIdleState)
			{
				AnimatorStateInfo currentBaseState = m_paneAnimator.GetCurrentAnimatorStateInfo(0);

				if (currentBaseState.fullPathHash == IdleOutState)
				{
					isInIdleState = true;
				}

				yield return null;
			}

			// Hiding the view also recounts every badge.
			HideLastOpenedTab();
			m_lastOpenedTab = Tabs.NONE;
		}

		private void SwitchOrOpenPane(Tabs tab)
		{
			// Clicks during a slide are dropped, not queued.
			if (this.IsPaneTransitioning)
			{
				return;
			}

			// Clicking the tab that is already open toggles the pane closed; m_lastOpenedTab keeps
			// its value until the slide-out ends, and clicks during that slide are dropped by the
			// check above.
			if (this.m_lastOpenedTab == tab)
			{
				this.ClosePane();
				return;
			}

			if (!this.IsPaneOpen)
			{
				this.OpenPane();
			}

			// Hiding first keeps one view active, and each hide runs InitBadges, so the view shown
			// next reads freshly counted badge state.
			this.HideLastOpenedTab();

			// Tabs.NONE matches no case and leaves m_lastOpenedTab unchanged.
			switch (tab)
			{
				case Tabs.MISSION:
					{
						this.m_lastOpenedTab = tab;
						this.ShowMissionPane();
						break;
					}

				case Tabs.LANNODEX:
					{
						this.m_lastOpenedTab = tab;
						this.ShowLannodexPane();
						break;
					}

				case Tabs.DECORATION:
					{
						this.m_lastOpenedTab = tab;
						this.ShowDecorationsPane();
						break;
					}

				case Tabs.LOCATION:
					{
						this.m_lastOpenedTab = tab;
						this.ShowLocationsPane();
						break;
					}
			}
		}

		private void HideLastOpenedTab()
		{
			if (this.m_lastOpenedTab == Tabs.LANNODEX)
			{
				this.HideLannodexPane();
			}
			else if (this.m_lastOpenedTab == Tabs.DECORATION)
			{
				this.HideDecorationsPane();
			}
			else if (this.m_lastOpenedTab == Tabs.LOCATION)
			{
				this.HideLocationsPane();
			}
			else if (this.m_lastOpenedTab == Tabs.MISSION)
			{
				this.HideMissionPane();
			}
		}

		private void ShowLannodexPane()
		{
			if (this.m_lannodexPaneView)
			{
				this.m_lannodexPaneView.gameObject.SetActive(true);
				// The badge's active state at the moment of opening is passed in, so the view can
				// tell whether unseen lannodex exist.
				LannodexPaneViewModel viewModel = new LannodexPaneViewModel(this.m_collectionHudManager.MivilinDB, this.m_lannodexTabBadge.activeSelf, this.OnNpcPlaceEvent);
				this.m_lannodexPaneView.ViewModel = viewModel;
			}
		}

		private void HideLannodexPane()
		{
			if (this.m_lannodexPaneView)
			{
				this.m_lannodexPaneView.HidePane();
				this.m_lannodexPaneView.gameObject.SetActive(false);
			}
			this.InitBadges();
		}

		private void ShowDecorationsPane()
		{
			if (this.m_decorationsPaneView)
			{
				this.m_decorationsPaneView.gameObject.SetActive(true);
				// Passes callbacks for placing an item, opening the coin shop and recounting
				// badges, plus DecorationsPaneLoadedEvent as the delegate stands at this moment;
				// handlers subscribed later are not included.
				DecorationsPaneViewModel viewModel = new DecorationsPaneViewModel(this.m_collectionHudManager.MivilinDB, this.m_collectionHudManager.PlacematViewModel, this.OnNpcPlaceEvent, DecorationsPaneOpenCoinShopEvent, InitBadges, DecorationsPaneLoadedEvent);
				this.m_decorationsPaneView.ViewModel = viewModel;
			}
		}

		private void HideDecorationsPane()
		{
			if (this.m_decorationsPaneView)
			{
				this.m_decorationsPaneView.HidePane();
				this.m_decorationsPaneView.gameObject.SetActive(false);
			}
			this.InitBadges();
		}

		private void ShowLocationsPane()
		{
			if (this.m_locationsPaneView)
			{
				// The first PlayMakerFSM named "FSM" in the global list is cached; if none is
				// found the field stays null and the search runs again on the next show.
				if (this.m_collectionFsm == null)
				{
					List<PlayMakerFSM> fsmList = PlayMakerFSM.FsmList;

					for (int i = 0; i < fsmList.Count; i++)
					{
						if (fsmList[i].FsmName == "FSM")
						{
							this.m_collectionFsm = fsmList[i];
							break;
						}
					}
				}

				this.m_locationsPaneView.gameObject.SetActive(true);
				LocationsPaneViewModel viewModel = new LocationsPaneViewModel(this.m_collectionFsm, this.ShouldShowLocationFTUE, LocationsPaneViewModelOnLocationClickedEvent);
				this.m_locationsPaneView.ViewModel = viewModel;
				// Cleared after use, so a locations FTUE request reaches only the next locations
				// pane shown.
				this.ShouldShowLocationFTUE = false;
			}
		}

		private void LocationsPaneViewModelOnLocationClickedEvent()
		{
			// Picking a location closes the whole pane.
			this.ClosePane();
		}

		private void HideLocationsPane()
		{
			if (this.m_locationsPaneView)
			{
				this.m_locationsPaneView.HidePane();
				this.m_locationsPaneView.gameObject.SetActive(false);
			}
			this.InitBadges();
		}

		private void ShowMissionPane()
		{
			this.m_missionPaneView.ShowPane();
			// RefreshMissionsBadge hides the badge while the mission view is active and enabled.
			this.RefreshMissionsBadge();
		}

		private void HandlePinnedQuestCompleteEvent()
		{
			// Acts only when an active pinned quest exists and its progress has reached
			// PinnedQuestAmount; otherwise the click does nothing.
			PinnedQuestData? activePinnedQuest = PinnedQuestsManager.GetActiveEvent();
			if (activePinnedQuest != null)
			{
				if (PinnedQuestsManager.GetProgressForQuest(activePinnedQuest.Value) >= activePinnedQuest.Value.PinnedQuestAmount)
				{
					ClosePane();
					// Order: the pane closes, completion is logged, then the reward popup opens.
					Sony.Analytics.PinnedQuest_Event(PinnedQuestEffector.COMPLETED, activePinnedQuest.Value, activePinnedQuest.Value.PinnedQuestAmount);
					OpenRewardForPinnedQuest(activePinnedQuest.Value);
				}
			}
		}

		private void OpenRewardForPinnedQuest(PinnedQuestData _pinnedQuestData)
		{
			// The popup is fetched by name and its rewards cleared before new ones are added.
			RewardSequencePopup rewardsPopup = NewPopupService.Instance.GetPopup<RewardSequencePopup>("RewardSequencePopup");
			rewardsPopup.chestType = _pinnedQuestData.RewardType;
			rewardsPopup.rewardSequenceType= RewardSequenceType.PINNEDQUEST;
			rewardsPopup.ClearRewards();

			// The reward depends on the highest completed level index and the quest's reward type;
			// it is kept in m_pinnedQuestReward for the done handler.
			m_pinnedQuestReward = RewardSystem.GetRewardForChestType(LannodexSaveService.Instance.playerData.highestLevelCompletedIndex, _pinnedQuestData.RewardType);
			foreach (BoosterTouple rewardBooster in m_pinnedQuestReward.boosters)
			{
				// NPCUnlock boosters are left out of the popup; every other booster is rolled once
				// and only a positive roll is shown.
				if (rewardBooster.booster != BoosterType.NPCUnlock)
				{
					int rollAmount = rewardBooster.GetRolledQuantity();
					if (rollAmount > 0)
					{
						rewardsPopup.SetBoosterReward(rewardBooster.booster, rollAmount);
					}
					else
					{
						Debug.LogWarning("Quantity is 0.");
					}
				}
			}

			// Subscribed here and removed in CloseRewardSequencePopup, so the handler runs for
			// this sequence only.
			rewardsPopup.DoneEvent += OnRewardSequenceDoneForPinnedQuest;
			NewPopupService.Instance.OpenAndGoToFrontOfQueue(rewardsPopup);
		}

		private void OnRewardSequenceDoneForPinnedQuest()
		{
			// The active quest is read for the REWARDED log before CompleteCurrentQuest runs.
			PinnedQuestData? activePinnedQuest = PinnedQuestsManager.GetActiveEvent();
			if (activePinnedQuest != null)
			{
				Sony.Analytics.PinnedQuest_Event(PinnedQuestEffector.REWARDED, activePinnedQuest.Value, activePinnedQuest.Value.PinnedQuestAmount);
			}
			// The reward is granted, the quest completed and the popup closed before saving with
			// true.
			RewardSystem.UpdateRewardDataInInventory(m_pinnedQuestReward,RewardSequenceType.PINNEDQUEST);

			PinnedQuestsManager.CompleteCurrentQuest();
			CloseRewardSequencePopup();
			LannodexSaveService.Instance.Save(true);
		}

		private void CloseRewardSequencePopup()
		{
			// Looks up the same named popup that OpenRewardForPinnedQuest opened.
			RewardSequencePopup rewardsPopup = NewPopupService.Instance.GetPopup<RewardSequencePopup>("RewardSequencePopup");
			rewardsPopup.DoneEvent -= OnRewardSequenceDoneForPinnedQuest;
			NewPopupService.Instance.ClosePopup(rewardsPopup);
		}

		private void MissionPaneViewModelOnHeftysPlayButtonClick()
		{
			if (this.m_collectionHudManager)
			{
				this.m_collectionHudManager.challengeModeHud.OpenHeftysChallengeLeaderboard(null);
			}
		}

		private void MissionPaneViewModelOnMissionPlayButtonClick()
		{
			if (this.m_collectionHudManager)
			{
				this.m_collectionHudManager.HandleGameplayRequested();
			}
		}

		private void HideMissionPane()
		{
			this.m_missionPaneView.HidePane();
			this.InitBadges();
		}

		private void OnNpcPlaceEvent(Vector3 position, string npcId)
		{
			// A missing dependency logs an error and drops the request without closing the pane.
			if(this.m_collectionHudManager == null || this.m_collectionHudManager.PlacematViewModel == null || ToolTipService.instance == null)
			{
				LogIt.Error(this, "null m_collectionHudManager or PlacematViewModel or ToolTipService");
				return;
			}

			if(string.IsNullOrEmpty(npcId))
			{
				LogIt.Error(this, "missing npcId");
				return;
			}

			// Counts the item being placed: with 30 already on the grid, 31 is over the cap and a
			// no-space tooltip opens at the given position instead.
			int npcCount = this.m_collectionHudManager.PlacematViewModel.GetNpcsCountOnGrid();
			npcCount += 1;
			if (npcCount > 30)
			{
				ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
				if(textTip == null || textTip.toolTipText == null)
				{
					LogIt.Error(this, "null textTip or toolTipText");
					return;
				}
				textTip.toolTipText.id = "ToolTip_No_Space";
				ToolTipService.instance.OpenAt(textTip, position);
			}
			else
			{
				// The pane closes before the fly-in starts; passing null makes the coroutine load
				// the animation itself.
				this.ClosePane();
				StartCoroutine(TweenAnimToPlacemat(npcId, null));
			}
		}

		private void DecorationsPaneOpenCoinShopEvent()
		{
			this.m_collectionHudManager.HandleCoinShopRequested();
		}

		public IEnumerator TweenAnimToPlacemat(string npcId, CollectNpcAnimController mivilinAnim = null)
		{
			// A second placement while one is running is dropped, not queued.
			if (this.m_isNpcBeingPlaced)
			{
				LogIt.Warn(this, "Existing animation being placed is already running");
				yield break;
			}

			this.m_isNpcBeingPlaced = true;

			BasePlaceableData npcData;
			// An id with no placeable data ends the coroutine here after clearing the guard.
			if (!this.m_collectionHudManager.MivilinDB.TryGetBasePlaceableData(npcId, out npcData))
			{
				LogIt.Error(this, "null npcData");
				this.m_isNpcBeingPlaced = false;
				yield break;
			}

			if (mivilinAnim == null)
			{
				// Loads the animation asynchronously and waits for the request; a null request or
				// a null result ends the coroutine with the guard cleared.
				CollectionNpcAnimationLoader animLoader = new CollectionNpcAnimationLoader(this);
				var animRequest = animLoader.GetAnimInstanceAsync(npcId, npcData.modelData);
				if (animRequest == null)
				{
					LogIt.Error("MivilinUnlockPopup", "null animRequest");
					this.m_isNpcBeingPlaced = false;
					yield break;
				}
				yield return animRequest;
				mivilinAnim = animRequest.anim;
			}

			if(mivilinAnim == null)
			{
				LogIt.Error(this, "error getting anim instance");
				this.m_isNpcBeingPlaced = false;
				yield break;
			}
			// Parented under the placemat's NPC root keeping its world position, then scaled up
			// and moved to the screen center on the camera's near clip plane.
			mivilinAnim.transform.SetParent(m_collectionHudManager.PlacematViewModel.NpcParentTransform, true);
			mivilinAnim.transform.localScale = new Vector3(22f, 22f, 22f);

			//place animation at screen center
			Vector3 screenPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, Camera.main.nearClipPlane);
			mivilinAnim.transform.position = Camera.main.ScreenToWorldPoint(screenPosition);

			// Uses this object's layer and draws on the OnTop sorting layer while the tween runs.
			mivilinAnim.gameObject.SetLayerForChildren(this.gameObject.layer);

			if (mivilinAnim.ArtScalerRoot != null)
			{
				// The art starts at 1.25, which is the start scale of the grow-and-shrink tween
				// below.
				mivilinAnim.ArtScalerRoot.localScale = Vector3.one * 1.25f;
			}

			mivilinAnim.SetSortingLayer("OnTop");

			// No early exit follows from here, so scroll input is always turned back on at the end
			// of the coroutine.
			this.m_collectionHudManager.ModifyScrollInput(false);
			//tween out to scrren position. between screen position and target
			float elapsedTime = 0;
			// Start and end are the same screen-center point at first; the end's local position is
			// then replaced by the center of the nearest vacant tile to the tile under that point,
			// with occupied tiles marked as blocked.
			Vector3 startPosition = mivilinAnim.transform.position;
			Vector3 endPosition = Camera.main.ScreenToWorldPoint(screenPosition);

			var placematViewModel = this.m_collectionHudManager.PlacematViewModel;
			Vector3 startLocalPosition = placematViewModel.NpcParentTransform.InverseTransformPoint(startPosition);
			Vector3 endLocalPosition = placematViewModel.NpcParentTransform.InverseTransformPoint(endPosition);
			int2 botLeftTilePosition = placematViewModel.GetTilePositionFromLocalPosition(endLocalPosition, npcData.tileSize);
			HashSet<int2> blockingPositions = new HashSet<int2>();
			BasePlacematGrid.FillBlockedTilePositions(ref blockingPositions, placematViewModel.Model, null);
			int2? tilePosition = BasePlacematGrid.GetNearestVacantTilePosition(botLeftTilePosition, npcData.tileSize, placematViewModel.GridSize, blockingPositions);
			// With no vacant tile the item stays at the center and is not added to the placemat;
			// only scroll input and the guard are reset.
			if (tilePosition.HasValue)
			{
				endLocalPosition = placematViewModel.GetLocalCenterPositionFromTilePosition(tilePosition.Value, npcData.tileSize);
			}
			// Both ends keep the start depth, so the item moves only in x and y.
			endPosition.z = startPosition.z;
			endLocalPosition.z = startPosition.z;

			// The pan target is the screen-center world point; the tile center was applied only to
			// the local end position.
			this.m_collectionHudManager.PlacematViewModel.PanTo(endPosition);

			// Without an ArtScalerRoot the whole tween, movement included, is skipped.
			if (mivilinAnim.ArtScalerRoot != null)
			{
				Vector3 startScale = mivilinAnim.ArtScalerRoot.localScale;
				Vector3 targetScale = Vector3.one;
				// Example: a start scale of 1.25 gives a peak of 2.25. For the first third of 1.25
				// s, about 0.417 s, scale eases out from 1.25 to 2.25, then over the remaining
				// 0.833 s it eases in from 2.25 down to 1, while position moves linearly across
				// the full 1.25 s.
				Vector3 maxScale = startScale + targetScale;
				while (elapsedTime < NpcPlacementAnimTime)
				{
					//scale incremental, ease out, then incremental ease in.
					if (elapsedTime < NpcPlacementAnimTime / 3f)
					{
						float t = Interpolate.EaseOutQuad(0.0f, 1.0f, elapsedTime, NpcPlacementAnimTime / 3f);
						mivilinAnim.ArtScalerRoot.localScale = Vector3.Lerp(startScale, maxScale, t);
					}
					else
					{
						float newelapsedTime = elapsedTime - (NpcPlacementAnimTime / 3f);
						// NpcPlacementAnimTime / 1.5 equals the remaining two thirds of the
						// duration, so t reaches 1 as elapsedTime reaches the full length.
						float t = Interpolate.EaseInQuad(0.0f, 1.0f, newelapsedTime, NpcPlacementAnimTime / 1.5f);
						mivilinAnim.ArtScalerRoot.localScale = Vector3.Lerp(maxScale, targetScale, t);
					}

					float vectorT = Interpolate.Linear(0.0f, 1.0f, elapsedTime, NpcPlacementAnimTime);
					Vector3 updatedMaterialLocalPosition = Vector3.Lerp(startLocalPosition, endLocalPosition, vectorT);
					mivilinAnim.transform.localPosition = updatedMaterialLocalPosition;

					elapsedTime += Time.deltaTime;
					yield return null;

				}
			}

			// Returns to the default sorting layer one frame before the placemat data is updated.
			mivilinAnim.SetSortingLayer("Default");

			yield return null;

			NpcPlacematData[] currentNpcs = this.m_collectionHudManager.PlacematViewModel.Model.Npcs;
			NpcType mivilinType = MivilinDatabase.Instance.GetNpcType(npcId);

			// Non-decoration items use their type id as their unique id; decorations use the id of
			// a stored inventory instance.
			string uniqueNpcId = npcId;
			if (mivilinType == NpcType.DECORATION)
			{
				uniqueNpcId = this.FindUniqueIdStored(npcId, currentNpcs);
			}

			if (tilePosition.HasValue)
			{
				// Success needs an existing model entry with this unique id; otherwise nothing is
				// recorded, played or saved.
				NpcPlacematData? data = this.AddNpcToPlacemat(uniqueNpcId, npcId, tilePosition.Value, this.m_collectionHudManager.PlacematViewModel.Model, mivilinAnim);
				if (data != null)
				{
					// Replaces the scale of 22 set for the fly-in now that the item sits on its
					// tile.
					mivilinAnim.transform.localScale = Vector3.one;
					var curID = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
					this.m_collectionHudManager.PlacematViewModel.SetNpcLocationInData(uniqueNpcId, curID, tilePosition.Value);

					if (this.m_npcDropSFX != null)
					{
						AudioManager.instance.PlaySoundEffect(this.m_npcDropSFX);
					}

					NpcType dataType = MivilinDatabase.Instance.GetNpcType(npcId);

					if (dataType == NpcType.DECORATION)
					{
						// Only decorations publish a placed event to the quest bus and save with
						// false.
						QuestEventBus.Publish(QuestEventBus.EventType.DECORATION_PLACED, 1, npcId);
						LannodexSaveService.Instance.Save(false);
					}
				}
			}
			this.m_collectionHudManager.ModifyScrollInput(true);
			this.m_isNpcBeingPlaced = false;

			// The missions badge is recounted after every placement attempt that reaches the end.
			this.RefreshMissionsBadge();
		}

		/// <summary>
		/// Matches entries by uniqueNpcId, writes the tile and current location into the model's
		/// array entry, creates its view and assigns the model back; returns null when Npcs is null
		/// or no entry matches.
		/// </summary>
		private NpcPlacematData? AddNpcToPlacemat(string uniqueNpcId, string npcTypeId, int2 tilePosition, IPlacematModel placematModel, CollectNpcAnimController animController = null)
		{
			if (placematModel.Npcs != null)
			{
				for (int i = 0; i < placematModel.Npcs.Length; i++)
				{
					if (placematModel.Npcs[i].uniqueNpcId == uniqueNpcId)
					{
						placematModel.Npcs[i].tilePosition = tilePosition;
						placematModel.Npcs[i].location = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
						this.m_collectionHudManager.PlacematViewModel.CreateNpc(placematModel.Npcs[i], animController);
						this.m_collectionHudManager.PlacematViewModel.Model = placematModel;
						return placematModel.Npcs[i];
					}
				}
			}

			return null;
		}

		private string FindUniqueIdStored(string npcId, NpcPlacematData[] npcs)
		{
			for (int i = 0; i < npcs.Length; i++)
			{
				// Takes the first entry of this type in the INVENTORY location whose unique id
				// differs from its type id; with no match it logs and falls back to the type id.
				if (npcs[i].npcId == npcId && npcs[i].npcId != npcs[i].uniqueNpcId && npcs[i].location == "INVENTORY")
				{
					return npcs[i].uniqueNpcId;
				}
			}
			LogIt.Error(this, "Not able to find unique npc id for :" + npcId);
			return npcId;
		}

		/// <summary>
		/// True when any model entry has the given unique id; a null Npcs array counts as not
		/// found.
		/// </summary>
		private static bool ModelContainsId(string idToCheck, IPlacematModel placematModel)
		{
			if (placematModel.Npcs == null)
			{
				return false;
			}

			for (int i = 0; i < placematModel.Npcs.Length; i++)
			{
				if (placematModel.Npcs[i].uniqueNpcId == idToCheck)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Ignored during the shop FTUE or while the HUD reports scroll input disabled.
		/// </summary>
		public void HandleLannodexTabClick()
		{
			if (!this.IsInShopFTUE)
			{
				if (this.m_collectionHudManager.IsScrollEnabled)
				{
					this.SwitchOrOpenPane(Tabs.LANNODEX);
				}
			}
		}

		/// <summary>
		/// Unlike the other tabs this one still works during the shop FTUE; while locked it shows a
		/// tooltip just to the right of the tab instead of opening.
		/// </summary>
		public void HandleDecorationsTabClick()
		{
			if (this.m_collectionHudManager.IsScrollEnabled)
			{
				if (this.IsDecorationTabUnlocked)
				{
					this.SwitchOrOpenPane(Tabs.DECORATION);
				}
				else
				{
					ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("DecorationTabLockedText");
					textTip.toolTipText.fields = new string[] { "10" };
					textTip.toolTipText.id = "DecorationSubTabLocked_Text";
					ToolTipService.instance.OpenAt(textTip, this.m_decorationsTabButton.transform.position + new Vector3(1.3f, 0.0f, 0.0f));
				}
			}
		}

		public void HandleLocationsTabClick()
		{
			if (!this.IsInShopFTUE)
			{
				if (this.m_collectionHudManager.IsScrollEnabled)
				{
					this.SwitchOrOpenPane(Tabs.LOCATION);
				}
			}
		}

		public void HandleMissionTabClick()
		{
			if (!this.IsInShopFTUE)
			{
				if (this.m_collectionHudManager.IsScrollEnabled)
				{
					this.SwitchOrOpenPane(Tabs.MISSION);
				}
			}
		}

		public void RefreshLannodexBadge()
		{
			if (this.m_lannodexTabBadge)
			{
				// The count text is written only when positive; at zero the badge is hidden and
				// the old text left as it is.
				this.m_lannodexTabBadge.SetActive(this.LannodexBadgeCount > 0);
			}

			if (this.m_lannodexBadgeValue != null && this.LannodexBadgeCount > 0)
			{
				this.m_lannodexBadgeValue.text = this.LannodexBadgeCount.ToString();
			}
		}

		public void RefreshDecorationsBadge()
		{
			if (this.m_decorationsTabBadge)
			{
				// Badge and number both need the tab unlocked; the locked marker shows otherwise
				// and the text is cleared.
				this.m_decorationsTabBadge.SetActive(this.DecorationsBadgeCount > 0 && this.IsDecorationTabUnlocked);
			}

			if (m_decorationTabLockedObject != null)
			{
				m_decorationTabLockedObject.SetActive(!this.IsDecorationTabUnlocked);
			}

			if (this.m_decorationBadgeValue != null)
			{
				if (this.DecorationsBadgeCount > 0 && this.IsDecorationTabUnlocked)
				{
					this.m_decorationBadgeValue.text = this.DecorationsBadgeCount.ToString();
				}
				else
				{
					this.m_decorationBadgeValue.text = string.Empty;
				}
			}
		}

		public void RefreshLocationsBadge()
		{
			if (this.m_locationsTabBadge)
			{
				// Any count at or below zero hides the badge.
				this.m_locationsTabBadge.SetActive(this.LocationsBadgeCount > 0);
			}

			if (this.m_locationBadgeValue != null && this.LocationsBadgeCount > 0)
			{
				this.m_locationBadgeValue.text = this.LocationsBadgeCount.ToString();
			}
		}

		public void RefreshMissionsBadge()
		{
			// The badge shows when the pinned quest has reached its target or any active quest is
			// unseen or completed, and never while the mission view is active and enabled.
			bool showBadge = false;
			bool missionPaneEnabled = m_missionPaneView.isActiveAndEnabled;

			//refreh any pinned quests
			PinnedQuestData? tempPinnedEvent = PinnedQuestsManager.GetActiveEvent();
			if (tempPinnedEvent != null)
			{
				this.m_pinnedQuestBadge.SetActive(!PinnedQuestsManager.GetPlayerSeenQuestValue());
				if (PinnedQuestsManager.GetProgressForQuest(tempPinnedEvent.Value) >= tempPinnedEvent.Value.PinnedQuestAmount)
				{
					showBadge = true;
				}
			}

			//check quests
			List<Quest> quests = QuestManager.GetActiveQuests();
			foreach (Quest q in quests)
			{
				// Example: two active quests, one seen and not completed and one unseen, make
				// showBadge true.
				showBadge = showBadge || (!QuestManager.IsQuestSeen(q) || q.isCompleted);
			}
			showBadge = showBadge && !missionPaneEnabled;
			this.m_pinnedQuestBadge.SetActive(showBadge);
		}

		private void HandleCloseButtonClick()
		{
			this.ClosePane();
		}

		/// <summary>
		/// Quest refresh events recount only the missions badge.
		/// </summary>
		private void OnNewQuest()
		{
			this.RefreshMissionsBadge();
		}
	}
}
