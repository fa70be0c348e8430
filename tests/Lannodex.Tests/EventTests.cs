/*
 * Checks the seasonal, streak and minimap events. Collection builds a returning player whose cdn
 * folder serves Levels100.json with one test level under the key "100", then taps Play into the
 * collection. PlayLevel100 makes the game start that level by calling its initializer directly.
 * WinTests.Level won with a shot at (2.5, 13.2) gives a win; LoseTests.Level played with a shot at
 * (5, 8) and then cancelled gives a loss. The minimap test switches the thread's culture and
 * restores it in finally.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Marks every tutorial and the quest intro as seen and unlocks both locations, so no popup
        /// stands between the collection and the events under test.
        /// </summary>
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
            // The level index is set before PlayLevel loads the gameplay scene, so the scene
            // starts on index 99, the level taken from the test's file. The later tap on
            // playButton starts it.
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "SetLevelConfiguration", "levelIndex", 99);
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "PlayLevel", "LannodexGameplay");
            session.Run("wait 1");
            session.Run("tap playButton");
        }

        [Fact]
        public void TheSeasonalEventCountsItsColoursPoppedShowsThemAfterAWinAndItsCompletionIsRewarded()
        {
            // At completed index 19 the player is in the redPops event at 0 of 50.
            using (Session session = Collection(19, Save, WinTests.Level))
            {
                Assert.Equal("redPops", (string)session.PlayerData.activeSeasonalEventId);
                Assert.Contains("0/50", session.Active("progressText"));
                // Two reds on the board and a red shot: three reds count.
                PlayLevel100(session);
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                // The progress text shows the old value, then the new one over the target, so 0
                // then 3 gives "0 > 3 / 50".
                Assert.Equal(3, (int)session.PlayerData.activeSeasonalEventProgress);
                Assert.Contains("0 > 3 / 50", session.Active("progressText"));
            }
            // A fresh home whose progress already equals the target of 50: opening the chest
            // completes the event, records it as played and adds coins above the 500 starter.
            using (Session session = CollectionTests.Collection(19, Save + ", \"activeSeasonalEventId\": \"redPops\", \"activeSeasonalEventCohortName\": \"CONTROL\", \"activeSeasonalEventProgress\": 50"))
            {
                session.Run("tap openChestButton");
                session.Run("wait 5");
                Assert.NotNull(session.Active("SeasonalEventCompletedPopup"));
                Assert.Contains("redPops", (List<string>)session.PlayerData.seasonalEventsPlayed);
                Assert.True((int)session.PlayerData.GetCoins() > 500);
            }
        }

        [Fact]
        public void AStreakWinRisesAStepWithItsBoosterALossDropsOneButNotBelowNoneAndAnEndedEventResets()
        {
            // At completed index 24 the streak event is current; a win raises progress from 0 to 1
            // and adds one booster kind to the inventory.
            using (Session session = Collection(24, Save, WinTests.Level))
            {
                Assert.Equal("streak2026", (string)session.PlayerData.currentStreakEventId);
                PlayLevel100(session);
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                Assert.Equal(1, (int)session.PlayerData.currentStreakProgress);
                Assert.Equal(1, (int)session.PlayerData.boosterInventory.quantities.Count);
                // Closing the victory flow popup is what brings up the streak popup.
                session.Run("tap SeasonalEventVictoryFlowPopup/closeButton");
                Assert.NotNull(session.Active("StreakEventPopup"));
            }
            // A loss lowers progress by one without going below zero: 2 becomes 1, and 0 stays 0,
            // as Math.Max(0, progress - 1) expects.
            foreach (int progress in new[] { 2, 0 })
            {
                string streak = Save + ", \"currentStreakEventId\": \"streak2026\", \"currentStreakProgress\": " + progress;
                using (Session session = Collection(24, streak, LoseTests.Level))
                {
                    PlayLevel100(session);
                    session.Shoot(5, 8);
                    // The cancel tap ends the lost attempt; the drop is checked only after it.
                    session.Run("tap cancelButton");
                    Assert.Equal(System.Math.Max(0, progress - 1), (int)session.PlayerData.currentStreakProgress);
                }
            }
            // The save names a streak id other than the current one; tapping the HUD shows the
            // ended popup and clears both progress and id.
            using (Session session = Collection(24, Save + ", \"currentStreakEventId\": \"streak2025\", \"currentStreakProgress\": 1", WinTests.Level))
            {
                session.Run("tap hudButton");
                Assert.NotNull(session.Active("StreakEventEndedPopup"));
                Assert.Equal(0, (int)session.PlayerData.currentStreakProgress);
                Assert.Equal("", (string)session.PlayerData.currentStreakEventId);
            }
        }

        [Fact]
        public void TheMinimapEventFromTheCdnIsPlayedLevelByLevelToItsRewardAndCompletion()
        {
            // The dates are month first whatever the device's culture: 12/31 has no day-first reading.
            const string Minimap = "[{\"name\": \"CONTROL\", \"minimapEvents\": [{\"ID\": \"m1\", \"requiredLevel\": 1, \"rewardDataId\": \"MinimapReward\", " +
                                   "\"startDateTime\": \"01/01/2026 00:00:00\", \"endDateTime\": \"12/31/2035 00:00:00\", " +
                                   "\"levelsFileList\": [\"minimap1.json\", \"minimap2.json\"]}]}]";
            // CurrentCulture is set on the running thread, so the old value is kept and restored
            // in finally, so that later tests on that thread keep their culture. de-DE reads dates
            // day first.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The first session only writes the encrypted minimap database and the two level
                // files its list names, then quits. Each loop pass copies this home, so both
                // endings start from progress 0.
                using (var first = new Session(Session.ReturningPlayer(19, Save)))
                {
                    string cdn = Path.Combine(first.Home, "cdn");
                    Directory.CreateDirectory(cdn);
                    File.WriteAllText(Path.Combine(cdn, "MinimapEventDatabase.json"), (string)first.Call("QuameVio.Encryption", "Encrypt", Minimap));
                    File.WriteAllText(Path.Combine(cdn, "minimap1.json"), WinTests.Level);
                    File.WriteAllText(Path.Combine(cdn, "minimap2.json"), WinTests.Level);
                    first.Run("quit");
                    // The completion popup is closed, or shared while offline: either way the event ends.
                    foreach (bool shareOffline in new[] { false, true })
                    {
                        using (var session = new Session(Session.CopyOf(first.Home)))
                        {
                            session.Run("wait 1");
                            session.Run("tap playButton");
                            session.Run("wait 1");
                            session.Run("tap minimapHud/button");
                            // Each of the two listed level files is played once in order, and
                            // progress counts 1, then 2.
                            for (int level = 1; level <= 2; level++)
                            {
                                Assert.StartsWith("scene: LannodexMiniMap", session.Run("screen"));
                                session.Run("tap playButton");
                                session.Run("wait 1");
                                session.Run("tap playButton");
                                session.Shoot(2.5f, 13.2f);
                                session.Run("wait 3");
                                Assert.Equal(level, (int)session.PlayerData.activeMinimapEventProgress);
                                session.Run("tap LannodexMinimapEventWinPopup/closeButton");
                                session.Run("wait 1");
                            }
                            // Back in the collection after the last level, the chest completes the
                            // event.
                            session.Run("tap homeButton");
                            session.Run("wait 1");
                            session.Run("tap openChestButton");
                            session.Run("wait 5");
                            Assert.NotNull(session.Active("LannodexMinimapEventCompletedPopup"));
                            if (shareOffline)
                            {
                                // Sharing while offline brings up NoInternetPopup; closing that
                                // also closes the completion popup.
                                session.Run("offline");
                                session.Run("tap LannodexMinimapEventCompletedPopup/shareButton");
                                session.Run("wait 1");
                                session.Run("tap NoInternetPopup/closeButton");
                                Assert.Null(session.Active("LannodexMinimapEventCompletedPopup"));
                            }
                            else
                            {
                                session.Run("tap LannodexMinimapEventCompletedPopup/closeButton");
                            }
                            // Both endings record m1 as played and remove the minimap HUD.
                            Assert.Contains("m1", (List<string>)session.PlayerData.minimapEventsPlayed);
                            Assert.Null(session.Active("minimapHud"));
                        }
                    }
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
