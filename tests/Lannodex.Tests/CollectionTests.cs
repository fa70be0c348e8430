/*
 * Checks the step from the title to the collection scene: the starter coins are given on the first
 * visit only, placemat NPCs appear at their saved tiles, and the location tutorial and the
 * Facebook connect popup depend on the player's level. Collection is also used by other test
 * classes. It builds a returning player, taps Play, asserts the collection scene and hands back
 * the session, which the caller must dispose.
 */
using Xunit;

namespace Lannodex.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Places one NPC at tile 25,13 of villageLocation; the test finds it by the node name
        /// "PapaMivilin tile 25,13".
        /// </summary>
        private const string Placemat = "\"placematPositions\": {\"npcs\": [{\"uniqueNpcId\": \"PapaMivilin\", \"npcId\": \"PapaMivilin\", " +
                                        "\"location\": \"villageLocation\", \"tilePosition\": {\"x\": 25, \"y\": 13}}]}";

        private const string PlayTutorialDone = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"]";

        internal static Session Collection(int highestLevelCompletedIndex, string moreSave)
        {
            // The assert makes the calling test fail here if Play leads anywhere else, so callers
            // can rely on starting in the collection.
            var session = new Session(Session.ReturningPlayer(highestLevelCompletedIndex, moreSave));
            session.Run("tap playButton");
            session.Run("wait 1");
            Assert.StartsWith("scene: Collection", session.Run("screen"));
            return session;
        }

        [Fact]
        public void TheTitleLeadsToTheCollectionWhoseFirstVisitGivesTheStarterCoinsOnce()
        {
            using (Session session = Collection(2, Placemat))
            {
                // 500 is the starter grant on this first visit.
                Assert.Contains("text=\"500\"", session.Active("coinsText"));
                Assert.NotNull(session.Active("PapaMivilin tile 25,13"));
                Assert.Contains("Tap Play", session.Active("localizer"));

                // A second session on a copy of the home stands for a later launch: the coins are
                // still 500 and no tutorial popup shows, so nothing is granted twice.
                using (var again = new Session(Session.CopyOf(session.Home)))
                {
                    again.Run("tap playButton");
                    again.Run("wait 1");
                    Assert.Contains("text=\"500\"", again.Active("coinsText"));
                    Assert.Null(again.Active("FtueOnePanelPopup"));
                    // A completed index of 2 means three levels are done, so the next level is
                    // shown as "Level 4".
                    again.Run("tap playButton");
                    again.Run("wait 1");
                    Assert.Contains("Level 4", again.Active("levelHeaderText"));
                }
            }
        }

        [Fact]
        public void TheMachineBranchesOnTheLocationTutorialAndShowsTheFacebookPopupAtItsLevels()
        {
            // At completed index 34 the winter location is unlocked, its tutorial is marked done
            // and no connect popup shows; at index 4 none of that happens, but the popup does.
            using (Session session = Collection(34, PlayTutorialDone))
            {
                Assert.Contains("winterLocation", (System.Collections.Generic.List<string>)session.PlayerData.UnlockedCollectionLocations);
                Assert.Contains("INITIAL_LOCATION_FTUE", (System.Collections.Generic.List<string>)session.PlayerData.completedFtues);
                Assert.Null(session.Active("FacebookConnectPopup"));
            }
            using (Session session = Collection(4, PlayTutorialDone))
            {
                Assert.DoesNotContain("winterLocation", (System.Collections.Generic.List<string>)session.PlayerData.UnlockedCollectionLocations);
                Assert.DoesNotContain("INITIAL_LOCATION_FTUE", (System.Collections.Generic.List<string>)session.PlayerData.completedFtues);
                Assert.NotNull(session.Active("FacebookConnectPopup"));
                // Cancel closes the popup without signing in.
                session.Run("tap cancelButton");
                Assert.Null(session.Active("FacebookConnectPopup"));
            }
        }
    }
}
