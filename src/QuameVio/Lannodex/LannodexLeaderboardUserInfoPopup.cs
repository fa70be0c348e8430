/*
 * Shows one leaderboard entry's name, rank, level and Facebook picture in a closable popup, and
 * lets the user send that friend a heart or go back. Init must run before any button is clicked,
 * because both handlers read PlayerData. Button listeners are added when the intro starts and
 * removed when the outro starts. The home button raises OpenCollectionFriendsEvent with the same
 * data that was passed to Init.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexLeaderboardUserInfoPopup : ClosePopup
	{
		public event Action<LeaderboardUserInfoData> OpenCollectionFriendsEvent
		{
			// Logs an error when a listener is already attached but still adds the new one.
			add
			{
				if (m_openCollectionFriendsEvent != null)
					LogIt.Error(this, "Adding another listener to OpenCollectionFriendsEvent");
				m_openCollectionFriendsEvent += value;
			}
			remove { m_openCollectionFriendsEvent -= value; }
		}
		private event Action<LeaderboardUserInfoData> m_openCollectionFriendsEvent;
		/// <summary>
		/// Warns if listeners remain, clears them, then runs the base cleanup.
		/// </summary>
		public override void ClearListeners()
		{
			if (m_openCollectionFriendsEvent != null)
				LogIt.Warn(this, "Listeners still attached on ClearListeners()");
			m_openCollectionFriendsEvent = null;
			base.ClearListeners();
		}

		[SerializeField]
		private Text m_userName;

		[SerializeField]
		private Text m_userRank;

		[SerializeField]
		private Image m_userFBSprite;

		[SerializeField]
		private Text m_userLevel;

		[SerializeField]
		private Button m_heartButton;

		[SerializeField]
		private Button m_homeButton;

		private LeaderboardUserInfoData PlayerData { get; set; }


		public void Init(LeaderboardUserInfoData data)
		{
			PlayerData = data;
			m_userName.text = PlayerData.FbUserName;
			m_userRank.text = PlayerData.Rank.ToString();
			m_userLevel.text = PlayerData.Level.ToString();
			// The picture arrives later in HandlePictureCallback; until then the sprite keeps its
			// previous image.
			FbService.instance.GetProfilePicture(PlayerData.FacebookId, HandlePictureCallback);
		}

		protected override void OnIntroStart()
		{
			m_heartButton.onClick.AddListener(HandleHeartButtonClick);
			m_homeButton.onClick.AddListener(HandleHomeButtonClick);
			base.OnIntroStart();
		}

		protected override void OnOutroStart()
		{
			m_heartButton.onClick.RemoveListener(HandleHeartButtonClick);
			m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
			base.OnOutroStart();
		}

		private void HandleHeartButtonClick()
		{
			// Nothing happens unless FbService allows sending a life to this friend; the request
			// is built as a one-element list.
			if (FbService.instance.CanSendLifeToFriend(PlayerData.FacebookId))
			{
				FbService.instance.SendHeartsToListOfFriends(new List<string>(new[] { PlayerData.FacebookId }), HandleHeartsSendToFriends);
				// The heart request has already been sent at this point, so a missing
				// TransactionalManager only skips the notification.
				if (TransactionalManager.instance == null)
				{
					LogIt.Error(this, "null TransactionalManager");
				}
				else
				{
					TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.SendHeartUser, new List<string>{PlayerData.FacebookId}, null);
				}
			}
		}

		private void HandleHomeButtonClick()
		{
			if (m_openCollectionFriendsEvent == null)
				LogIt.Error(this, "No one noticed we want to go home");
			else
				m_openCollectionFriendsEvent(PlayerData);
		}

		private void HandlePictureCallback(string s, Texture2D image)
		{
			// A null texture leaves the current sprite unchanged.
			if (image != null)
			{
				// The sprite covers the whole texture and has a centered pivot.
				m_userFBSprite.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height),
					new Vector2(0.5f, 0.5f));
			}
		}

		private void HandleHeartsSendToFriends(IAppRequestResult result)
		{
			LogIt.Log("Heart sent. error = (" + result.Error + ")");
		}
	}
}
