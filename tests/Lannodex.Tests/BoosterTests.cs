/*
 * Booster tests drive a session through taps and shots on a fixed board of three rows, then check
 * the dumped scene objects, coins and counters. They cover buying with coins, the pattern each
 * shot booster pops, boosters taken before a level, locks and too few coins, the super meter and a
 * reward video. A lower highest level index keeps some boosters locked, which the tests use to
 * reach both cases.
 */
using System.Globalization;
using Xunit;

namespace Lannodex.Tests
{
    public class BoosterTests
    {
        /// <summary>Three full rows of red and blue pairs but two cells in the last, where a shot at (5.5, 11.39) lands: cell 5,2.</summary>
        private const string Board = "{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, \"rows\": [" +
                                     "[\"red\", \"red\", \"blue\", \"blue\", \"red\", \"red\", \"blue\", \"blue\", \"red\", \"red\"], " +
                                     "[\"blue\", \"red\", \"red\", \"blue\", \"blue\", \"red\", \"red\", \"blue\", \"blue\"], " +
                                     "[\"red\", \"red\", \"blue\", \"blue\", \"\", \"\", \"blue\", \"blue\", \"red\", \"red\"]]}";

        /// <summary>
        /// Starts at the popup before the level with the board above and taps play, so the level is
        /// running; the save fragment adds coins or booster stock.
        /// </summary>
        private static Session InLevel(int highestLevelCompletedIndex, string moreSave)
        {
            Session session = Session.BeforeLevel(Board, highestLevelCompletedIndex, moreSave);
            session.Run("tap playButton");
            return session;
        }

        [Fact]
        public void AHorizontalZapBoughtForCoinsPopsTheRowItLandsIn()
        {
            using (Session session = InLevel(5, "\"coinTransactions\": {\"start\": 300}"))
            {
                session.Run("tap horizontalZapButton");
                Assert.NotNull(session.Active("BuyBoosterPopup"));
                session.Run("tap confirmButton");
                // The zap costs 90 coins: 300 before, 210 after.
                Assert.Equal(210, (int)session.PlayerData.GetCoins());
                Assert.NotNull(session.Active("loadedBubble HorizontalZap"));

                // Lands in cell 5,2; the whole of row 2 goes, from 0,2 out to 9,2, while row 1
                // stays.
                session.Shoot(5.5f, 11.39f);
                Assert.Null(session.Active("ColoredBubble red cell 0,2"));
                Assert.Null(session.Active("ColoredBubble red cell 9,2"));
                Assert.NotNull(session.Active("ColoredBubble blue cell 0,1"));
                // Still 5 left: the booster shot did not use one of the level's five bubbles.
                Assert.Contains("text=\"5\"", session.Active("bubblesLeftText"));
                Assert.Equal(1, (int)session.PlayerData.totalBoostersUsed);
            }
        }

        [Fact]
        public void EachBoosterShotDoesItsWorkWhereItLands()
        {
            // One of each in stock, so a tap loads it with no purchase; at index 9 all three can
            // be used, while at index 5 colour clear is locked.
            string boosters = "\"boosterInventory\": {\"quantities\": {\"VerticalZap\": 1, \"RainbowBubble\": 1, \"ColorClear\": 1}}";
            using (Session session = InLevel(9, boosters))
            {
                session.Run("tap verticalZapButton");
                session.Shoot(5.5f, 11.39f);
                // The vertical zap takes cell 5 of row 0 and both 4,1 and 5,1 of the offset row
                // between, but not 4,0.
                Assert.Null(session.Active("ColoredBubble red cell 5,0"));
                Assert.Null(session.Active("ColoredBubble blue cell 4,1"));
                Assert.Null(session.Active("ColoredBubble red cell 5,1"));
                Assert.NotNull(session.Active("ColoredBubble red cell 4,0"));
            }
            using (Session session = InLevel(9, boosters))
            {
                session.Run("tap rainbowBubbleButton");
                session.Shoot(5.5f, 11.39f);
                // The rainbow bubble pops touching bubbles of both colours, red 5,1 and blue 6,2,
                // and leaves far ones such as 0,0.
                Assert.Null(session.Active("ColoredBubble red cell 5,1"));
                Assert.Null(session.Active("ColoredBubble blue cell 6,2"));
                Assert.NotNull(session.Active("ColoredBubble red cell 0,0"));
            }
            using (Session session = InLevel(9, boosters))
            {
                session.Run("tap colorClearButton");
                session.Shoot(5.5f, 11.39f);
                // Colour clear removes every blue bubble from the whole screen dump while red ones
                // stay.
                Assert.DoesNotContain("ColoredBubble blue", session.Run("screen"));
                Assert.NotNull(session.Active("ColoredBubble red cell 0,0"));
            }
        }

        [Fact]
        public void BoostersTakenBeforeTheLevelActAsItBegins()
        {
            string boosters = "\"boosterInventory\": {\"quantities\": {\"MoreBubbles\": 1, \"SuperFill\": 1, \"StarShower\": 1}}";
            using (Session session = Session.BeforeLevel(Board, 9, boosters))
            {
                session.Run("tap moreBubblesButton");
                session.Run("tap superFillButton");
                session.Run("tap starShowerButton");
                session.Run("tap playButton");
                session.Run("wait 2");
                // The board's 5 bubbles show as 10 once MoreBubbles is taken.
                Assert.Contains("text=\"10\"", session.Active("bubblesLeftText"));
                // SuperFill leaves the fill image with no fill= value, as after the meter is
                // bought full in the super-meter test.
                Assert.DoesNotContain("fill=", session.Active("fillImage"));
                // The board holds 10 + 9 + 8 = 27 bubbles; the text counts out of 27 but no longer
                // reads 27 / 27 once the star shower has fallen.
                Assert.Contains("/ 27", session.Active("bubbleCountText"));
                Assert.DoesNotContain("27 / 27", session.Active("bubbleCountText"));
                // All three boosters taken before play are spent from stock.
                Assert.Equal(0, (int)session.PlayerData.GetTotalBoosters());
            }
        }

