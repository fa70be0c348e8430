/*
 * Checks what losing costs: hearts, second chances and their coin prices, heart refills, unlimited
 * hearts, and leaving a level by backgrounding or quitting. Most tests go through Lost. It seeds
 * hearts, a heart timer starting now and a coin balance, starts the one-bubble Level and fires its
 * only shot, leaving the second-chance popup up. Results are read through PlayerData and also from
 * the JSON files under the session's device folder.
 */
using System;
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class LoseTests
    {
        /// <summary>One bubble to shoot at a board whose item no bubble holds: the level can only be lost.</summary>
        internal const string Level = "{\"GameMode\": \"RescueMivilin\", \"bubbleCount\": 1, \"objectives\": [{\"stringId\": \"mivilin\", \"totalQuantity\": 1}], " +
                                     "\"rows\": [[\"red\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"blue\"]]}";

        /// <summary>A player with these hearts (the last one lost now) and coins, who has just run out of bubbles.</summary>
        private static Session Lost(int hearts, int coins, string moreSave = null)
        {
            // The coin balance is seeded as one start transaction; moreSave, when given, is
            // appended after a comma to the same fragment.
            Session session = Session.BeforeLevel(Level, 5, "\"hearts\": " + hearts + ", \"heartReplenishStartTime\": \"" + DateTime.UtcNow.ToString("o") +
                                                            "\", \"coinTransactions\": {\"start\": " + coins + "}" + (moreSave == null ? string.Empty : ", " + moreSave));
            session.Run("tap playButton");
            // The only bubble is spent without meeting the objective, so the second-chance popup
            // must appear.
            session.Shoot(5, 8);
            Assert.NotNull(session.Active("SecondChancePopup"));
            return session;
        }

        [Fact]
        public void DecliningTheSecondChanceTakesAHeartAndTheLosePopupReplays()
        {
            using (Session session = Lost(5, 0))
            {
                // Declining costs one heart: 5 becomes 4 both on screen and in PlayerData.
                session.Run("tap cancelButton");
                Assert.Contains("text=\"4\"", session.Active("heartCountText"));
                Assert.Equal(4, (int)session.PlayerData.hearts);
                // Confirm on the lose popup replays, reopening the level's info popup with its
                // header.
                session.Run("tap confirmButton");
                session.Run("wait 1");
                Assert.Contains("Level 100", session.Active("levelHeaderText"));
            }
        }

        [Fact]
        public void TheFirstSecondChanceIsFreeAndEachBoughtOneCostsMore()
        {
            using (Session session = Lost(5, 300))
            {
                // Before any freebie is used the free button is offered; it restores 5 bubbles and
                // records the freebie as spent.
                Assert.NotNull(session.Active("freebeeButton"));
                session.Run("tap freebeeButton");
                Assert.Null(session.Active("SecondChancePopup"));
                Assert.Contains("text=\"5\"", session.Active("bubblesLeftText"));
                Assert.True((bool)session.PlayerData.usedFreebeeSecondChance);
                // Five misses use up the restored bubbles to bring the popup back.
                for (int i = 0; i < 5; i++)
                {
                    session.Shoot(5, 8);
                }

                Assert.Null(session.Active("freebeeButton"));
                // Worked: the first bought chance costs 90, so 300 - 90 leaves 210, and the next
                // offer rises to 150.
                Assert.Contains("text=\"90\"", session.Active("costText"));
                session.Run("tap confirmButton");
                Assert.Equal(210, (int)session.PlayerData.GetCoins());
                for (int i = 0; i < 5; i++)
                {
                    session.Shoot(5, 8);
                }
                Assert.Contains("text=\"150\"", session.Active("costText"));
            }
        }

        [Fact]
        public void UnlimitedHeartsKeepTheHeartAndAHeartComesBackAfterItsInterval()
        {
            // Unlimited hearts running an hour ahead mean declining keeps all 5 hearts.
            using (Session session = Lost(5, 0, "\"unlimitedHeartsEndTime\": \"" + DateTime.UtcNow.AddHours(1).ToString("o") + "\""))
            {
                session.Run("tap cancelButton");
                Assert.Equal(5, (int)session.PlayerData.hearts);
            }
            // Worked: a timer started 31 minutes ago has passed its 30 minute interval, so 3
            // hearts become 4. Declining the second chance then brings the count back to 3.
            using (Session session = Session.BeforeLevel(Level, 5, "\"hearts\": 3, \"heartReplenishStartTime\": \"" + DateTime.UtcNow.AddMinutes(-31).ToString("o") + "\""))
            {
                session.Run("tap playButton");
                session.Shoot(5, 8);
                session.Run("tap cancelButton");
                Assert.Contains("text=\"3\"", session.Active("heartCountText"));
            }
        }

        /// <summary>A save past the collection's tutorials with no heart left, the next one due in 30 minutes.</summary>
        internal static string NoHeartsSave
        {
            get
            {
                // The timer starts when the property is read, so a heart is due almost a full 30
                // minutes later.
                return "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true, " +
                       "\"hearts\": 0, \"heartReplenishStartTime\": \"" + DateTime.UtcNow.ToString("o") + "\"";
            }
        }

        [Fact]
        public void WithNoHeartsLeftTheRefillNeedsItsCoins()
        {
            using (Session session = Lost(1, 50))
            {
                // Declining the last heart leaves 0; replaying then opens the no-hearts popup, and
                // its timer reads 29:5x because a few seconds passed since the timer started.
                session.Run("tap cancelButton");
                session.Run("tap confirmButton");
                Assert.NotNull(session.Active("NoHeartsPopup"));
                Assert.Contains("29:5", session.Active("heartTimerText"));
                // Confirm asks for a refill; 50 coins are not enough, so the coin store opens and
                // hearts stay at 0.
                session.Run("tap confirmButton");
                Assert.NotNull(session.Active("CoinStorePopup"));
                Assert.Equal(0, (int)session.PlayerData.hearts);
            }
            // Play with no heart left asks for one first; the refill goes on to the level.
            using (Session session = CollectionTests.Collection(12, NoHeartsSave))
            {
                session.Run("tap playButton");
                Assert.NotNull(session.Active("NoHeartsPopup"));
                // The popup opens over the collection scene, before any level is loaded.
                Assert.StartsWith("scene: Collection", session.Run("screen"));
                session.Run("tap confirmButton");
                Assert.Equal(5, (int)session.PlayerData.hearts);
                // After the refill, hearts are full at 5 and the balance reads 400.
                Assert.Equal(400, (int)session.PlayerData.GetCoins());
                session.Run("wait 1");
                Assert.NotNull(session.Active("LevelInfoPopup"));
            }
        }

        [Fact]
        public void LeavingTheAppBeforeTheFirstShotTakesAHeartAndRefundsTheBoosters()
        {
            using (Session session = Session.BeforeLevel(Level, 5, "\"hearts\": 5, \"boosterInventory\": {\"quantities\": {\"MoreBubbles\": 1}}"))
            {
                // The booster is picked on the info popup and taken from the inventory when play
                // starts, leaving 0.
                session.Run("tap moreBubblesButton");
                session.Run("tap playButton");
                Assert.Equal(0, (int)session.PlayerData.GetTotalBoosters());
                session.Run("background");
                // Backgrounding writes the save as a loss: one heart gone (4) and the booster
                // refunded (1). Spaces are stripped so the check ignores formatting.
                string save = File.ReadAllText(Path.Combine(session.Home, "device", "LannodexPlayerData.json")).Replace(" ", "");
                Assert.Contains("\"hearts\":4", save);
                Assert.Equal(1, (int)session.PlayerData.GetTotalBoosters());
                // Coming back undoes both: hearts return to 5 and the booster is taken again.
                session.Run("foreground");
                Assert.Equal(5, (int)session.PlayerData.hearts);
                Assert.Equal(0, (int)session.PlayerData.GetTotalBoosters());
            }
            // With unlimited hearts no heart is taken, but the refunded boosters are still taken back.
            using (Session session = Session.BeforeLevel(Level, 5, "\"unlimitedHeartsEndTime\": \"" + DateTime.UtcNow.AddHours(1).ToString("o") +
                                                                   "\", \"boosterInventory\": {\"quantities\": {\"MoreBubbles\": 1}}"))
            {
                session.Run("tap moreBubblesButton");
                session.Run("tap playButton");
                // Two background-foreground cycles check that refunds do not pile up; the booster
                // total must end at 0.
                session.Run("background");
                session.Run("foreground");
                session.Run("background");
                session.Run("foreground");
                Assert.Equal(0, (int)session.PlayerData.GetTotalBoosters());
            }
        }

        [Fact]
        public void PauseTogglesTheMusicAndQuittingAsksFirstThenTakesAHeart()
        {
            // Five bubbles instead of one, so the first shot leaves the level running and Escape
            // can pause it.
            using (Session session = Session.BeforeLevel(Level.Replace("\"bubbleCount\": 1", "\"bubbleCount\": 5"), 5, "\"hearts\": 5"))
            {
                session.Run("tap playButton");
                session.Shoot(5, 8);
                session.Run("key Escape");
                Assert.NotNull(session.Active("PausePopup"));
                session.Run("tap bgmToggle");
                // The music toggle must write bgmVolume 0 into PlayerPrefs.json straight away.
                Assert.Contains("\"bgmVolume\":0", File.ReadAllText(Path.Combine(session.Home, "device", "PlayerPrefs.json")).Replace(" ", ""));
                session.Run("tap quitButton");
                // Quit asks first, and only confirming shows the lose popup and takes a heart, 5
                // to 4.
                Assert.NotNull(session.Active("LoseHeartWarningPopup"));
                session.Run("tap confirmButton");
                Assert.NotNull(session.Active("LosePopup"));
                Assert.Equal(4, (int)session.PlayerData.hearts);
            }
        }
    }
}
