/*
 * Checks the collection placemat. A save places three items on village tiles, and the tests check
 * that their models appear, that a drag moves the bench to a new tile and writes that tile back to
 * the save, and that spreading two fingers raises the pinch zoom's target scale.
 */
using Xunit;

namespace Lannodex.Tests
{
    public class PlacematTests
    {
        /// <summary>
        /// The bench's uniqueNpcId differs from its npcId. Its entry is third in the list, which is
        /// why npcs[2] reads it back.
        /// </summary>
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"placematPositions\": {\"npcs\": [" +
                                    "{\"uniqueNpcId\": \"PapaMivilin\", \"npcId\": \"PapaMivilin\", \"location\": \"villageLocation\", \"tilePosition\": {\"x\": 2, \"y\": 2}}, " +
                                    "{\"uniqueNpcId\": \"BrainyMivilin\", \"npcId\": \"BrainyMivilin\", \"location\": \"villageLocation\", \"tilePosition\": {\"x\": 30, \"y\": 20}}, " +
                                    "{\"uniqueNpcId\": \"Bench1\", \"npcId\": \"Bench\", \"location\": \"villageLocation\", \"tilePosition\": {\"x\": 10, \"y\": 10}}]}";

        [Fact]
        public void EachPlacedItemHasItsModelAndADragMovesItToTheFreeTileWhereItIsLetGo()
        {
            using (Session session = CollectionTests.Collection(2, Save))
            {
                Assert.NotNull(session.Active("BenchModel"));
                Assert.NotNull(session.Active("PapaMivilinModel"));
                // A Spine character's model holds its skeleton, and no copy stands at the scene root.
                Assert.NotNull(session.Active("New Spine GameObject"));
                Assert.DoesNotContain("\nCollectionMivilinAssetBundlePrefab(Clone)", session.Run("screen"));

                // Tiles are 40 units: the bench (2 by 1) stands on 10,10 and 11,10.
                session.Run("press 420 410");
                session.Run("move 200 250");
                session.Run("release 200 250");
                // The bench's tile shows in its object's name, and its save entry holds the same
                // x.
                Assert.NotNull(session.Active("Bench tile 4,6"));
                dynamic bench = session.PlayerData.placematPositions.npcs[2];
                Assert.Equal(4, (int)bench.tilePosition.x);
            }
        }

        [Fact]
        public void TwoFingersMovingApartZoomThePlacematIn()
        {
            using (Session session = CollectionTests.Collection(2, Save))
            {
                session.Run("press 400 900");
                // The trailing 1 makes this a second pointer. Moving it from 600 to 900 widens the
                // gap between the fingers from 200 to 500.
                session.Run("press 600 900 1");
                session.Run("move 900 900 1");
                session.Run("wait 2");
                dynamic pinch = session.Find("QuameVio.Lannodex.PinchToZoom");
                Assert.True((float)pinch.targetScale > 1f);
            }
        }
    }
}