        [Fact]
        public void ALockedBoosterCannotBeTakenOrUsedAndTooFewCoinsOpenTheStore()
        {
            using (Session session = Session.BeforeLevel(Board, 5, "\"coinTransactions\": {\"start\": 50}"))
            {
                // At index 5 the star shower is locked, so its button before the level refuses the
                // tap.
                Assert.Equal("starShowerButton is not interactable", session.Run("tap starShowerButton"));
                session.Run("tap playButton");
                Assert.Contains("locked", session.Active("colorClearCountText"));
                Assert.Equal("colorClearButton is not interactable", session.Run("tap colorClearButton"));

                // With 50 coins the zap cannot be paid: the coin store opens instead, nothing is
                // loaded and the balance stays at 50.
                session.Run("tap verticalZapButton");
                session.Run("tap confirmButton");
                Assert.NotNull(session.Active("CoinStorePopup"));
                Assert.Null(session.Active("loadedBubble"));
                Assert.Equal(50, (int)session.PlayerData.GetCoins());
            }
        }

        [Fact]
        public void TheSuperMeterFillsWithPopsOrForCoinsAndFiresWhenFull()
        {
            using (Session session = InLevel(9, "\"coinTransactions\": {\"start\": 100}"))
            {
                session.Shoot(5.5f, 11.39f);
                session.Shoot(5, 8);
                // The dump gives the partial amount after fill=; it is parsed with the invariant
                // culture so a culture with decimal commas cannot break it.
                float fill = float.Parse(session.Active("fillImage").Split("fill=")[1], CultureInfo.InvariantCulture);
                Assert.InRange(fill, 0.01f, 0.99f);

                // A second tap while the popup is open must not add its handlers again.
                session.Run("tap superButton");
                session.Run("tap superButton");
                session.Run("tap confirmButton");
                // Paid once: 100 − 60 = 40, and the full meter then shows no fill= value.
                Assert.Equal(40, (int)session.PlayerData.GetCoins());
                Assert.Null(session.Active("CoinStorePopup"));
                Assert.DoesNotContain("fill=", session.Active("fillImage"));
                session.Run("tap superButton");
                Assert.NotNull(session.Active("loadedBubble super"));
                session.Run("tap rainbowBubbleButton");
                // Another booster tapped while the super bubble is loaded only brings up the
                // shoot-the-booster tooltip.
                Assert.Contains("Shoot the booster", session.Active("toolTipText"));

                session.Shoot(9, 8);
                // Firing the super bubble drops the meter back to a partial fill= value and pops
                // 9,2 and 8,2 where it lands.
                Assert.Contains("fill=", session.Active("fillImage"));
                Assert.Null(session.Active("ColoredBubble red cell 9,2"));
                Assert.Null(session.Active("ColoredBubble red cell 8,2"));
            }
        }

        [Fact]
        public void ThePopupBeforeALevelOffersNoBoosterVideoBeforeOneOfItsBoostersUnlocks()
        {
            using (var session = new Session(Session.ReturningPlayer(19)))
            {
                // Level index 0 is configured and played directly for a player who has completed
                // up to index 19.
                session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "SetLevelConfiguration", "levelIndex", 0);
                session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "PlayLevel", "LannodexGameplay");
                session.Run("wait 1");
                // No rewarded-video attachment sits under the popup's video button attach point.
                Assert.DoesNotMatch("videoButtonAttachPoint\\s+RewardedVideoAttachment", session.Run("screen"));
            }
        }

        [Fact]
        public void AVideoWatchedByAnEuAdultAfterTheConsentDialogGivesAFreeBooster()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // The German culture places the player in the EU, which brings the targeted-ads
                // consent step before the video.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                using (Session session = InLevel(5, null))
                {
                    session.Run("tap rainbowBubbleButton");
                    session.Run("tap btnWatch");
                    // Spaces are stripped so the check holds whatever spacing the JSON is written
                    // with.
                    Assert.Contains("\"TargetedAdsConsentPopupShown\":1", System.IO.File.ReadAllText(System.IO.Path.Combine(session.Home, "device", "PlayerPrefs.json")).Replace(" ", ""));
                    session.Run("wait 4");
                    Assert.NotNull(session.Active("PurchaseSuccessPopup"));
                    // The music muted for the ad has its volume back.
                    Assert.DoesNotContain("\"bgmVolume\":0", System.IO.File.ReadAllText(System.IO.Path.Combine(session.Home, "device", "PlayerPrefs.json")).Replace(" ", ""));
                    session.Run("tap closeButton");
                    Assert.NotNull(session.Active("loadedBubble RainbowBubble"));
                    session.Shoot(5.5f, 11.39f);
                    // A booster given by a video is not counted in totalBoostersUsed, unlike the
                    // zap bought with coins in the first test.
                    Assert.Equal(0, (int)session.PlayerData.totalBoostersUsed);
                }
            }
            finally
            {
                // The culture is put back even when an assert fails, so later tests run under the
                // culture they started with.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
