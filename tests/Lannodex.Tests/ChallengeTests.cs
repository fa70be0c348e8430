using System;
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class ChallengeTests
    {
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true";

        /// <summary>A player with the challenges downloaded, and two others on the running one's board.</summary>
        private static Action<string> Home(string moreSave = null, bool isOneRunning = true)
        {
            return home =>
            {
                Session.ReturningPlayer(12, Save + (moreSave == null ? string.Empty : ", " + moreSave))(home);
                Directory.CreateDirectory(Path.Combine(home, "device", "cdn"));
                File.WriteAllText(Path.Combine(home, "device", "cdn", "ChallengeDatabase.json"),
                    "[{\"ID\": \"now\", \"startDateTime\": \"" + (isOneRunning ? "2026" : "2024") + "-01-01 00:00\", \"endDateTime\": \"" + (isOneRunning ? "2036" : "2024") + "-01-02 00:00\"}, " +
                    "{\"ID\": \"past\", \"startDateTime\": \"2025-01-01 00:00\", \"endDateTime\": \"2025-02-01 00:00\"}]");
                string board = Path.Combine(home, "cloud", "challengeScores");
                Directory.CreateDirectory(board);
                foreach (string challenge in new[] { "now", "past" })
                {
                    File.WriteAllText(Path.Combine(board, challenge + "_a.json"), "{\"challengeId\": \"" + challenge + "\", \"playerId\": \"a\", \"playerName\": \"Ann\", \"score\": 5}");
                    File.WriteAllText(Path.Combine(board, challenge + "_b.json"), "{\"challengeId\": \"" + challenge + "\", \"playerId\": \"b\", \"playerName\": \"Bob\", \"score\": 0}");
                }
            };
        }

        [Fact]
        public void TheRunningChallengeShowsItsBoardOnceAndAnEndlessLevelWonScoresOnIt()
        {
            using (var session = new Session(Home()))
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                Assert.Contains("1. Ann 5", session.Run("screen"));
                session.Run("tap HeftysChallengeLeaderboardPopup/playButton");
                session.Run("wait 1");
                Assert.StartsWith("scene: LannodexGameplay", session.Run("screen"));
                session.Run("tap playButton");
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                Assert.Equal(1, (int)session.PlayerData.highestInfinityLevelCompleted);
                Assert.Contains("easy,1", (System.Collections.Generic.List<string>)session.PlayerData.infinityLevelsPlayed);
                Assert.Equal(1, (int)session.PlayerData.challengeProgress);
                Assert.Contains("2. You 1", session.Run("screen"));
            }
        }

        [Fact]
        public void AnEndedChallengesRankGivesItsChestOnce()
        {
            using (var session = new Session(Home("\"playerId\": \"b\", \"activeChallengeId\": \"past\", \"challengeProgress\": 1", false)))
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                session.Run("tap challengeModeHud/icon");
                session.Run("wait 1");
                session.Run("tap openChestButton");
                session.Run("wait 10");
                Assert.True((bool)session.PlayerData.challengeRewardCollected);
                Assert.Null(session.Active("RewardSequencePopup"));
            }
        }
    }
}
