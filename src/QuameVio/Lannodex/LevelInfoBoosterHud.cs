/*
 * Links the three pre-level booster buttons to the outside. A tap becomes a toggle-request event
 * unless that booster's pregame input is locked, and the on/off and count properties just read and
 * write the buttons. UpdateInventoryCount needs playerData to be assigned first; it then pulls
 * stock counts, sets each button's locked flag and unlock level from the booster database, and
 * shows a free banner on empty boosters when a rewarded ad is ready. RememberToggles and
 * ConsumeRememberedToggles save which boosters were on and later restore them.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class LevelInfoBoosterHud : MonoBehaviour
	{
		#region external events
		public event System.Action StarShowerToggleRequested;
		public event System.Action SuperFillToggleRequested;
		public event System.Action MoreBubblesRequested;
		#endregion
		#region interface
		/// <summary>
		/// These properties store nothing themselves; they forward to the serialized buttons, which
		/// must be assigned in the inspector.
		/// </summary>
		public bool superFillIsOn { get { return m_superFillButton.isBoosterActive; } set { m_superFillButton.isBoosterActive = value; } }
		public bool starShowerIsOn { get { return m_starShowerButton.isBoosterActive; } set { m_starShowerButton.isBoosterActive = value; } }
		public bool moreBubblesIsOn { get { return m_moreBubblesButton.isBoosterActive; } set { m_moreBubblesButton.isBoosterActive = value; } }

		public int starShowerInvCount { get { return m_starShowerButton.quantity; } set { m_starShowerButton.quantity = value; } }
		public int superFillInvCount { get { return m_superFillButton.quantity; } set { m_superFillButton.quantity = value; } }
		public int moreBubblesInvCount { get { return m_moreBubblesButton.quantity; } set { m_moreBubblesButton.quantity = value; } }
		#endregion

		public LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }
		public LannodexPlayerData playerData { get; set; }

		// enforce active state of toggle
		public void EnforceActiveStarShower() { m_starShowerButton.EnforceActive(); }
		public void EnforceActiveSuperFill() { m_superFillButton.EnforceActive(); }
		public void EnforceActiveMoreBubbles() { m_moreBubblesButton.EnforceActive(); }

		#region inspector fields
		[SerializeField] BoosterDatabase m_boosterDatabase;
		[SerializeField] BoosterButton m_starShowerButton;
		[SerializeField] BoosterButton m_superFillButton;
		[SerializeField] BoosterButton m_moreBubblesButton;
		#endregion

		#region MonoBehaviour
		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps exactly one handler per button
		/// across repeated enable and disable cycles.
		/// </summary>
		void OnEnable()
		{
			m_starShowerButton.Clicked += HandleStarShowerTapped;
			m_superFillButton.Clicked += HandleSuperFillTapped;
			m_moreBubblesButton.Clicked += HandleMoreBubblesTapped;
		}
		void OnDisable()
		{
			m_starShowerButton.Clicked -= HandleStarShowerTapped;
			m_superFillButton.Clicked -= HandleSuperFillTapped;
			m_moreBubblesButton.Clicked -= HandleMoreBubblesTapped;
		}
		#endregion
		#region handlers
		void HandleStarShowerTapped()
		{
			// While this booster's pregame input lock is set, the tap is dropped and no event is
			// raised; the other two handlers follow the same pattern.
			if (InputLocker.IsLocked(InputLocker.Inputs.STARSHOWERPREGAME))
			{
				return;
			}

			if (StarShowerToggleRequested != null)
			{
				StarShowerToggleRequested();
			}
		}

		void HandleSuperFillTapped()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.SUPERFILLPREGAME))
			{
				return;
			}

			if (SuperFillToggleRequested != null)
			{
				SuperFillToggleRequested();
			}
		}

		void HandleMoreBubblesTapped()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.MOREBUBBLESPREGAME))
			{
				return;
			}

			if (MoreBubblesRequested != null)
			{
				MoreBubblesRequested();
			}
		}
		#endregion
		#region Card remembering
		bool m_rememberSuperFill = false;
		internal void UpdateInventoryCount()
		{
			#region Safe checks
			// Without assigned player data the method returns early, leaving counts, lock states
			// and banners as they were.
			if(playerData == null)
			{
				return;
			}
			#endregion

			moreBubblesInvCount = playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
			superFillInvCount = playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
			starShowerInvCount = playerData.boosterInventory.GetQuantity(BoosterType.StarShower);

			// Lock checks compare against the next level to play: with highestLevelCompletedIndex
			// at 4, the value is 5.
			int currentLevelToCompare = playerData.highestLevelCompletedIndex + 1;

            // When the level configuration marks a mini-map level, 9999 is used in place of the
            // next level number.
            if (BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
            {
                currentLevelToCompare = 9999;
            }

            //lock state of MoreBubbles
            {
				bool moreBubblesIslocked = m_boosterDatabase.BoosterIsLocked(BoosterType.MoreBubbles, currentLevelToCompare);
				m_moreBubblesButton.isLocked = moreBubblesIslocked;
				// The required level is assigned whether or not the booster is locked.
				m_moreBubblesButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.MoreBubbles);
			}

            
            //lock state of SuperFill
            {
				bool superFillIslocked = m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFill, currentLevelToCompare);
				m_superFillButton.isLocked = superFillIslocked;
				m_superFillButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFill);
			}

			//lock state of StarShower
			{
				bool starShowerIslocked = m_boosterDatabase.BoosterIsLocked(BoosterType.StarShower, currentLevelToCompare);
				m_starShowerButton.isLocked = starShowerIslocked;
				m_starShowerButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.StarShower);
			}

			// Both conditions must hold: an ad must be ready for the pre-level booster placement,
			// and the PRELEVEL_REWARDED_AD_TOGGLE constant must equal 1. Example: with StarShower
			// stock at 0 and SuperFill stock at 2, only StarShower gets the banner.
			if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.PRELEVELBOOSTER) && GameConstants.GetInt("PRELEVEL_REWARDED_AD_TOGGLE") == 1) {
				// display "free" for boosters out of stock when a rewarded ad is ready
				m_starShowerButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower) == 0);
				m_superFillButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill) == 0);
				m_moreBubblesButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles) == 0);
			} else {
				// Otherwise all three banners are cleared, so a banner left from an earlier call
				// does not remain.
				m_starShowerButton.ToggleFreeBanner(false);
				m_superFillButton.ToggleFreeBanner(false);
				m_moreBubblesButton.ToggleFreeBanner(false);
			}
		}

		bool m_rememberStarShower = false;
		bool m_rememberMoreBubbles = false;

		/// <summary>
		/// The snapshot has to be taken before the toggles change; ConsumeRememberedToggles
		/// restores from it.
		/// </summary>
		public void RememberToggles()
		{
			m_rememberStarShower = starShowerIsOn;
			m_rememberMoreBubbles = moreBubblesIsOn;
			m_rememberSuperFill = superFillIsOn;
		}
		/// <summary>
		/// Only switches boosters back on, never off, and clears each flag as it goes, so a second
		/// call without a new snapshot changes nothing. Example: if only StarShower was on at the
		/// snapshot, only StarShower is turned on here.
		/// </summary>
		public void ConsumeRememberedToggles()
		{
			if(m_rememberStarShower)
			{
				m_rememberStarShower = false;
				starShowerIsOn = true;
			}

			if(m_rememberMoreBubbles)
			{
				m_rememberMoreBubbles = false;
				moreBubblesIsOn = true;
			}
			
			if(m_rememberSuperFill)
			{
				m_rememberSuperFill = false;
				superFillIsOn = true;
			}
		}
		#endregion
	}
}
