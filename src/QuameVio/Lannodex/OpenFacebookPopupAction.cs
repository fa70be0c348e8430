/*
 * Offers the Facebook connect popup and finishes once it is cancelled, or at once when it is
 * skipped. Players flagged as minors never see it. With m_openOnlyOnSpecificConditions set, a
 * remote constant of zero suppresses it; otherwise it appears only for a logged-out player without
 * the incentive whose highest completed index is 4 or 11. Confirming logs out a logged-in player,
 * or else runs the login flow and reloads the active scene after a successful login.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	#region OpenFacebookPopupAction
	public class OpenFacebookPopupAction : CollectionAction
	{
		public bool m_openOnlyOnSpecificConditions;
		FacebookLoginFlowController m_facebookLoginFlowController;
		System.Action m_confirmEvent;

		public override void OnEnter ()
		{
			base.OnEnter ();
            if(CoppaCompliance.IsMinor)
            {
                LogIt.Mukul("Not Showing Facebook Connect Popup because of coppa.");
                Finish();
                return;
            }
				
			if (m_openOnlyOnSpecificConditions) {
                int conditionLoadLevel;
                // A missing constant leaves the check open; only a value that is present and equal
                // to zero ends the action.
                if (GameConstants.TryGetInt("FBCONNECT_LEVEL_CONDITION_LOAD", out conditionLoadLevel)) 
                {
                    bool eligible = conditionLoadLevel != 0;
                    if (!eligible) {
                        LogIt.Mukul("Not Showing Facebook Connect Popup because swrve says not to.");
                        Finish ();
                        return;
                    }
                }

				if (!saveService.playerData.earnedFacebookIncent && !FbService.instance.IsLoggedIn) {
					// Exact matches only: for example, index 5 or 12 finishes without showing the
					// popup.
					if (saveService.playerData.highestLevelCompletedIndex == 4 || saveService.playerData.highestLevelCompletedIndex == 11) {
						OpenFacebookConnectPopup ();
					} else {
						Finish ();
					}
				} else {
					Finish ();
				}

			} else {
				OpenFacebookConnectPopup ();
			}
		}

		void OpenFacebookConnectPopup ()
		{
			// A new flow controller is created for each opening, and login handlers from this
			// opening subscribe to it.
			m_facebookLoginFlowController = new FacebookLoginFlowController ();
			var facebookConnectPopup = popupService.GetPopup<ConfirmCancelPopup> ("FacebookConnectPopup");
			if (facebookConnectPopup != null) {
				System.Action confirmEvent = () => {
					if (FbService.instance.IsLoggedIn) {
						FbService.instance.LogOut();
					} else {
						// The popup stays non-interactive while the login flow runs and is
						// re-enabled when the flow finishes, whatever its result.
						facebookConnectPopup.interactable = false;
						System.Action<FacebookLoginFlowController> loginFlowFinishedEvent = null;
						loginFlowFinishedEvent = (controller) => {
							// Each press adds its own handler, so it removes itself once the flow ends.
							controller.FinishEvent -= loginFlowFinishedEvent;
							facebookConnectPopup.interactable = true;
							if (controller.isFacebookLoginSuccessful) {
								// On success, the popup's listeners are cleared before the active
								// scene is loaded again by name.
								facebookConnectPopup.ClearListeners ();
								LoadingScreen.LoadLevel (SceneManager.GetActiveScene ().name);
							}
						};

						m_facebookLoginFlowController.FinishEvent -= loginFlowFinishedEvent;
						m_facebookLoginFlowController.FinishEvent += loginFlowFinishedEvent;

						m_facebookLoginFlowController.StartFlow ();	
					}
				};

				// The last opening's handler is kept, so it is removed before the new one is added.
				facebookConnectPopup.ConfirmEvent -= m_confirmEvent;
				m_confirmEvent = confirmEvent;
				facebookConnectPopup.ConfirmEvent += confirmEvent;
				facebookConnectPopup.CancelEvent -= HandleCloseFacebookConnectPopup;
				facebookConnectPopup.CancelEvent += HandleCloseFacebookConnectPopup;
				popupService.OpenAndCloseOthers (facebookConnectPopup);
			}
		}

		/// <summary>
		/// Detaches both popup handlers before closing. The action finishes even if the popup is
		/// not found.
		/// </summary>
		void HandleCloseFacebookConnectPopup ()
		{
			var facebookConnectPopup = popupService.GetPopup<ConfirmCancelPopup> ("FacebookConnectPopup");
			if (facebookConnectPopup != null) {
				facebookConnectPopup.CancelEvent -= HandleCloseFacebookConnectPopup;
				facebookConnectPopup.ConfirmEvent -= m_confirmEvent;
				popupService.ClosePopup (facebookConnectPopup);
			}
			Finish ();
		}
	}
	#endregion
}
