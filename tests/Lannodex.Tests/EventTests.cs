using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class EventTests
    {
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\", \"INITIAL_LOCATION_FTUE\"], " +
                                    "\"UnlockedCollectionLocations\": [\"villageLocation\", \"winterLocation\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true, " +
                                    "\"papaQuestFtueSeen\": true, \"papaQuestFirstQuestPlayed\": true";

        /// <summary>The collection, with level 100 as the test's CDN file, for Play to start as the next level's place.</summary>
        private static Session Collection(int highestLevelCompletedIndex, string save, string level)
        {
            var session = new Session(home =>
            {
                Session.ReturningPlayer(highestLevelCompletedIndex, save)(home);
                Directory.CreateDirectory(Path.Combine(home, "cdn"));
                File.WriteAllText(Path.Combine(home, "cdn", "Levels100.json"), "{\"100\": " + level + "}");
            });
            session.Run("tap playButton");
            session.Run("wait 1");
            return session;
        }

        private static void PlayLevel100(Session session)
        {
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "SetLevelConfiguration", "levelIndex", 99);
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "PlayLevel", "LannodexGameplay");
            session.Run("wait 1");
            session.Run("tap playButton");
        }

        [Fact]
        public void TheSeasonalEventCountsItsColoursPoppedShowsThemAfterAWinAndItsCompletionIsRewarded()
        {
            using (Session session = Collection(19, Save, WinTests.Level))
            {
                Assert.Equal("redPops", (string)session.PlayerData.activeSeasonalEventId);
                Assert.Contains("0/50", session.Active("progressText"));
                // Two reds on the board and a red shot: three reds count.
                PlayLevel100(session);
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                Assert.Equal(3, (int)session.PlayerData.activeSeasonalEventProgress);
                Assert.Contains("0 > 3 / 50", session.Active("progressText"));
            }
            using (Session session = CollectionTests.Collection(19, Save + ", \"activeSeasonalEventId\": \"redPops\", \"activeSeasonalEventCohortName\": \"CONTROL\", \"activeSeasonalEventProgress\": 50"))
            {
                session.Run("tap openChestButton");
                session.Run("wait 5");
                Assert.NotNull(session.Active("SeasonalEventCompletedPopup"));
                Assert.Contains("redPops", (List<string>)session.PlayerData.seasonalEventsPlayed);
                Assert.True((int)session.PlayerData.GetCoins() > 500);
            }
        }
    }
}
