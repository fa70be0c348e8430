/*
 * Fills one leaderboard row from a Facebook id, level, rank and crowns, then asks FbService for
 * the profile picture, which arrives later through HandlePictureCallback and becomes the row's
 * sprite. The name shown is "You" for the active player, otherwise the friend's name from
 * FbService's friend list, or the raw id when the friend is not listed. UpdateRank can change the
 * rank after Init, and CompareTo orders rows by rank ascending. A click raises
 * OpenSecondLeaderBoardPopupEvent with the row's id, name, rank and shown level, and does nothing
 * when there are no subscribers.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Widgets
{
    /// <summary>
    /// One row of the friends leaderboard: rank, name, level (as the player sees it), crowns and
    /// picture. A tap asks for the friend's card. Rows sort by rank.
    /// </summary>
    public class LeaderboardItem : MonoBehaviour, IComparable<LeaderboardItem>
    {
        [SerializeField] private Text m_rankText;
        [SerializeField] private Text m_nameText;
        [SerializeField] private Text m_levelText;
        [SerializeField] private Text m_crownsText;
        [SerializeField] private Image m_picture;
        [SerializeField] private Button m_button;

        private string m_facebookId;
        private string m_name;
        private int m_level;

        public event Action<LeaderboardUserInfoData> OpenSecondLeaderBoardPopupEvent;

        public int PlayerRank { get; private set; }

        private void Awake()
        {
            // The listener is added in Awake, so m_button must be assigned in the inspector before
            // the object wakes.
            m_button.onClick.AddListener(HandleClicked);
        }

        public void Init(string facebookId, int level, int rank, LannodexPlayerData playerData, bool isActivePlayer, int crowns)
        {
            m_facebookId = facebookId;
            // The stored level is one more than the one given, so 4 shows as 5, and this shown
            // value is also what a click passes on.
            m_level = level + 1;
            string name;
            m_name = isActivePlayer ? "You" : FbService.instance.Friends.TryGetValue(facebookId, out name) ? name : facebookId;
            m_nameText.text = m_name;
            m_levelText.text = m_level.ToString();
            m_crownsText.text = crowns.ToString();
            UpdateRank(rank);
            FbService.instance.GetProfilePicture(facebookId, HandlePictureCallback);
        }

        public void UpdateRank(int rank)
        {
            PlayerRank = rank;
            m_rankText.text = rank.ToString();
        }

        public int CompareTo(LeaderboardItem other)
        {
            return PlayerRank.CompareTo(other.PlayerRank);
        }

        private void HandlePictureCallback(string facebookId, Texture2D image)
        {
            // A null image leaves whatever sprite the row already had.
            if (image != null)
            {
                // The sprite covers the whole texture with its pivot at the centre.
                m_picture.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        private void HandleClicked()
        {
            if (OpenSecondLeaderBoardPopupEvent != null)
            {
                OpenSecondLeaderBoardPopupEvent(LeaderboardUserInfoData.GetInstance(m_facebookId, m_name, PlayerRank, m_level));
            }
        }
    }
}
