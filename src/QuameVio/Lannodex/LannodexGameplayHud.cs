/*
 * Runs the in-level HUD of the bubble shooter: booster buttons, the super meter, boss and
 * objective panels, and the popups for buying boosters or a super fill. Bind subscribes to events
 * from the shooter, its board and launcher, the super meter and the booster HUD, and UnBind
 * removes those handlers. A booster button press passes through guards, then activates,
 * deactivates or offers the booster for sale. Buying moves coins into the saved booster inventory
 * and activates the booster at once. A completed rewarded video grants a booster through a second
 * popup. m_boosterForSale and m_currentBuyBoosterPopup carry state between opening a popup and
 * handling its buttons.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ToolTips;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexGameplayHud : BaseGameplayHUD
	{
		#region PROPERTIES +

		public SuperMeterHud SuperMeter { get { return m_superMeter; } }
		public InGameBoosterHud BoosterHud { get { return m_inGameBoosterHud; } }
		public BossHud BossHud { get { return m_bossHud; } }
		public GameplayItemObjectiveHud itemObjectiveHud { get { return m_itemObjectiveHud; } }
		public GameplayBubbleObjectiveHud bubbleObjectiveHud { get { return m_bubbleObjectiveHud; } }

		/// <summary>
		/// Found in the scene on first use and cached, so the lookup runs again only while no
		/// attachment exists.
		/// </summary>
		private RewardedVideoAttachment rewardedVideoAttachment
		{
			get
			{
				if ( m_rewardedVideoAttachment == null )
				{
					m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
				}
				return m_rewardedVideoAttachment;
			}
		}

		/// <summary>
		/// Set by Init and passed to the buy popup so it can show the booster offer.
		/// </summary>
		private MivilinInventory inventory { get; set; }

		#endregion -

		#region MEMBERS +

		// Obsolete: Use GameplayItemObjectiveHud
		[SerializeField] [System.Obsolete("Use GameplayItemObjectiveHud")] private Text m_rescueCountText;

		// Obsolete: Use GameplayItemObjectiveHud
		[SerializeField] [System.Obsolete("Use GameplayItemObjectiveHud")] private RectTransform m_rescueCountParent;

		[SerializeField] private SuperMeterHud m_superMeter;
		[SerializeField] private InGameBoosterHud m_inGameBoosterHud;
		[SerializeField] private BossHud m_bossHud;
		[SerializeField] private BoosterDatabase m_boosterDatabase;
		[SerializeField] private IconDatabase m_iconDatabase;
		[SerializeField] private GameplayItemObjectiveHud m_itemObjectiveHud;
		[SerializeField] private GameplayBubbleObjectiveHud m_bubbleObjectiveHud;
		[SerializeField] private AudioClip m_superActivatedSFX;
		[SerializeField] private AudioClip m_superChargingSFX;
		[SerializeField] private GameObject m_pauseButtonBgObject;
		[SerializeField] private ParticleSystem m_activateBoosterEffectPrefab;
		[SerializeField] private Animator m_superParticleAnimator;

		/// <summary>
		/// Created from the prefab on the first activation and reused for every later one, so each
		/// level has at most one effect object.
		/// </summary>
		private ParticleSystem m_activateBoosterEffectInstance;

		private RewardedVideoAttachment m_rewardedVideoAttachment;

		/// <summary>
		/// Set when a booster comes from a rewarded video; HandlePurchaseSuccessfulPopupCloseEvent
		/// reads it to decide whether to start the reward and then clears it.
		/// </summary>
		private bool m_boosterAwardedFromVideo = false;

		/// <summary>
		/// A new controller replaces this one each time the coin shop is opened.
		/// </summary>
		private CoinStoreFlowController m_coinStoreFlowController;
		private IPopupService m_popupService;
		/// <summary>
		/// Remembered when the store popup opens, because the confirm and video-reward handlers
		/// take no booster argument.
		/// </summary>
		private BoosterType m_boosterForSale;
		/// <summary>
		/// Both the booster store and the super-fill flow write this field, so it holds whichever
		/// buy popup was opened last.
		/// </summary>
		private BuyBoosterPopup m_currentBuyBoosterPopup;

		#endregion -

		#region METHODS +

		protected override void Bind()
		{
			base.Bind();
			BindToLannodexBubbleShooter();
			BindToSuperMeterHudButton();
			BindToBoosterHud();
		}

		protected override void UnBind()
		{
			base.UnBind();
			UnbindFromLannodexBubbleShooter();
			UnbindFromSuperMeterHudButton();
			UnbindFromBoosterHud();
		}

		/// <summary>
		/// The inventory and interactable state are set before base.Init, so they are ready before
		/// the base class does its own work.
		/// </summary>
		public virtual void Init( QuameVio.BubbleShooter.BubbleShooter bubbleShooter, MivilinInventory inventory )
		{
			this.inventory = inventory;
			interactable = bubbleShooter.InputEnabled;
			base.Init( bubbleShooter );
		}

		private void BindToBoosterHud()
		{
			m_inGameBoosterHud.RainbowBubbleRequested += HandleRainbowBubbleRequested;
			m_inGameBoosterHud.VerticalZapRequested += HandleVerticalZapRequested;
			m_inGameBoosterHud.HorizontalZapRequested += HandleHorizontalZapRequested;
			m_inGameBoosterHud.ColorClearRequested += HandleColorClearRequested;
		}

		private void UnbindFromBoosterHud()
		{
			m_inGameBoosterHud.RainbowBubbleRequested -= HandleRainbowBubbleRequested;
			m_inGameBoosterHud.VerticalZapRequested -= HandleVerticalZapRequested;
			m_inGameBoosterHud.HorizontalZapRequested -= HandleHorizontalZapRequested;
			m_inGameBoosterHud.ColorClearRequested -= HandleColorClearRequested;
		}

		private void HandleVerticalZapRequested()
		{
			HandleBoosterButtonClicked( BoosterType.VerticalZap, m_inGameBoosterHud.verticalZapButton.transform.position );
		}

		private void HandleHorizontalZapRequested()
		{
			HandleBoosterButtonClicked( BoosterType.HorizontalZap, m_inGameBoosterHud.horizontalZapButton.transform.position );
		}

		private void HandleRainbowBubbleRequested()
		{
			HandleBoosterButtonClicked( BoosterType.RainbowBubble, m_inGameBoosterHud.rainbowBubbleButton.transform.position );
		}

		private void HandleColorClearRequested()
		{
			HandleBoosterButtonClicked( BoosterType.ColorClear, m_inGameBoosterHud.colorClearButton.transform.position );
		}

		/// <summary>
		/// The guards run in order and each one ends the method. During the booster tutorial,
		/// before a booster has been shot, an active booster shows the tooltip. A streak booster in
		/// the active slot, or an active super, also shows it. While the queue animates, the press
		/// is ignored with no feedback. Past the guards, the same button toggles: an active booster
		/// of this type is returned, an owned one is activated, and otherwise the store opens.
		/// </summary>
		private void HandleBoosterButtonClicked( BoosterType boosterType, Vector3 buttonPosition )
		{
			if ( FtueManager.Instance.isBoosterFtue && !FtueManager.Instance.hasShotBooster && mivilinBubbleShooter.IsAnyBoosterActive() )
			{
				ShowUseActiveBoosterTooltip( buttonPosition );
				return;
			}
			else if ( mivilinBubbleShooter.IsStreakBooster( mivilinBubbleShooter.BubbleQueue.activeBubble ) ) //prevent selecting boosters when tempBooster is active (will be replaced after swapping)
			{
				ShowUseActiveBoosterTooltip( buttonPosition );
				return;
			}
			else if ( mivilinBubbleShooter.IsSuperActive )
			{
				ShowUseActiveBoosterTooltip( buttonPosition );
				return;
			}
			else if ( mivilinBubbleShooter.BubbleQueue.isAnimating )
			{
				return;
			}

			// Deactivate...
			if ( mivilinBubbleShooter.IsBoosterActive( boosterType ) )
			{
				DeactivateBooster( boosterType );
			}
			// Activate...
			else if ( SaveService.playerData.boosterInventory.GetQuantity( boosterType ) >= 1 )
			{
				// Only one booster may be active at a time, so any other active booster is
				// returned to inventory before this one takes one.
				DeactivateActiveBoosterIfAny();
				ActivateBooster( boosterType );
			}
			else
			{
				OpenBoosterStorePopup( boosterType );
			}
		}

		/// <summary>
		/// Takes one booster from the saved inventory and counts it as used. DeactivateBooster
		/// reverses both steps, so toggling a booster off costs nothing.
		/// </summary>
		private void ActivateBooster( BoosterType boosterType )
		{
			SaveService.playerData.boosterInventory.Remove( boosterType, 1 );
			mivilinBubbleShooter.IncrementUsedBooster( boosterType );

			if ( boosterType == BoosterType.RainbowBubble )
			{
				mivilinBubbleShooter.ActivateRainbowBubble();
			}
			else if ( boosterType == BoosterType.VerticalZap )
			{
				mivilinBubbleShooter.ActivateVerticalZap();
			}
			else if ( boosterType == BoosterType.HorizontalZap )
			{
				mivilinBubbleShooter.ActivateHorizontalZap();
			}
			else // Color Clear
			{
				mivilinBubbleShooter.ActivateColorClearBoosterBubble();
			}

			PlayActivateBoosterEffect();

			// The IAM event is chosen by what remains after the removal above. For example, with 2
			// boosters left before use, 1 remains and "boosterUsed" is sent; with 1 left, 0
			// remains and "boosterUsedLast" is sent along with the coin balance.
			if ( SaveService.playerData.GetTotalBoosters() > 0 )
			{
				Sony.IAM.Request( "iam.game.boosterUsed",
				                 new Dictionary<string, string>() {
					{ "amount", SaveService.playerData.totalBoostersUsed.ToString() }
				},
				                 null );
			}
			else
			{
				Sony.IAM.Request( "iam.game.boosterUsedLast",
				                 new Dictionary<string, string>() {
					{ "amount", SaveService.playerData.totalBoostersUsed.ToString() },
					{ "coins", SaveService.playerData.GetCoins().ToString() }
				},
				                 null );
			}

			mivilinBubbleShooter.DispatchActionEvent();
		}

		/// <summary>
		/// Clear and Stop before Play(true) restart the effect from the start even if the last
		/// activation is still playing. The effect is then moved onto the bubble in the active
		/// slot.
		/// </summary>
		private void PlayActivateBoosterEffect()
		{
			if ( m_activateBoosterEffectInstance == null )
			{
				m_activateBoosterEffectInstance = Instantiate( m_activateBoosterEffectPrefab );
			}

			m_activateBoosterEffectInstance.Clear();
			m_activateBoosterEffectInstance.Stop();
			m_activateBoosterEffectInstance.Play( true );
			m_activateBoosterEffectInstance.transform.position = mivilinBubbleShooter.BubbleQueue.activeBubble.gameObject.transform.position;
		}

		/// <summary>
		/// Null when the shooter is not a LannodexBubbleShooter, so every booster method here
		/// depends on that type.
		/// </summary>
		private LannodexBubbleShooter mivilinBubbleShooter
		{
			get { return bubbleShooter as LannodexBubbleShooter; }
		}

		private void DeactivateBooster( BoosterType boosterType )
		{
			SaveService.playerData.boosterInventory.Add( boosterType, 1 );
			mivilinBubbleShooter.DecrementUsedBooster( boosterType );

			if ( boosterType == BoosterType.RainbowBubble )
			{
				mivilinBubbleShooter.DeactivateRainbowBubble();
			}
			else if ( boosterType == BoosterType.VerticalZap )
			{
				mivilinBubbleShooter.DeactivateVerticalZap();
			}
			else if ( boosterType == BoosterType.HorizontalZap )
			{
				mivilinBubbleShooter.DeactivateHorizontalZap();
			}
			else // Color Clear
			{
				mivilinBubbleShooter.DeactivateColorClearBoosterBubble();
			}

			mivilinBubbleShooter.DispatchActionEvent();
		}

		/// <summary>
		/// Only the first active booster in the fixed order is returned to inventory, because of
		/// the else-if chain.
		/// </summary>
		private void DeactivateActiveBoosterIfAny()
		{
			if ( mivilinBubbleShooter.IsBoosterActive( BoosterType.RainbowBubble ) )
			{
				DeactivateBooster( BoosterType.RainbowBubble );
			}
			else if ( mivilinBubbleShooter.IsBoosterActive( BoosterType.VerticalZap ) )
			{
				DeactivateBooster( BoosterType.VerticalZap );
			}
			else if ( mivilinBubbleShooter.IsBoosterActive( BoosterType.HorizontalZap ) )
			{
				DeactivateBooster( BoosterType.HorizontalZap );
			}
			else if ( mivilinBubbleShooter.IsBoosterActive( BoosterType.ColorClear ) )
			{
				DeactivateBooster( BoosterType.ColorClear );
			}
		}

		/// <summary>
		/// Returns without opening anything while the popup service is changing popups. Handlers
		/// are removed before being added so the reused popup never fires them twice.
		/// </summary>
		private void OpenBoosterStorePopup( BoosterType boost )
		{
			if ( popupService.isTransitioning )
			{
				return;
			}

			m_boosterForSale = boost;

			m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>( "BuyBoosterPopup" );

			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

			popupService.OpenAndCloseOthers( m_currentBuyBoosterPopup );

			m_currentBuyBoosterPopup.DisplayBooster( boost, inventory );

			// A video offer is attached only when an ad is ready. The booster name is upper-cased
			// for the attachment, so VerticalZap becomes "VERTICALZAP".
			if ( Sony.Advertising.IsPlacementReady( Sony.AdLocation.INGAMEBOOSTER ) )
			{
				rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
				rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;

				rewardedVideoAttachment.Attach( m_currentBuyBoosterPopup.attachPoint, Sony.AdLocation.INGAMEBOOSTER, boost.ToString().ToUpper() );
			}
		}

		private void HandleCancelBuyBooster()
		{
			CloseBoosterStorePopup();
		}

		/// <summary>
		/// A purchase adds one booster, then ActivateBooster removes it again. The player pays
		/// coins and gets the booster active right away, with the stored count unchanged. With cost
		/// 100 and 100 coins the purchase goes ahead, because the check is inclusive. With too few
		/// coins the coin shop opens over the buy popup, which stays open.
		/// </summary>
		private void HandleConfirmBuyBooster()
		{
			int cost = m_boosterDatabase.GetCoinCost( m_boosterForSale );

			int playerCoins = SaveService.playerData.GetCoins();

			if ( playerCoins >= cost )
			{
				Sony.Analytics.VirtualPurchase_Event( m_boosterForSale.ToString(), cost );

				SaveService.playerData.boosterInventory.Add( m_boosterForSale, 1 );

				switch ( m_boosterForSale )
				{
					case BoosterType.VerticalZap:
					{
						UserLevelStats.boostersPurchased_verticalZap++;
						MivilinInventory.RemoveCoins( cost, CoinEffector.BUYVERTICALZAP );
						DeactivateActiveBoosterIfAny();
						ActivateBooster( BoosterType.VerticalZap );
						break;
					}

					case BoosterType.HorizontalZap:
					{
						UserLevelStats.boostersPurchased_horizontalZap++;
						MivilinInventory.RemoveCoins( cost, CoinEffector.BUYHORIZONTALZAP );
						DeactivateActiveBoosterIfAny();
						ActivateBooster( BoosterType.HorizontalZap );
						break;
					}

					case BoosterType.RainbowBubble:
					{
						UserLevelStats.boostersPurchased_rainbowBubble++;
						MivilinInventory.RemoveCoins( cost, CoinEffector.BUYRAINBOWBUBBLE );
						DeactivateActiveBoosterIfAny();
						ActivateBooster( BoosterType.RainbowBubble );
						break;
					}

					case BoosterType.ColorClear:
					{
						UserLevelStats.boostersPurchased_colorClear++;
						MivilinInventory.RemoveCoins( cost, CoinEffector.BUYCOLORCLEAR );
						DeactivateActiveBoosterIfAny();
						ActivateBooster( BoosterType.ColorClear );
						break;
					}
				}

				// The save is called with true here, while the super-fill purchase saves with
				// false.
				SaveService.Save( true );

				CloseBoosterStorePopup();
			}
			else
			{
				Sony.IAM.Request( "iam.shop.noCoinsPopup", null, null );
				OpenAndSendToFrontCoinShopPopup();
			}
		}

		/// <summary>
		/// The awarded booster is only added to inventory, not activated. The success popup's close
		/// handler may then activate it, using the flag set here.
		/// </summary>
		private void HandleConfirmBoosterAwarded()
		{
			SaveService.playerData.boosterInventory.Add( m_boosterForSale, 1 );
			CloseBoosterStorePopup();

			m_boosterAwardedFromVideo = true;
			OpenAndSendToFrontPurchaseSuccessfulPopup( m_boosterForSale );
		}

		private void HandleRewardedVideoWatched( bool didCompleteVideo )
		{
			if ( didCompleteVideo )
			{
				StartCoroutine( WaitBeforeOpeningConfirmBooster() );
			}
		}

		/// <summary>
		/// Two end-of-frame waits pass before the booster is granted, which gives the popup that
		/// just closed time to animate out.
		/// </summary>
		private IEnumerator WaitBeforeOpeningConfirmBooster()
		{
			// We wait two frames because one of the confirmation UI's has to animate out before we can use a new one
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			HandleConfirmBoosterAwarded();
		}

		private void OpenAndSendToFrontCoinShopPopup()
		{
			m_coinStoreFlowController = new CoinStoreFlowController();
			m_coinStoreFlowController.StartFlow( m_iconDatabase );
		}

		public void OpenAndSendToFrontPurchaseSuccessfulPopup( BoosterType soldBooster )
		{
			PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>( "PurchaseSuccessPopup" );

			popup.productIcon = m_iconDatabase.GetIcon( soldBooster );
			popup.quantity = 1;

			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
			popup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;

			popupService.OpenAndGoToFrontOfQueue( popup );
		}

		/// <summary>
		/// After a video reward, only RainbowBubble is activated on close, through the normal
		/// button path. That path takes the granted booster back out of inventory. Other booster
		/// types stay in inventory until the player uses them.
		/// </summary>
		private void HandlePurchaseSuccessfulPopupCloseEvent()
		{
			var popup = popupService.GetPopup<PurchaseSuccessPopup>( "PurchaseSuccessPopup" );

			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;

			popupService.ClosePopup( popup );

			if ( m_boosterAwardedFromVideo )
			{
				switch ( m_boosterForSale )
				{
					case BoosterType.RainbowBubble:
					{
						HandleRainbowBubbleRequested();
						RewardedBoosterHelper.SetBlockincrement( BoosterType.RainbowBubble );
						break;
					}
				}

				m_boosterAwardedFromVideo = false;
			}
		}

		/// <summary>
		/// The popup field is set only by an open call, so closing before any popup was opened logs
		/// an error and returns. Closing also removes the video handler and detaches the ad.
		/// </summary>
		private void CloseBoosterStorePopup()
		{
			if ( m_currentBuyBoosterPopup == null )
			{
				LogIt.Error( "BoosterHelper", "Cannot close a null booster popup." );
				return;
			}

			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;

			rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
			rewardedVideoAttachment.Detach();

			popupService.ClosePopup( m_currentBuyBoosterPopup );
		}

		/// <summary>
		/// The fill count goes up only when the meter moves from below 1 to exactly 1. For example,
		/// 0.8 then 1 counts one fill, while 1 then 1 counts nothing. The charging sound plays only
		/// for values strictly between 0 and 1.
		/// </summary>
		private void HandleSuperValueUpdated( float superFillValue )
		{
			if ( m_superMeter.superValue < 1 && superFillValue == 1 )
			{
				UserLevelStats.superFillAmount++;
			}

			m_superMeter.superValue = superFillValue;

			if ( m_superMeter.superValue > 0 && m_superMeter.superValue < 1 && m_superChargingSFX )
			{
				AudioManager.instance.PlaySFXOnceWithinOneSecond( m_superChargingSFX );
			}
		}

		private void OnIncreasedSuperFillActivationEvent()
		{
			if ( m_superMeter )
			{
				m_superMeter.ActivateExtraSuperFill();
			}
		}

		/// <summary>
		/// The objective, boss and booster panels are set up before base.Setup runs. The meter's
		/// lock is checked against the level after the highest completed one: with index 4
		/// completed, level 5 is tested. The meter shows only when the shooter supports supers and
		/// has them enabled.
		/// </summary>
		protected override void Setup()
		{
			m_itemObjectiveHud.Setup( bubbleShooter );
			m_bubbleObjectiveHud.Setup( bubbleShooter );

			ISuperBubbleShooter superShooter = bubbleShooter as ISuperBubbleShooter;
			if ( m_superMeter != null )
			{
				if ( superShooter != null )
				{
					m_superMeter.color = superShooter.super.superColor;
				}
				m_superMeter.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete( BoosterType.SuperFillInLevel );
				m_superMeter.isLocked = m_boosterDatabase.BoosterIsLocked( BoosterType.SuperFillInLevel, SaveService.playerData.highestLevelCompletedIndex +1 );
				m_superMeter.gameObject.SetActive( superShooter != null && superShooter.super.supersAreEnabled );
			}

			m_bossHud.SetUp(bubbleShooter);

			m_inGameBoosterHud.Setup();

			base.Setup();

			// A level index of -1 hides the pause button and its background.
			if ( mivilinBubbleShooter.levelIndex == -1 )
			{
				pauseButton.gameObject.SetActive( false );

				if (m_pauseButtonBgObject)
				{
					m_pauseButtonBgObject.SetActive( false );
				}
			}
		}

		private void HandleRescueCountUpdated( ItemProgress itemProgress )
		{
			m_itemObjectiveHud.UpdateProgress( itemProgress );
		}

		/// <summary>
		/// Does nothing while shooter input is off. A meter below 1 offers to buy a fill. A full
		/// meter shows the tooltip if a booster or super is already in the launcher; otherwise it
		/// activates the super. The particle state is then read back from the launcher after
		/// activation.
		/// </summary>
		private void HandleSuperButtonClicked()
		{
			if ( !bubbleShooter.InputEnabled )
			{
				return;
			}

			if ( m_superMeter.superValue < 1 )
			{
				OpenBuySuperFillPopup();
			}
			else
			{
				if ( mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher )
				{
					ShowUseActiveBoosterTooltip( SuperMeter.SuperButtonTransform.position );
				}
				else
				{
					if ( m_superActivatedSFX )
					{
						AudioManager.instance.PlaySoundEffect( m_superActivatedSFX );
					}

					var mivilinShooter = bubbleShooter as LannodexBubbleShooter;
					if ( mivilinShooter != null )
					{
						mivilinShooter.ActivateSuper();
					}

					SetSuperParticles( mivilinShooter.BoosterOrSuperIsActiveInLauncher );
				}
			}
		}

		private void SetSuperParticles( bool active )
		{
			m_superParticleAnimator.SetBool( "Active", active );
		}

		private void ShowUseActiveBoosterTooltip( Vector3 position )
		{
			ToolTipText tooltip = ToolTipService.instance.GetToolTip<ToolTipText>( "MaxMivilinText" );
			tooltip.toolTipText.id = "Use_Active_Booster_Text";
			ToolTipService.instance.OpenAt( tooltip, position );
		}

		/// <summary>
		/// The popup is opened with the inventory found in the scene, not the one passed to Init.
		/// </summary>
		private void OpenBuySuperFillPopup()
		{
			m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>( "BuyBoosterPopup" );

			// Removing first keeps a second opening of the pooled popup from adding the handlers
			// twice; CloseBuySuperFillPopup removes them too.
			m_currentBuyBoosterPopup.ConfirmEvent -= BuySuperFillPopupConfirmClicked;
			m_currentBuyBoosterPopup.CancelEvent -= BuySuperFillPopupCancelClicked;
			m_currentBuyBoosterPopup.ConfirmEvent += BuySuperFillPopupConfirmClicked;
			m_currentBuyBoosterPopup.CancelEvent += BuySuperFillPopupCancelClicked;

			m_currentBuyBoosterPopup.DisplayBooster( BoosterType.SuperFillInLevel, FindObjectOfType<MivilinInventory>() );

			popupService.OpenAndGoToFrontOfQueue( m_currentBuyBoosterPopup );
		}

		/// <summary>
		/// Pays coins, counts the purchase and fills the super meter right away. If coins fall
		/// short, the coin shop opens and this popup stays open.
		/// </summary>
		private void BuySuperFillPopupConfirmClicked()
		{
			int cost = m_boosterDatabase.GetCoinCost( BoosterType.SuperFillInLevel );

			int playerCoins = SaveService.playerData.GetCoins();

			if ( playerCoins >= cost )
			{
				Sony.Analytics.VirtualPurchase_Event( BoosterType.SuperFillInLevel.ToString(), cost );

				UserLevelStats.boostersPurchased_superfill_ingame++;

				MivilinInventory.RemoveCoins( cost, CoinEffector.BUYSUPERFILLINLEVEL );

				var superbubbleShooter = bubbleShooter as ISuperBubbleShooter;

				if ( superbubbleShooter != null )
				{
					superbubbleShooter.super.Fill();
				}

				SaveService.Save( false );
				CloseBuySuperFillPopup();
			}
			else
			{
				OpenAndSendToFrontCoinShopPopup();
			}
		}

		private void BuySuperFillPopupCancelClicked()
		{
			CloseBuySuperFillPopup();
		}

		private void CloseBuySuperFillPopup()
		{
			m_currentBuyBoosterPopup.ConfirmEvent -= BuySuperFillPopupConfirmClicked;
			m_currentBuyBoosterPopup.CancelEvent -= BuySuperFillPopupCancelClicked;

			popupService.ClosePopup( m_currentBuyBoosterPopup );
		}

		private void BindToSuperMeterHudButton()
		{
			if ( m_superMeter == null )
			{
				LogIt.Warn( "LannodexGameplayHud expected to have a SuperMeterHud assigned to m_superMeter in the inspector!" );
				return;
			}
			m_superMeter.Clicked += HandleSuperButtonClicked;
		}

		private void UnbindFromSuperMeterHudButton()
		{
			if ( m_superMeter != null )
			{
				m_superMeter.Clicked -= HandleSuperButtonClicked;
			}
		}

		private LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }

		private IPopupService popupService
		{
			get
			{
				if ( m_popupService == null )
				{
					m_popupService = NewPopupService.Instance;
				}

				return m_popupService;
			}
		}

		/// <summary>
		/// A shooter without collection support logs an error, but the other subscriptions still go
		/// ahead. Super events are bound only when the shooter supports supers.
		/// </summary>
		private void BindToLannodexBubbleShooter()
		{
			var collectionShooter = bubbleShooter as ICollectionBubbleShooter;
			if ( collectionShooter == null )
			{
				var bubbleShooterType = bubbleShooter != null ? bubbleShooter.GetType().ToString() : "null";
				LogIt.Error( this, "LannodexGameplayHud expected to receive am ICollectionBubbleShooter but instead we got a bubble shooter of type "+bubbleShooterType );
			}
			else
			{
				collectionShooter.CollectionCountUpdated += HandleRescueCountUpdated;
			}

			var superbubbleShooter = bubbleShooter as ISuperBubbleShooter;
			if ( superbubbleShooter != null )
			{
				superbubbleShooter.super.SuperValueUpdated += HandleSuperValueUpdated;
			}

			if ( bubbleShooter != null )
			{
				bubbleShooter.InputEnabledChangeEvent += HandleInputChangedEvent;
				bubbleShooter.WinEventStart += HandleWinEventStart;
				bubbleShooter.Board.BubbleAddedEvent += HandleBubbleAddedEvent;
				bubbleShooter.Board.BubbleRemovedEvent += HandleBubbleRemovedEvent;
				bubbleShooter.BubbleLauncher.BubbleThrownEvent += HandleBubbleThrownEvent;

				var mivilinShooter = bubbleShooter as LannodexBubbleShooter;
				if (mivilinShooter != null)
				{
					mivilinShooter.IncreasedSuperFillActivationEvent += OnIncreasedSuperFillActivationEvent;
				}
			}
		}

		private void UnbindFromLannodexBubbleShooter()
		{
			// Collection, super and win events are unsubscribed only when the shooter is a
			// LannodexBubbleShooter, while they were bound through the interfaces.
			var mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if ( mivilinShooter != null )
			{
				mivilinShooter.IncreasedSuperFillActivationEvent -= OnIncreasedSuperFillActivationEvent;

				mivilinShooter.CollectionCountUpdated -= HandleRescueCountUpdated;

				mivilinShooter.super.SuperValueUpdated -= HandleSuperValueUpdated;

				mivilinShooter.WinEventStart -= HandleWinEventStart;

				bubbleShooter.InputEnabledChangeEvent -= HandleInputChangedEvent;
			}

			if ( bubbleShooter != null && bubbleShooter.Board != null)
			{
				bubbleShooter.Board.BubbleAddedEvent -= HandleBubbleAddedEvent;
				bubbleShooter.Board.BubbleRemovedEvent -= HandleBubbleRemovedEvent;
			}

			if ( bubbleShooter != null && bubbleShooter.BubbleLauncher != null )
			{
				bubbleShooter.BubbleLauncher.BubbleThrownEvent -= HandleBubbleThrownEvent;
			}
		}

		/// <summary>
		/// Finish and Begin switch the HUD and its three child panels off or on together.
		/// </summary>
		public void Finish()
		{
			isOn = false;
			m_bossHud.Finish();
			m_inGameBoosterHud.Finish();
			m_superMeter.Finish();
		}

		public void Begin()
		{
			isOn = true;
			m_bossHud.Begin();
			m_inGameBoosterHud.Begin();
			m_superMeter.Begin();
		}

		private void HandleInputChangedEvent( bool inputIsOn )
		{
			interactable = inputIsOn;
		}

		/// <summary>
		/// Copies of the first two objective icons are placed on the popup canvas at their current
		/// screen positions, with the scale reset to 1 after reparenting. This needs at least two
		/// entries in m_objectiveHuds.
		/// </summary>
		private void HandleWinEventStart()
		{
			interactable = false;

			Transform canvasTransform = GameObject.Find( "/PopupCamera/Canvas" ).transform;

			Transform dragonBubbleIcon = Instantiate( m_itemObjectiveHud.m_objectiveHuds[0].transform );
			dragonBubbleIcon.SetParent( canvasTransform );
			dragonBubbleIcon.position = m_itemObjectiveHud.m_objectiveHuds[0].transform.position;
			dragonBubbleIcon.localScale = Vector3.one;

			Transform velmaIcon = Instantiate( m_itemObjectiveHud.m_objectiveHuds[1].transform );
			velmaIcon.SetParent( canvasTransform );
			velmaIcon.position = m_itemObjectiveHud.m_objectiveHuds[1].transform.position;
			velmaIcon.localScale = Vector3.one;
		}

		/// <summary>
		/// Launching any bubble turns the super particles off, since the super or booster has left
		/// the launcher.
		/// </summary>
		private void HandleBubbleThrownEvent( IBubble bubble )
		{
			SetSuperParticles( false );
		}

		/// <summary>
		/// Adding and removing board bubbles both recount the bubble objective.
		/// </summary>
		private void HandleBubbleAddedEvent( IBubble bubble )
		{
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
		}

		private void HandleBubbleRemovedEvent( IBubble bubble )
		{
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
		}

		#endregion -
	}
}
