/*
 * Tests coins, purchases and chest rolls through the Session harness. Each test builds a save with
 * CollectionTests.Collection or Session.ReturningPlayer and the shared Save fields. It then drives
 * the game with text commands such as tap and wait, and checks active objects, their text and
 * PlayerData. Billing refuses purchases by default. A purchase goes through only after
 * UnityPurchasing.ApproveNextPurchase has been called, so each test queues exactly the approvals
 * it expects to use.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lannodex.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// These are extra save fields that every test appends. The first test extends this text
        /// with a view count and a timestamp to build a capped save.
        /// </summary>
        private const string Save = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true";

        [Fact]
        public void TheFreeCoinsVideoGrantsTheAmountItShowsAndIsRefusedPastTheDailyCap()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                session.Run("wait 7");
                session.Run("tap videoBtn");
                session.Run("wait 4");
                session.Run("tap openChestButton");
                // Takes the text between the first pair of quotes and strips the leading x, so a
                // value such as "x25" gives 25.
                int shown = int.Parse(session.Active("itemQantityText").Split('"')[1].TrimStart('x'));
                session.Run("wait 10");
                // The balance must equal the starting 500 plus the amount the popup showed, which
                // ties the grant to the display.
                Assert.Contains("text=\"" + (500 + shown) + "\"", session.Active("coinsText"));
                // The one watched video must be counted toward the daily cap.
                Assert.Equal(1, (int)session.PlayerData.rvCollectionViews);
            }
            // The quote is left open so that a sortable "s" timestamp and a closing quote can be
            // appended for each case.
            string capped = Save + ", \"rvCollectionViews\": 3, \"rvLastViewTimeCollection\": \"";
            using (Session session = CollectionTests.Collection(12, capped + DateTime.Now.ToString("s") + "\""))
            {
                // With three views logged just now, the button stays hidden even after a longer
                // wait than the first case needed.
                session.Run("wait 12");
                Assert.Null(session.Active("videoBtn"));
            }
            // Past the cooldown (4 hours) the views count again from none.
            using (Session session = CollectionTests.Collection(12, capped + DateTime.Now.AddHours(-5).ToString("s") + "\""))
            {
                session.Run("wait 7");
                Assert.NotNull(session.Active("videoBtn"));
            }
        }

        [Fact]
        public void AStorePurchaseIsRefusedByTheBillingUnlessApprovedThenThePackIsGranted()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                session.Run("tap coinShopButton");
                session.Run("wait 1");
                Assert.Contains("1,200", session.Run("screen"));
                // No pack has a bundle, so none shows its slot.
                Assert.DoesNotContain("bundledBooster", session.Run("screen"));
                // No approval is queued yet, so billing refuses this purchase and the balance
                // stays at 500.
                session.Run("tap coinpack1");
                session.Run("wait 1");
                Assert.NotNull(session.Active("PurchaseFailPopup"));
                Assert.Contains("text=\"500\"", session.Active("coinsText"));

                session.Run("tap PurchaseFailPopup/closeButton");
                // Two approvals: a tap that asked the billing twice would grant the pack twice.
                session.Call("UnityEngine.Purchasing.UnityPurchasing", "ApproveNextPurchase");
                session.Call("UnityEngine.Purchasing.UnityPurchasing", "ApproveNextPurchase");
                session.Run("tap coinShopButton");
                session.Run("wait 1");
                session.Run("tap coinpack1");
                session.Run("wait 1");
                // Each of the two queued approvals covers one billing request. A single grant
                // gives 500 + 500 = 1000, while a double grant would show 1500.
                Assert.Contains("x500", session.Active("coinQuantityText"));
                Assert.Contains("text=\"1000\"", session.Active("coinsText"));
            }
        }

        [Fact]
        public void ABundleOfThePlayersCohortFromTheCdnAddsItsBoosterToThePack()
        {
            // The player's cohort lists the pack twice; the first entry needs a newer app.
            using (var first = new Session(Session.ReturningPlayer(12, Save)))
            {
                // The real SKU for combo1 is read from the running purchase service so that the
                // bundle file names the same product.
                dynamic purchases = first.Static("QuameVio.Purchasing.PurchaseService", "Instance");
                string combo = (string)purchases.FindSku("combo1");
                // The OTHER cohort's SuperFill entry must be ignored because it belongs to another
                // cohort. Only the CONTROL StarShower x2 entry should apply.
                string bundles = "[{\"cohort\": \"OTHER\", \"iapbundles\": [{\"bundleId\": \"" + combo + "\", \"bundleReward\": {\"booster\": \"SuperFill\", \"quantity\": 9}}]}, " +
                                 "{\"cohort\": \"CONTROL\", \"iapbundles\": [{\"bundleId\": \"" + combo + "\", \"minVersion\": \"9.0\", \"bundleReward\": {\"booster\": \"SuperFill\", \"quantity\": 9}}, " +
                                 "{\"bundleId\": \"" + combo + "\", \"bundleReward\": {\"booster\": \"StarShower\", \"quantity\": 2}}]}]";
                Directory.CreateDirectory(Path.Combine(first.Home, "cdn"));
                // Writes the bundle file encrypted with the game's own Encrypt call. Quitting ends
                // this session so that a new one can read the file at start.
                File.WriteAllText(Path.Combine(first.Home, "cdn", "IAPBundleDatabase.json"), (string)first.Call("QuameVio.Encryption", "Encrypt", bundles));
                first.Run("quit");
                // The second session runs on a copy of the first home, so it loads the cdn file
                // written above.
                using (var session = new Session(Session.CopyOf(first.Home)))
                {
                    session.Run("tap playButton");
                    session.Run("wait 1");
                    session.Call("UnityEngine.Purchasing.UnityPurchasing", "ApproveNextPurchase");
                    session.Run("tap coinShopButton");
                    session.Run("wait 1");
                    // X2 on the shop screen is the bundled StarShower quantity.
                    Assert.Contains("X2", session.Run("screen"));
                    session.Run("tap combo1");
                    session.Run("wait 1");
                    Assert.NotNull(session.Active("MultiPurchaseSuccessPopup"));
                    Assert.Contains("text=\"2\"", session.Active("boosterQty"));
                    // The balance is the starting 500 plus the pack's coins.
                    Assert.Contains("text=\"1500\"", session.Active("coinsText"));
                    var boosters = ((System.Collections.IDictionary)session.PlayerData.boosterInventory.quantities);
                    // The inventory must hold only StarShower=2. Any SuperFill key would mean a
                    // skipped entry was applied.
                    Assert.Equal("StarShower=2", string.Join(",", boosters.Keys.Cast<object>().Select(k => k + "=" + boosters[k])));
                }
            }
        }

        [Fact]
        public void AChestRollStaysWithinItsPool()
        {
            using (Session session = CollectionTests.Collection(12, Save))
            {
                // ChestType is found by name in the assembly that holds int2, and that assembly is
                // reached through an instance made with New.
                Type chestType = session.New("int2", 0, 0).GetType().Assembly.GetType("ChestType");
                for (int i = 0; i < 20; i++)
                {
                    // Each of the 20 rolls for a level 12 Wood chest must yield exactly one
                    // booster whose rolled quantity lies in the inclusive range 25 to 50.
                    dynamic reward = session.Call("RewardSystem", "GetRewardForChestType", 12, Enum.Parse(chestType, "Wood"));
                    int coins = (int)reward.boosters[0].GetRolledQuantity();
                    Assert.InRange(coins, 25, 50);
                    Assert.Equal(1, (int)reward.boosters.Count);
                }
            }
        }
    }
}
