/*
 * Drives the game through Session scripts to check challenge mode: a running challenge's
 * leaderboard, the score an endless-level win puts on it, and the chest for a rank in an ended
 * challenge. Downloaded builds the shared home in two passes. A first session writes the encrypted
 * challenge database into the cdn folder, plays once and quits. A second session starts from a
 * copy of that home with leaderboard records added to the cloud folder. Each test then taps, waits
 * and reads the screen or PlayerData from that second session.
 */
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class ChallengeTests
    {
        /// <summary>
        /// Marks the play-button tutorial, the shop popup and the quest tutorial as seen, so none
        /// of these flows intercepts the taps the tests make.
        /// </summary>
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true";

        /// <summary>
        /// A player whose last visit downloaded the challenges from the CDN, stored as the game stores
        /// them, and two others on the running one's board; on the title.
        /// </summary>
        internal static Session Downloaded(string moreSave = null, bool isOneRunning = true)
        {
            // This session only lets the game take up the downloaded file; it is disposed on
            // return, after the returned session's setup has copied its home. moreSave is appended
            // after a comma, so it must be further JSON members of the same save fragment.
            using (var first = new Session(Session.ReturningPlayer(12, Save + (moreSave == null ? string.Empty : ", " + moreSave))))
            {
                Directory.CreateDirectory(Path.Combine(first.Home, "cdn"));
                // The game's own Encrypt, called through the session, produces the file, so the
                // test never has to reproduce the format. With isOneRunning, "now" gets a window
                // lasting years; otherwise it gets a one-day window that has already closed.
                // "past" always has a closed one-month window.
                File.WriteAllText(Path.Combine(first.Home, "cdn", "ChallengeDatabase.json"), (string)first.Call("QuameVio.Encryption", "Encrypt",
                    "[{\"ID\": \"now\", \"startDateTime\": \"" + (isOneRunning ? "2026" : "2024") + "-01-01 00:00\", \"endDateTime\": \"" + (isOneRunning ? "2036" : "2024") + "-01-02 00:00\"}, " +
                    "{\"ID\": \"past\", \"startDateTime\": \"2025-01-01 00:00\", \"endDateTime\": \"2025-02-01 00:00\"}]"));
                // Playing once and quitting gives the game its chance to read the cdn file before
                // the home is copied.
                first.Run("tap playButton");
                first.Run("wait 1");
                first.Run("quit");
                return new Session(home =>
                {
                    // The copy comes first and the board is added afterwards, so the scores exist
                    // only in the returned session's home.
                    Session.CopyOf(first.Home)(home);
                    string board = Path.Combine(home, "cloud", "challengeScores");
                    Directory.CreateDirectory(board);
                    foreach (string challenge in new[] { "now", "past" })
                    {
                        // Each challenge gets two records, scoring 5 and 0, so a new score of 1
                        // ranks between them: "1." scores 5, "2. You 1", then 0.
                        File.WriteAllText(Path.Combine(board, challenge + "_a.json"), "{\"challengeId\": \"" + challenge + "\", \"playerId\": \"a\", \"playerName\": \"Ann\", \"score\": 5}");
                        File.WriteAllText(Path.Combine(board, challenge + "_b.json"), "{\"challengeId\": \"" + challenge + "\", \"playerId\": \"b\", \"playerName\": \"Bob\", \"score\": 0}");
                    }
                });
            }
        }

        [Fact]
        public void TheRunningChallengeShowsItsBoardOnceAndAnEndlessLevelWonScoresOnIt()
        {
            using (Session session = Downloaded())
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                Assert.Contains("1. Ann 5", session.Run("screen"));
                session.Run("tap HeftysChallengeLeaderboardPopup/playButton");
                session.Run("wait 1");
                Assert.StartsWith("scene: LannodexGameplay", session.Run("screen"));
                session.Run("tap playButton");
                // A shot at these board coordinates wins the level, which is endless level 1 here,
                // so the level record, the played list and challenge progress all become 1.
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
            // The save makes the player "b", ranked on the ended "past" challenge with progress 1,
            // and isOneRunning false closes "now" too, so the HUD icon leads to the ended
            // challenge's chest.
            using (Session session = Downloaded("\"playerId\": \"b\", \"activeChallengeId\": \"past\", \"challengeProgress\": 1", false))
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                session.Run("tap challengeModeHud/icon");
                session.Run("wait 1");
                session.Run("tap openChestButton");
                session.Run("wait 10");
                // After the chest opens and the wait, the reward is marked collected and the
                // reward popup has closed; a second collection is blocked by this flag.
                Assert.True((bool)session.PlayerData.challengeRewardCollected);
                Assert.Null(session.Active("RewardSequencePopup"));
            }
        }
    }
}
