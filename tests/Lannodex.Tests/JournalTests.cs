/*
 * Drives the collection screen through Session commands to check buying, placing and keeping
 * decorations, placing a journal character, location unlocking and the first-purchase tutorial.
 * Two grid helpers are also called directly. Most tests start from the Save fragment through
 * CollectionTests.Collection, tap named UI objects, wait simulated seconds, and then read back
 * active object descriptions or PlayerData fields. Persistence is checked by quitting and starting
 * a new Session on a copy of the first session's Home.
 */
using System.Collections;
using Xunit;

namespace Lannodex.Tests
{
    public class JournalTests
    {
        /// <summary>
        /// Save fragment: tutorials done and shop popup seen. Two characters are unlocked:
        /// PapaMivilin is placed at village tile 2,2 and BrainyMivilin waits in the inventory. A
        /// later test flips one field with string Replace, so the exact spelling of that field
        /// matters.
        /// </summary>
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"unlockedNPCs\": [\"PapaMivilin\", \"BrainyMivilin\"], " +
                                    "\"placematPositions\": {\"npcs\": [" +
                                    "{\"uniqueNpcId\": \"PapaMivilin\", \"npcId\": \"PapaMivilin\", \"location\": \"villageLocation\", \"tilePosition\": {\"x\": 2, \"y\": 2}}, " +
                                    "{\"uniqueNpcId\": \"BrainyMivilin\", \"npcId\": \"BrainyMivilin\", \"location\": \"INVENTORY\", \"tilePosition\": {\"x\": 0, \"y\": 0}}]}";

