/*
 * Drives the game's quest flow through a Session: each test starts the collection scene or a level
 * from a save fragment, taps named objects and checks on-screen text, the collection state
 * machine's state and the player data. Save marks the early tutorials as done, and Quest adds an
 * active quest with a chosen progress and expiration, so a test can start mid-quest, expired or
 * still running. CollectionState reads the active state name of the PlayMaker FSM on the
 * CollectionController object.
 */
using System.Linq;
using Xunit;

namespace Lannodex.Tests
{
    public class PapaQuestTests
    {
        /// <summary>
        /// A list of JSON fields with no outer braces, so that Quest can append more fields after a
        /// leading comma.
        /// </summary>
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\", \"INITIAL_LOCATION_FTUE\"], " +
                                    "\"UnlockedCollectionLocations\": [\"villageLocation\", \"winterLocation\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true";

        /// <summary>
        /// Adds an active win5 quest to Save. Progress goes in as a raw number and expiration as a
        /// quoted string the game reads as a date. For example, Quest(1,
        /// "2000-01-01T00:00:00+00:00") gives a quest already expired at progress 1.
        /// </summary>
        private static string Quest(int progress, string expiration)
        {
            return Save + ", \"papaQuestFtueSeen\": true, \"papaQuestFirstQuestPlayed\": true, \"activePapaQuestId\": \"win5\", \"activePapaQuestCohortName\": \"CONTROL\", " +
                   "\"activePapaQuestProgress\": " + progress + ", \"activePapaQuestExpiration\": \"" + expiration + "\"";
        }

        /// <summary>The state the collection's state machine is in.</summary>
        internal static string CollectionState(Session session)
        {
            object controller = session.Call("UnityEngine.GameObject", "Find", "CollectionController");
            // The PlayMakerFSM type is looked up in the controller's own assembly, so it is the
            // copy loaded in the session's load context that GetComponent matches against.
            dynamic fsm = ((dynamic)controller).GetComponent(controller.GetType().Assembly.GetType("PlayMakerFSM"));
            return fsm.Fsm.ActiveStateName;
        }

        [Fact]
        public void TheFirstQuestIsTaughtThenPaidToFinishAndItsJeweledChestIsGranted()
        {
            // The first quest's day runs from the UTC clock whatever the device's time zone.
            string timeZone = System.Environment.GetEnvironmentVariable("TZ");
            // Setting TZ to a zone far from UTC and clearing TimeZoneInfo's cache makes the
            // runtime pick up the new zone for this session.
            System.Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            System.TimeZoneInfo.ClearCachedData();
            try
            {
                using (Session session = CollectionTests.Collection(39, Save))
                {
                    Assert.True(((System.DateTimeOffset)session.PlayerData.activePapaQuestExpiration) > System.DateTimeOffset.UtcNow.AddHours(23));
                }
            }
            finally
            {
                // The zone is restored even when the assertion fails, so that later tests, which
                // run one at a time, don't inherit it.
                System.Environment.SetEnvironmentVariable("TZ", timeZone);
                System.TimeZoneInfo.ClearCachedData();
            }
            using (Session session = CollectionTests.Collection(39, Save))
            {
                // The save has no quest, so the first quest is the one assigned at start.
                Assert.Equal("first_papas_quest", (string)session.PlayerData.activePapaQuestId);
                session.Run("tap FtuePapaQuests/closeButton");
                session.Run("wait 1");
                session.Run("tap PapaQuestHUD");
                session.Run("wait 1");
                Assert.Contains("progressText text=\"0/3\"", session.Run("screen"));
                session.Run("tap PayToWinButton");
                session.Run("wait 1");
                Assert.Contains("300", session.Active("buttonAmountText"));
                session.Run("tap PapaQuestPaytoAdvancePopup/PayToWinButton");
                session.Run("wait 1");
                session.Run("tap openChestButton");
                session.Run("wait 5");

                Assert.Contains("text=\"200\"", session.Active("coinsText"));
                // quantities is reached through dynamic, so it is cast to IDictionary to read its
                // keys as strings.
                Assert.Contains("StarShower", ((System.Collections.IDictionary)session.PlayerData.boosterInventory.quantities).Keys.Cast<object>().Select(k => k.ToString()));
                Assert.NotEqual("first_papas_quest", (string)session.PlayerData.activePapaQuestId);
            }
        }

        [Fact]
        public void AnExpiredQuestIsExtendedForItsRisingCostAndPayingToFinishWithTooFewCoinsOpensTheStore()
        {
            // An expiration in 2000 means the quest has expired on start, so the failed popup is
            // up and the state machine waits in PapaQuestHud.
            using (Session session = CollectionTests.Collection(39, Quest(1, "2000-01-01T00:00:00+00:00")))
            {
                Assert.Contains("200", session.Active("extendCostText"));
                Assert.Equal("PapaQuestHud", CollectionState(session));
                session.Run("tap PapaQuestPopupFailed/extendButton");
                session.Run("wait 1");
                Assert.Equal("Idle", CollectionState(session));
                Assert.Contains("text=\"300\"", session.Active("coinsText"));
                Assert.Equal(1, (int)session.PlayerData.activePapaQuestExtentions);
                Assert.True(((System.DateTimeOffset)session.PlayerData.activePapaQuestExpiration) > System.DateTimeOffset.UtcNow.AddHours(23));

                // Four levels left at 100 coins each, with 300 coins.
                session.Run("tap PapaQuestHUD");
                session.Run("wait 1");
                session.Run("tap PayToWinButton");
                session.Run("wait 1");
                Assert.Contains("400", session.Active("buttonAmountText"));
                session.Run("tap PapaQuestPaytoAdvancePopup/PayToWinButton");
                session.Run("wait 1");
                // Only 300 coins are held against a cost of 400, so the store opens instead, and
                // progress stays at 1.
                Assert.NotNull(session.Active("CoinStorePopup"));
                Assert.Equal(1, (int)session.PlayerData.activePapaQuestProgress);
            }
            // Given up, the quest is not followed by the first quest again, the only other one.
            using (Session session = CollectionTests.Collection(39, Quest(1, "2000-01-01T00:00:00+00:00")))
            {
                // Closing the failed popup gives up the quest, which leaves activePapaQuestId as
                // an empty string rather than the first quest's id.
                session.Run("tap PapaQuestPopupFailed/closeButton");
                session.Run("wait 1");
                Assert.Equal("Idle", CollectionState(session));
                Assert.Equal("", (string)session.PlayerData.activePapaQuestId);
            }
        }

        [Fact]
        public void AWonLevelMovesTheQuestOnInTheVictoryFlow()
        {
            // An expiration in 2100 keeps the quest active through the level. Progress starts at 1
            // of win5's 5 levels.
            using (Session session = Session.BeforeLevel(WinTests.Level, 5, Quest(1, "2100-01-01T00:00:00+00:00")))
            {
                session.Run("tap playButton");
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 1");
                // Winning one level moves progress from 1 to 2, and the HUD shows 2/5 before the
                // tally popup follows.
                Assert.Equal(2, (int)session.PlayerData.activePapaQuestProgress);
                Assert.Contains("2/5", session.Active("progressText"));
                session.Run("wait 3");
                Assert.NotNull(session.Active("MissionTallyPopup"));
            }
        }
    }
}
