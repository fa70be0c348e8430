/*
 * Tests that the level table from the CDN sets a level's bubble count by the player's cohort. The
 * table is encrypted by the game's own Encrypt in a throwaway session, then written into the new
 * session's home before it starts, so the game reads it as it would a downloaded file.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace Lannodex.Tests
{
    public class ABTestingTests
    {
        private const string Table = "Level,CONTROL,B\n2,30,12\n4,31,\n";

        /// <summary>A player before level 2, with the CDN's table of bubble counts, stored as the game stores it.</summary>
        private static Session WithTable()
        {
            string table;
            using (var first = new Session())
            {
                table = (string)first.Call("QuameVio.Encryption", "Encrypt", Table);
            }
            return new Session(home =>
            {
                // The returning player's save, with the play-button tutorial listed as completed,
                // is written first; the encrypted table then goes under cdn.
                Session.ReturningPlayer(0, "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"]")(home);
                Directory.CreateDirectory(Path.Combine(home, "cdn"));
                File.WriteAllText(Path.Combine(home, "cdn", "LevelTesting.csv"), table);
            });
        }

        private static int BubbleCount(Session session, int levelNumber)
        {
            object level = session.Call("QuameVio.ExampleProject.LevelDatabase", "GetLevelData", levelNumber);
            // The level data comes back as an object of the game's assembly, so its bubbleCount is
            // read by reflection.
            return (int)level.GetType().GetProperty("bubbleCount").GetValue(level);
        }

        [Fact]
        public void ALevelInTheTableStartsWithTheCountOfThePlayersCohort()
        {
            using (Session session = WithTable())
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                session.Run("tap playButton");
                session.Run("wait 2");
                session.Run("tap playButton");
                // With no cohort set, level 2 takes the CONTROL column's 30 rather than the B
                // column's 12.
                Assert.Contains("text=\"30\"", session.Active("bubblesLeftText"));
            }
        }

        [Fact]
        public void ACohortColumnWinsItsEmptyCellFallsBackToControlAndALevelNotInTheTableKeepsItsCount()
        {
            using (Session session = WithTable())
            {
                Assembly game = session.Call("QuameVio.ExampleProject.LevelDatabase", "GetLevelData", 2).GetType().Assembly;
                // Puts this player in cohort B by writing straight into the game's private
                // constants dictionary.
                var constants = (Dictionary<string, string>)game.GetType("GameConstants").GetField("s_constants", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                constants["LEVEL_DATA_GROUP"] = "B";
                // Row 2 has 12 under B; row 4's B cell is empty, so CONTROL's 31 is used; level 3
                // has no row and keeps its own 25.
                Assert.Equal(12, BubbleCount(session, 2));
                Assert.Equal(31, BubbleCount(session, 4));
                Assert.Equal(25, BubbleCount(session, 3));
            }
        }
    }
}
