/*
 * Builds a Facebook friends leaderboard inside a closable popup. Init stores the database handle
 * and calls InitializeLeaderboard, which clears earlier rows. If the user is logged in and the
 * friend list has been fetched, it requests each friend's data and then the user's own, all
 * through HandlePlayerLoadedById. Each result adds one score to a shared id-to-level dictionary,
 * re-ranks every entry by level descending, creates or re-ranks one row per id, and reorders the
 * rows on screen. Row clicks are forwarded through OpenSecondLeaderBoardPopupEvent and Facebook
 * button clicks through FacebookButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Widgets;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexLeaderboardPopup : ClosePopup
	{
		/// <summary>
		/// The add accessor logs an error when a listener is already attached but still adds the
		/// new one, so several handlers can end up subscribed.
		/// </summary>
		public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent
		{
			add
			{
				if (m_openSecondLeaderBoardPopupEvent != null)
					LogIt.Error(this, "Adding another listener to OpenSecondLeaderBoardPopupEvent");
				m_openSecondLeaderBoardPopupEvent += value;
			}
			remove { m_openSecondLeaderBoardPopupEvent -= value; }
		}

        [SerializeField]
        private LeaderboardItem m_leaderboardPlayer;

        [SerializeField]
        private Transform m_leaderboardItemParent;

        [SerializeField]
        private Transform m_leaderboardNoFriends;

        [SerializeField]
        private Transform m_leaderboardPlayerInfoArea;

        [SerializeField]
        private LeaderboardItem m_leaderboardItem;

        [SerializeField]
        private Text m_messageText;

        private LannodexDynamoDB m_dynamoDB;

        [SerializeField]
        private Button m_facebookButton;

        /// <summary>
        /// Counts results with non-null data since the last Init; it is only read for the log line
        /// in HandlePlayerLoadedById.
        /// </summary>
        private int playersLoaded;

        private Action m_facebookButtonClicked;

        /// <summary>
        /// Facebook id to highest completed level index, rebuilt one entry per load result; a
        /// second result for the same id makes Add throw, and the catch in HandlePlayerLoadedById
        /// logs it and skips ranking for that result.
        /// </summary>
        private Dictionary<string, int> m_friendsWithScoresDict = new Dictionary<string, int>();
        /// <summary>
        /// One row per Facebook id, kept across results so that re-ranking updates existing rows
        /// instead of creating duplicates.
        /// </summary>
        private Dictionary<string, LeaderboardItem> m_leaderboardItems = new Dictionary<string, LeaderboardItem>();
        private event Action<LeaderboardUserInfoData> m_openSecondLeaderBoardPopupEvent;
		/// <summary>
		/// Warns if popup listeners are still attached, drops them all, then lets the base class
		/// clear its own.
		/// </summary>
		public override void ClearListeners()
		{
			if (m_openSecondLeaderBoardPopupEvent != null)
				LogIt.Warn(this, "Listeners still attached on ClearListeners()");
			m_openSecondLeaderBoardPopupEvent = null;
			base.ClearListeners();
		}

		public event Action FacebookButtonClicked
		{
            add { m_facebookButtonClicked += value; }
            remove { m_facebookButtonClicked -= value; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (m_facebookButton)
			{
				// Paired with the removal in OnDisable, so enabling the popup again does not add
				// the click handler a second time.
				m_facebookButton.onClick.AddListener(HandleFacebookButtonClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (m_facebookButton)
			{
				m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClicked);
			}
		}

		private void HandleFacebookButtonClicked()
		{
            if (m_facebookButtonClicked != null)
                m_facebookButtonClicked();
		}


		public void Init(LannodexDynamoDB dynamoDb)
		{
			m_dynamoDB = dynamoDb;
			playersLoaded = 0;
			InitializeLeaderboard();
		}

		/// <summary>
		/// Clears rows and scores; InitializeLeaderboard calls this first so a repeated Init starts
		/// from an empty board.
		/// </summary>
		public void Reset()
		{
			DestroyAllLeaderboardItems();
			m_friendsWithScoresDict.Clear();
		}

		private void DestroyAllLeaderboardItems()
		{
			// Destroys through a copy of the row values and then empties the map, so no row
			// outlives its dictionary entry.
			var itemsToWipe = new List<LeaderboardItem>(m_leaderboardItems.Values);
			if (itemsToWipe.Count > 0)
			{
				for (var i = itemsToWipe.Count - 1; i >= 0; i--)
				{
					Destroy(itemsToWipe[i].gameObject);
					itemsToWipe.RemoveAt(i);
				}
			}

			itemsToWipe.Clear();
			m_leaderboardItems.Clear();
		}

		private void InitializeLeaderboard()
		{
			Reset();
			if (FbService.instance.IsLoggedIn)
			{
				m_leaderboardNoFriends.gameObject.SetActive(false);
				m_leaderboardPlayerInfoArea.gameObject.SetActive(true);
				if (FbService.instance.DidGetFriendsRun)
				{
					// Friends are requested first and the user last, all through the same
					// callback, and each result is ranked when it arrives.
					foreach (var friend in FbService.instance.Friends)
						m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, friend.Key, true, false);

					// With no friends, only the user's own row can appear, beneath the no-friends
					// message.
					if (FbService.instance.Friends.Count == 0)
						m_messageText.text = Localization.GetText("No_Friends_Leaderboard");

					m_dynamoDB.LoadPlayerById(HandlePlayerLoadedById, FbService.instance.UserID, true, false); // load data for self	
				}
				else
				{
					m_messageText.text = Localization.GetText("No_Friends_Leaderboard");
					LogIt.Error(this, "DidGetFriends is false");
				}
			}
			else
			{
				m_messageText.text = Localization.GetText("Connect to Facebook!");
				m_leaderboardNoFriends.gameObject.SetActive(true);
				m_leaderboardPlayerInfoArea.gameObject.SetActive(false);
			}
		}
		

		/// <summary>
		/// Every result re-sorts the whole dictionary and hands out ranks from 1 upward, one per
		/// entry, so equal levels still get distinct ranks: levels 10, 7 and 7 give ranks 1, 2 and
		/// 3, with the tie broken by enumeration order.
		/// </summary>
		private void HandlePlayerLoadedById(bool success, bool notFound, bool isCorrupted,
			LannodexPlayerData playerData)
		{
			try
			{
				if (playerData == null)
				{
					LogIt.Error(this, "Received null playerData");
					return;
				}
				playersLoaded++;
				if (FbService.instance.UserID == playerData.facebookId)
				{
					// The user's own data fills the top strip with a provisional rank of 1; the
					// loop below corrects it with UpdateRank.
					m_leaderboardPlayer.Init(playerData.facebookId, playerData.highestLevelCompletedIndex, 1,
						playerData, true, playerData.challengeCrownsAcquired);
				}
				m_friendsWithScoresDict.Add(playerData.facebookId, playerData.highestLevelCompletedIndex);
				LogIt.Log("players : " + playersLoaded + " FBPlayers" + FbService.instance.Friends.Count);
				var sortedFriends = from pair in m_friendsWithScoresDict
					orderby pair.Value descending
					select pair;
				var index = 1;
				foreach (var pair in sortedFriends)
				{
					if (FbService.instance.UserID == pair.Key)
					{
						m_leaderboardPlayer.UpdateRank(index);
					}
					else if (m_leaderboardPlayer.PlayerRank == index)
					{
						LogIt.Warn("LannodexLeaderboardPopup : Friend " + pair.Key +
						                " has same rank as player.");
					}
					// Only the id added by this result normally lacks a row, so playerData is the
					// data for the row being created; rows that already exist get only their rank
					// updated.
					CreateOrUpdateLeaderboardItem(pair.Key, pair.Value, index, playerData, pair.Key == FbService.instance.UserID);
					index++;
				}
				ReorderLeaderboardItems();
			}
			catch (Exception e)
			{
				LogIt.Error(this, "HandlePlayerloadedById received " + e + ": " + e.Message);
			}
		}

		private void CreateOrUpdateLeaderboardItem(string fbId, int playerLevel, int playerRank, LannodexPlayerData playerData, bool isActivePlayer)
		{
			// A row needs a non-empty id as its dictionary key, so such ids are logged and
			// skipped.
			if (string.IsNullOrEmpty(fbId))
			{
				LogIt.Error(this, "Cannot create LeaderboardItem for a null or empty fbId");
				return;
			}

			LeaderboardItem leaderboardItemComponent;
			if (m_leaderboardItems.TryGetValue(fbId, out leaderboardItemComponent))
			{
				leaderboardItemComponent.UpdateRank(playerRank);
				return;
			}

			leaderboardItemComponent = Instantiate(m_leaderboardItem, m_leaderboardItemParent);
			// New rows report clicks here, and the popup forwards them through its own event.
			leaderboardItemComponent.OpenSecondLeaderBoardPopupEvent += HandleOpenSecondLeaderBoardPopupEvent;
			// Forces unit scale after the row is parented under the list.
			leaderboardItemComponent.transform.localScale = Vector3.one;
			leaderboardItemComponent.Init(fbId, playerLevel, playerRank, playerData, isActivePlayer, playerData.challengeCrownsAcquired);
			m_leaderboardItems.Add(fbId, leaderboardItemComponent);
		}

		/// <summary>
		/// Sorts a copy of the rows using LeaderboardItem's own comparison, then sets each row's
		/// sibling index to its position in that list so the layout shows the sorted order.
		/// </summary>
		private void ReorderLeaderboardItems()
		{
			var leaderboardItems = new List<LeaderboardItem>(m_leaderboardItems.Values);

			leaderboardItems.Sort();

			for (var i = leaderboardItems.Count - 1; i >= 0; i--)
			{
				leaderboardItems[i].transform.SetSiblingIndex(i);
			}
		}

		private void HandleOpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData data)
		{
			// Without a listener, a row click is logged and dropped.
			if (m_openSecondLeaderBoardPopupEvent == null)
			{
				LogIt.Error(this, "Opening second leaderboard but no one is listening");
				return;
			}
			m_openSecondLeaderBoardPopupEvent(data);
		}
	}
}
