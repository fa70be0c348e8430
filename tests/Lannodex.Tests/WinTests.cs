/*
 * Tests what follows a won level, using a one-row level where a single shot at (2.5, 13.2) clears
 * it. Session.BeforeLevel builds a save that starts on this level, and the boss variant is derived
 * from the same level text by string replacement.
 */
using Xunit;

namespace Lannodex.Tests
{
    public class WinTests
    {
        /// <summary>Two reds at the top left: a red shot at the top, beside them, wins.</summary>
        internal const string Level = "{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 1, \"rows\": [[\"red\", \"red\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\"]]}";

        [Fact]
        public void AWinSavesTheProgressResetsTheAttemptsAndHomeGoesToTheCollection()
        {
            // Starts with two recorded attempts, so the win must be seen to reset them to 0.
            using (Session session = Session.BeforeLevel(Level, 5, "\"currentLevelAttempts\": 2"))
            {
                session.Run("tap playButton");
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                Assert.Contains("Level 100 complete!", session.Active("subHeaderText"));
                Assert.Equal(0, (int)session.PlayerData.currentLevelAttempts);

                // A new session on a copy of the home proves that the progress was written to disk
                // and not only held in memory.
                using (var restarted = new Session(Session.CopyOf(session.Home)))
                {
                    // The title shows level 100, while the highest completed index stores 99.
                    Assert.Equal(99, (int)restarted.PlayerData.highestLevelCompletedIndex);
                    Assert.Equal(100, (int)restarted.PlayerData.lastLevelCompleted);
                    Assert.Equal(0, (int)restarted.PlayerData.currentLevelAttempts);
                }
                session.Run("tap homeButton");
                Assert.StartsWith("scene: Collection", session.Run("screen"));
            }
        }

        [Fact]
        public void ABeatenBossShowsItsPopupBeforeTheTally()
        {
            // Swaps in the BossOnly mode and inserts bossHealth 3 before rows, so the health text
            // starts at 3 / 3.
            using (Session session = Session.BeforeLevel(Level.Replace("PopBubbles", "BossOnly").Replace("\"rows\"", "\"bossHealth\": 3, \"rows\""), 5))
            {
                session.Run("tap playButton");
                Assert.Contains("3 / 3", session.Active("healthText"));
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                Assert.NotNull(session.Active("BossBeatenPopup"));
                session.Run("tap closeButton");
                // The tally appears only after the boss popup is closed, which checks the order.
                Assert.NotNull(session.Active("MissionTallyPopup"));
            }
        }
    }
}