        [Fact]
        public void ADecorationBoughtForItsPriceIsPlacedOnAFreeTileAndKeptAfterARestart()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                session.Run("tap decorationsTabButton");
                session.Run("wait 1");
                Assert.Contains("Bench", session.Active("itemTitleText"));
                // The item's buy button opens the detail view, and the detail view's own buy
                // button completes the purchase.
                session.Run("tap npcItemView(Clone)#1/buyButton");
                session.Run("tap decorationDetailView/buyButton");
                // After the bench purchase the coin text must read 350, the balance the restarted
                // session spends below.
                Assert.Contains("text=\"350\"", session.Active("coinsText"));
                session.Run("tap npcItemView(Clone)#1/placeButton");
                session.Run("wait 2");
                // Placing needs the two waited seconds before the bench object exists at tile
                // 12,24.
                Assert.NotNull(session.Active("Bench tile 12,24"));
                session.Run("quit");
                // A fresh Session on a copy of the quit session's Home shows that the purchase and
                // placement reached disk rather than only memory.
                using (var again = new Session(Session.CopyOf(session.Home)))
                {
                    again.Run("tap playButton");
                    again.Run("wait 1");
                    Assert.NotNull(again.Active("Bench tile 12,24"));

                    // 350 coins buy the lantern; then the pink house (100) asks for the coin store.
                    again.Run("tap decorationsTabButton");
                    again.Run("wait 1");
                    again.Run("tap npcItemView(Clone)#2/buyButton");
                    again.Run("tap decorationDetailView/buyButton");
                    again.Run("tap npcItemView(Clone)#3/buyButton");
                    again.Run("tap decorationDetailView/buyButton");
                    // Worked: the lantern takes 300 of the 350 coins and leaves 50. That is short
                    // of 100, so the balance stays 50 and the coin store opens instead.
                    Assert.Contains("text=\"50\"", again.Active("coinsText"));
                    Assert.NotNull(again.Active("CoinStorePopup"));
                }
            }
        }

        [Fact]
        public void ACharacterIsPlacedFromTheJournalAndItsBadgeClearsOnceSeen()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                // The badge counts 2 at start; placing BrainyMivilin must remove the badge object
                // entirely, not just lower its count.
                Assert.Contains("text=\"2\"", session.Active("lannodexBadgeValue"));
                session.Run("tap lannodexTabButton");
                session.Run("wait 1");
                Assert.Contains("Brainy", session.Active("itemTitleText"));
                // Run("screen") returns the whole screen dump, so this only checks that the
                // Mission text appears somewhere on it.
                Assert.Contains("text=\"Mission\"", session.Run("screen"));
                session.Run("tap npcItemView(Clone)#1/placeButton");
                session.Run("wait 2");
                // BrainyMivilin moves from INVENTORY in Save to tile 13,24.
                Assert.NotNull(session.Active("BrainyMivilin tile 13,24"));
                Assert.Null(session.Active("lannodexTabBadge"));
            }
        }

        [Fact]
        public void ALocationIsLockedUntilItsLevelThenItsTutorialUnlocksItAndThePlayerGoesThereAndBack()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                session.Run("tap locationsTabButton");
                session.Run("wait 1");
                // A tap on a non-interactable button is reported in the text Run returns, which is
                // how a locked location is detected.
                Assert.Contains("not interactable", session.Run("tap Location_Winter/button"));
            }
            // A downloaded locations file that was cut short leaves the bundled locations.
            using (var session = new Session(home =>
            {
                Session.ReturningPlayer(12, Save)(home);
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "device", "cdn"));
                // The array is left open, so the file cannot be parsed as JSON; Winter is expected
                // to stay locked as in the bundled list.
                System.IO.File.WriteAllText(System.IO.Path.Combine(home, "device", "cdn", "CollectionLocationDatabase.json"), "{\"m_locations\": [");
            }))
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                // The start-up goes past the state that reads the locations.
                Assert.NotEqual("LocationUnlock", PapaQuestTests.CollectionState(session));
                session.Run("tap locationsTabButton");
                session.Run("wait 1");
                Assert.Contains("not interactable", session.Run("tap Location_Winter/button"));
            }
            // With Collection's first argument raised from 12 to 34, Winter is the location
            // offered for sale on arrival.
            using (Session session = CollectionTests.Collection(34, Save))
            {
                Assert.Contains("Winter", session.Active("locationPrettyNameText"));
                Assert.Equal("winterLocation", (string)session.PlayerData.NewLocationIdForSale);
                session.Run("tap extraCloseButton");
                session.Run("wait 1");
                // Closing the sale popup moves the player into winter, so PapaMivilin, saved at
                // village tile 2,2, is no longer shown.
                Assert.Equal("winterLocation", (string)session.PlayerData.CurrentCollectionLocationId);
                Assert.Null(session.Active("PapaMivilin tile 2,2"));

                session.Run("tap Location_Village/button");
                session.Run("wait 1");
                // Going back through the village button shows him again at the same tile, so the
                // village placement survived the trip.
                Assert.NotNull(session.Active("PapaMivilin tile 2,2"));
            }
        }

        [Fact]
        public void TheFirstPurchaseTutorialGivesThePinkHouseForFree()
        {
            // Only the shop flag is flipped to false; everything else in Save stays as it is.
            using (Session session = CollectionTests.Collection(12, Save.Replace("\"shopFTUEPopupShown\": true", "\"shopFTUEPopupShown\": false")))
            {
                session.Run("tap FTUEPurchase_DecorationButton");
                session.Run("wait 2");
                session.Run("tap fakePinkHouseParent/npcItemView(Clone)/buyButton");
                session.Run("tap fakePurchaseButtonParent");
                session.Run("wait 1");
                Assert.True((bool)session.PlayerData.shopFTUEPopupShown);
                // The coin text still reads 500 and an x1 count appears, so the pink house was
                // added without a charge.
                Assert.Contains("text=\"500\"", session.Active("coinsText"));
                Assert.Contains("text=\"x1\"", session.Run("screen"));
            }
        }

        [Fact]
        public void TheNearestVacantPlaceFitsTheWholeFootprintAndAWalkCrossesEveryTileOnItsLine()
        {
            using (var session = new Session())
            {
                // The HashSet of int2 is built through reflection because int2 is only reachable
                // as the runtime type of a value made by Session.New.
                object blocked = System.Activator.CreateInstance(typeof(System.Collections.Generic.HashSet<>).MakeGenericType(session.New("int2", 0, 0).GetType()));
                blocked.GetType().GetMethod("Add").Invoke(blocked, new[] { session.New("int2", 6, 5) });
                object tile = session.Call("QuameVio.Lannodex.BasePlacematGrid", "GetNearestVacantTilePosition",
                    session.New("int2", 5, 5), session.New("int2", 2, 2), session.New("int2", 50, 26), blocked);
                // The nearest place to 5,5 for a 2x2 footprint in a 50x26 grid is expected at 4,4
                // rather than 5,5, because the whole footprint must keep clear of the blocked tile
                // 6,5.
                Assert.Equal("(4, 4)", tile.ToString());
                // A 3x3 footprint fits nowhere in a 2x2 grid, so null comes back.
                Assert.Null(session.Call("QuameVio.Lannodex.BasePlacematGrid", "GetNearestVacantTilePosition",
                    session.New("int2", 0, 0), session.New("int2", 3, 3), session.New("int2", 2, 2), blocked));

                var path = (IEnumerable)session.Call("QuameVio.Lannodex.LineOverlapCheck", "GetSquaresInPath", session.New("int2", 0, 0), session.New("int2", 2, 1));
                // From 0,0 to 2,1 the walk moves one axis at a time, so the diagonal step is split
                // through 1,0 before reaching 1,1.
                Assert.Equal("(0, 0) (1, 0) (1, 1) (2, 1)", string.Join(" ", System.Linq.Enumerable.Cast<object>(path)));
                path = (IEnumerable)session.Call("QuameVio.Lannodex.LineOverlapCheck", "GetSquaresInPath", session.New("int2", 0, 0), session.New("int2", 1, 1));
                // An exact diagonal crosses the shared corner, and both side tiles 1,0 and 0,1 are
                // listed between the two ends.
                Assert.Equal("(0, 0) (1, 0) (0, 1) (1, 1)", string.Join(" ", System.Linq.Enumerable.Cast<object>(path)));
            }
        }
    }
}
