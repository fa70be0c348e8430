/*
 * Drives the challenge HUD and the leaderboard popup. InitHUD must run first: it loads the active
 * challenge data that Update turns into timer text every frame. Opening the leaderboard either
 * sends the collection FSM straight to the reward when a finished challenge is due one, or opens
 * the popup. The popup's buttons route back through handlers that first close it and fire any
 * stored close callback once.
 */
using DG.Tweening;
using System;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class ChallengeModeHUD : MonoBehaviour
	{
		#region Member Variables
		[SerializeField] private CollectionHudManager m_collectionHud;
		[SerializeField] private Text m_challengeTimer;
		[SerializeField] private Animator m_challengeHudAnimator;
		[SerializeField] private PlayMakerFSM m_collectionFSM;
		[SerializeField] private GameObject m_pulseHeftyIcon;

		private ActiveChallengeData m_activeChallengeData;
		/// <summary>
		/// One-shot callback: it is cleared after running and replaced only when a non-null action
		/// is passed in.
		/// </summary>
		private event Action CloseCallback;
		private HeftysChallengeLeaderboardPopup m_heftysChallengeLeaderboardPopup;
		#endregion

		#region Public Properties

		private LannodexSaveService saveService { get { return LannodexSaveService.Instance; } }

		#endregion

		#region Public Methods
		public void HandleHeftysIconClicked()
		{
			OpenHeftysChallengeLeaderboard();
		}

		public void OpenHeftysChallengeLeaderboard(Action closeCallbackAction = null)
		{
			Sony.IAM.Request("iam.heftyStartButton", null, null, null);

			if(closeCallbackAction != null)
				CloseCallback = closeCallbackAction;

			// On this early return, a callback stored above is not run now; it stays until the
			// next CloseHeftysChallengeLeaderboard.
			if(!ChallengeManager.challengeIsInProgress && ChallengeManager.ShouldRewardPlayerIfChallengeComplete())
			{
				m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");
				return;
			}

			m_heftysChallengeLeaderboardPopup = NewPopupService.Instance.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");

			// Removing before adding leaves a single subscription per handler, even if the same
			// popup instance comes back on a later open.
			m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CloseEvent += CloseHeftysChallengeLeaderboard;

			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent += HandlePlayHeftysChallengeLeaderboard;

			// Home and Collect both lead to the reward jump.
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent += HandleCollectButtonHeftysChallengeLeaderboard;

			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent += HandleCollectButtonHeftysChallengeLeaderboard;

			m_heftysChallengeLeaderboardPopup.InitPopup(m_activeChallengeData, saveService.playerData.playerId, false);

			NewPopupService.Instance.OpenAndCloseOthers(m_heftysChallengeLeaderboardPopup);
		}

		public void InitHUD()
		{
			gameObject.SetActive(true);
			m_activeChallengeData = ChallengeManager.GetCurrentChallengeState();
			m_challengeHudAnimator.SetBool("PopOn", true);

			// The pulsing icon shows only while a challenge is in progress.
			if(!ChallengeManager.challengeIsInProgress)
				m_pulseHeftyIcon.SetActive(false);
			else
				m_pulseHeftyIcon.SetActive(true);
		}

		public void HideHUD()
		{
			m_challengeHudAnimator.SetBool("PopOn", false);
		}

		#endregion

		#region Private Functions

		private void HandlePlayHeftysChallengeLeaderboard() // will be event triggered when PlayButton is clicked
		{
			CloseHeftysChallengeLeaderboard();
			m_collectionHud.HandleHeftysChallengeGameplayRequested();
		}

		private void HandleCollectButtonHeftysChallengeLeaderboard()
		{
			CloseHeftysChallengeLeaderboard();
			m_collectionFSM.Fsm.Event("JumpToHeftysChallengeReward");
		}

		/// <summary>
		/// Detaches all four handlers before closing, so a later popup event does not reach this
		/// HUD.
		/// </summary>
		private void CloseHeftysChallengeLeaderboard()
		{
			m_heftysChallengeLeaderboardPopup.CloseEvent -= CloseHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleCollectButtonHeftysChallengeLeaderboard;
			NewPopupService.Instance.ClosePopup(m_heftysChallengeLeaderboardPopup);

			if(CloseCallback != null)
			{
				CloseCallback();
				CloseCallback = null;
			}
		}
		#endregion

		private void Update()
		{
			// The timer text stays unchanged until InitHUD has loaded challenge data.
			if(m_activeChallengeData != null)
				m_challengeTimer.text = m_activeChallengeData.TimeRemainingText();
		}
	}
}
