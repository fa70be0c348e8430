/*
 * Fills the popup from a challenge and lists its scores, and turns its three buttons into events
 * for the caller. InitPopup treats the challenge as running when one is given and the static
 * remaining time is above zero. Play shows only while it is running, Collect only after it ends,
 * and Home whenever the popup is opened from a level. Scores are requested asynchronously and
 * written one per line when they arrive.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The endless challenge's leaderboard: its time left, Play, Home, and Collect once it is over.</summary>
    public class HeftysChallengeLeaderboardPopup : ClosePopup
    {
        [SerializeField] private Text m_timerText;
        [SerializeField] private Button m_playButton;
        [SerializeField] private Button m_homeButton;
        [SerializeField] private Button m_collectButton;
        [SerializeField] private Text m_scoresText;

        public event Action PlayButtonClickedEvent;
        public event Action HomeButtonClickedEvent;
        public event Action CollectButtonClickedEvent;

        public int DailyGiveActive { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_playButton.onClick.AddListener(HandlePlayClicked);
            m_homeButton.onClick.AddListener(HandleHomeClicked);
            m_collectButton.onClick.AddListener(HandleCollectClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_playButton.onClick.RemoveListener(HandlePlayClicked);
            m_homeButton.onClick.RemoveListener(HandleHomeClicked);
            m_collectButton.onClick.RemoveListener(HandleCollectClicked);
        }

        /// <summary>Shows the challenge (none: it is over); from a level, Home is offered as well as Play.</summary>
        public void InitPopup(ActiveChallengeData challenge, string playerId, bool isFromGameplay)
        {
            // Running needs both a challenge and positive time. Example: 0 seconds left hides Play
            // and the timer and shows Collect.
            bool isRunning = challenge != null && ActiveChallengeData.timeRemaining.HasValue && ActiveChallengeData.timeRemaining.Value.TotalSeconds > 0;
            m_timerText.text = isRunning ? challenge.TimeRemainingText() : string.Empty;
            m_playButton.gameObject.SetActive(isRunning);
            m_homeButton.gameObject.SetActive(isFromGameplay);
            m_collectButton.gameObject.SetActive(!isRunning);
            // Without a challenge, the id comes from the player's saved active challenge, so an
            // ended challenge still lists its scores.
            string challengeId = challenge != null ? challenge.challengeId : LannodexSaveService.Instance.playerData.activeChallengeId;
            LannodexDynamoDB.Instance.GetChallengeScores(challengeId, scores =>
            {
                var lines = new System.Text.StringBuilder();
                for (int i = 0; i < scores.Count; i++)
                {
                    // The rank is the list index plus one, in the order the scores come back, and
                    // the player's own row says You. Example: "2. You 1200".
                    lines.Append(i + 1).Append(". ").Append(scores[i].playerId == playerId ? "You" : scores[i].playerName).Append(' ').Append(scores[i].score).Append('\n');
                }
                // TrimEnd drops the trailing newline; an empty score list leaves the text empty.
                m_scoresText.text = lines.ToString().TrimEnd();
            });
        }

        private void HandlePlayClicked()
        {
            // If no one listens to the event, the click does nothing.
            PlayButtonClickedEvent?.Invoke();
        }

        private void HandleHomeClicked()
        {
            HomeButtonClickedEvent?.Invoke();
        }

        private void HandleCollectClicked()
        {
            CollectButtonClickedEvent?.Invoke();
        }
    }
}
