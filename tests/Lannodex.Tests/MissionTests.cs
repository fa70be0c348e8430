/*
 * Covers mission chests, the mission reward roll, daily quests and pinned quests, mostly through
 * the collection screen. Quests seeds three known daily quests so progress can be checked against
 * fixed ids, and PlayTutorialDone marks the play-button tutorial done. Restarts use new Sessions
 * on copies of the previous Home to check that chest rewards and pinned quests survive a quit. Two
 * tests place quest tables in a cdn folder before starting. MissionService is also reached through
 * Find to query the reward roll without playing.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class MissionTests
    {
        private const string PlayTutorialDone = "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"]";

        /// <summary>
        /// Three fixed quest ids, all already seen: one decoration quest and two bubble-popping
        /// quests. The refresh time lies far beyond the test run.
        /// </summary>
        private const string Quests = "\"shopFTUEPopupShown\": true, \"lastQuestRefreshTime\": \"2100-01-01T00:00:00+00:00\", \"currentQuestStatusList\": [" +
                                      "{\"id\": \"placeDecoration1\", \"seen\": true}, {\"id\": \"popBubbles150\", \"seen\": true}, {\"id\": \"popBubbles400\", \"seen\": true}]";

        [Fact]
        public void AWonMissionLevelsRainbowChestGrantsItsRewardAndPlacesTheNewCharacter()
        {
            // The last collected mission reward is at index 3, so the session opens with a
            // finished mission waiting; its complete HUD shows instead of the goal HUD.
            using (Session quitting = CollectionTests.Collection(4, PlayTutorialDone + ", \"levelIndexOfLastCollectedMissionReward\": 3"))
            {
                Assert.Null(quitting.Active("missionGoalHud"));
                quitting.Run("tap missionCompleteHud/button");
                quitting.Run("wait 1");
                Assert.Contains("Mission complete!", quitting.Active("titleText"));
                quitting.Run("tap openChestButton");
                // Waiting 2.5 seconds stops partway through the chest before quitting.
                quitting.Run("wait 2.5");
                quitting.Run("quit");

                // Quit while the chest plays out: it is still there to open.
                using (var session = new Session(Session.CopyOf(quitting.Home)))
                {
                    session.Run("tap playButton");
                    session.Run("wait 1");
                    session.Run("tap missionCompleteHud/button");
                    session.Run("wait 1");
                    session.Run("tap openChestButton");
                    session.Run("wait 5");
                    // Opened in full, the chest unlocks BakerMivilin and places him at tile 13,24.
                    Assert.NotNull(session.Active("BakerMivilin tile 13,24"));

                    session.Run("quit");
                    using (var again = new Session(Session.CopyOf(session.Home)))
                    {
                        again.Run("tap playButton");
                        again.Run("wait 1");
                        // A second restart finds Baker still placed and unlocked, at least 600
                        // coins, no complete HUD, and a goal label naming level 10.
                        Assert.NotNull(again.Active("BakerMivilin tile"));
                        Assert.Contains("BakerMivilin", (List<string>)again.PlayerData.unlockedNPCs);
                        Assert.True((int)again.PlayerData.GetCoins() >= 600);
                        Assert.Null(again.Active("missionCompleteHud"));
                        Assert.Contains("level 10", again.Active("stringFormattedLocalizer"));
                    }
                }
            }
        }

        [Fact]
        public void TheMissionRollGivesTheFixedCharacterAtItsLevelThenOnlyChestableOnesNotOwnedInUnlockedLocations()
        {
            using (Session session = CollectionTests.Collection(4, PlayTutorialDone))
            {
                dynamic missions = session.Find("MissionService");
                // Mission index 14 has a fixed character, HeftyMivilin.
                Assert.Equal("HeftyMivilin", (string)missions.GetNpcRewardForMission(14));
                // Below level 9 a character is always given while one is left.
                Assert.Equal("BakerMivilin", (string)missions.GetNpcRewardForMission(4));
                // The mission after the one at index 4 is at index 9.
                Assert.Equal(9, (int?)missions.GetNextMissionLevelIndex());
            }
            // With BakerMivilin already owned in the inventory, no character is left to roll, so
            // the character list comes back empty.
            using (Session session = CollectionTests.Collection(4, PlayTutorialDone + ", \"placematPositions\": {\"npcs\": [{\"uniqueNpcId\": \"BakerMivilin\", \"npcId\": \"BakerMivilin\", \"location\": \"INVENTORY\"}]}"))
            {
                dynamic missions = session.Find("MissionService");
                Assert.Empty((List<string>)missions.GetPossibleMivilinRewards());
                // The flower bed is winter's, a location not unlocked.
                Assert.Equal(new List<string> { "Lantern" }, (List<string>)missions.GetPossibleDecorationRewards());
            }
        }

        [Fact]
        public void ADailyQuestCompletedByPlacingItsDecorationIsCollectedAndACooldownCardTakesItsPlace()
        {
            using (Session session = CollectionTests.Collection(12, PlayTutorialDone + ", " + Quests))
            {
                // A lantern placed leaves the bench's quest as it was.
                session.Run("tap decorationsTabButton");
                session.Run("wait 1");
                session.Run("tap npcItemView(Clone)#2/buyButton");
                session.Run("tap decorationDetailView/buyButton");
                session.Run("tap npcItemView(Clone)#2/placeButton");
                session.Run("wait 2");
                session.Run("tap missionTabButton");
                session.Run("wait 1");
                // Placing the lantern leaves the bench's placeDecoration1 quest at 0/1.
                Assert.Contains("0/1", session.Active("progressText"));

                session.Run("tap decorationsTabButton");
                session.Run("wait 1");
                session.Run("tap npcItemView(Clone)#1/buyButton");
                session.Run("tap decorationDetailView/buyButton");
                session.Run("tap npcItemView(Clone)#1/placeButton");
                session.Run("wait 2");
                // Coins are read after placing and before collecting, so the chest reward shows as
                // an increase.
                int coins = (int)session.PlayerData.GetCoins();

                session.Run("tap missionTabButton");
                session.Run("wait 1");
                Assert.Contains("Place 1 Bench.", session.Active("descriptionText"));
                Assert.Contains("1/1", session.Active("progressText"));
                // Progress 1 must already be in the save file; spaces and newlines are stripped so
                // the match ignores formatting.
                Assert.Contains("{\"id\":\"placeDecoration1\",\"progress\":1", File.ReadAllText(Path.Combine(session.Home, "device", "LannodexPlayerData.json")).Replace(" ", "").Replace("\n", ""));
                session.Run("tap collectButton");
                session.Run("wait 1");
                session.Run("tap openChestButton");
                session.Run("wait 5");

                Assert.True((int)session.PlayerData.GetCoins() > coins);
                // Collecting removes the quest, leaving 2 of the 3 in the list, and a cooldown
                // card takes its slot.
                Assert.Equal(2, ((System.Collections.IList)session.PlayerData.currentQuestStatusList).Count);
                Assert.NotNull(session.Active("CooldownQuestItem(Clone)"));
            }
        }

        [Fact]
        public void ANewPlayerGetsAQuestWhenNoDecorationQuestIsOpen()
        {
            // The cdn table holds one gameplay quest at required level 0 and no decoration quest.
            const string GameplayOnly = "{\"m_tables\": [{\"cohort\": \"default\", \"quests\": [{\"id\": \"popBubbles50\", \"questGroup\": \"gameplay\", \"questDifficulty\": \"easy\", " +
                                        "\"requiredLevel\": 0, \"questEvent\": \"GAMEPLAY_BUBBLES_POPPED\", \"goalAmount\": 50, \"questType\": \"popBubbles\", " +
                                        "\"titleLocalizationId\": \"Quest_PopBubbles\", \"descriptionLocalizationId\": \"Quest_PopBubbles_50\", \"rewardType\": \"Wood\"}]}]}";
            using (var session = new Session(home =>
            {
                Session.ReturningPlayer(12, PlayTutorialDone + ", \"shopFTUEPopupShown\": true")(home);
                Directory.CreateDirectory(Path.Combine(home, "device", "cdn"));
                File.WriteAllText(Path.Combine(home, "device", "cdn", "QuestDatabase.json"), GameplayOnly);
            }))
            {
                session.Run("tap playButton");
                session.Run("wait 1");
                // Exactly one quest is handed out from that table.
                Assert.Single((System.Collections.IList)session.PlayerData.currentQuestStatusList);
            }
        }

        [Fact]
        public void TheBubblesPoppedInALevelMoveTheBubblesQuest()
        {
            using (Session session = Session.BeforeLevel(WinTests.Level, 12, PlayTutorialDone + ", " + Quests))
            {
                session.Run("tap playButton");
                // Worked: the shot pops 3 bubbles in WinTests.Level, so each popBubbles quest
                // moves to 3 while placeDecoration1 stays at 0.
                session.Shoot(2.5f, 13.2f);
                session.Run("wait 3");
                foreach (dynamic status in (System.Collections.IEnumerable)session.PlayerData.currentQuestStatusList)
                {
                    Assert.Equal(((string)status.id).StartsWith("popBubbles") ? 3 : 0, (int)status.progress);
                }
            }
        }

        [Fact]
        public void OneQuestSwapsOnceADayAndBelowTheUnlockLevelTheCardsAreLocked()
        {
            using (Session session = CollectionTests.Collection(12, PlayTutorialDone + ", " + Quests))
            {
                session.Run("tap missionTabButton");
                session.Run("wait 1");
                // After confirmation the reset swaps one quest. The button then hides, the change
                // time takes today's UTC date, and the list still holds 3.
                session.Run("tap resetButton");
                session.Run("tap ChangeQuestPopup/confirmButton");
                session.Run("wait 1");
                Assert.Null(session.Active("resetButton"));
                Assert.Equal(System.DateTimeOffset.UtcNow.Date, ((System.DateTimeOffset)session.PlayerData.lastQuestChangeTime).UtcDateTime.Date);
                Assert.Equal(3, ((System.Collections.IList)session.PlayerData.currentQuestStatusList).Count);
            }
            // With Collection's first argument down at 2, the mission tab shows locked cards and
            // no active one.
            using (Session session = CollectionTests.Collection(2, PlayTutorialDone + ", " + Quests))
            {
                session.Run("tap missionTabButton");
                session.Run("wait 1");
                Assert.NotNull(session.Active("LockedQuestItem(Clone)"));
                Assert.Null(session.Active("ActiveQuestItem(Clone)"));
            }
        }

        [Fact]
        public void ThePinnedQuestFromTheCdnCountsItsStarredCharacterPlacedAndIsClaimed()
        {
            // Of two quests open at the player's level, the one with the higher required level is pinned.
            const string Pinned = "[{\"cohort\": \"default\", \"quests\": [{\"id\": \"pinnedEarly\", \"locationId\": \"villageLocation\", \"requiredLevel\": 1, " +
                                  "\"lastLevelAvailableOn\": 100, \"questHeader\": \"Quest_Facebook\", \"questBlurb\": \"Quest_Facebook\", \"pinnedQuestType\": \"PlaceStarredNpcs\", " +
                                  "\"pinnedQuestAmount\": 1, \"starredNpcs\": [\"BrainyMivilin\"], \"rewardType\": \"Wood\"}, {\"id\": \"pinnedBrainy\", \"locationId\": \"villageLocation\", \"requiredLevel\": 5, " +
                                  "\"lastLevelAvailableOn\": 100, \"questHeader\": \"Quest_Facebook\", \"questBlurb\": \"Quest_Facebook\", \"pinnedQuestType\": \"PlaceStarredNpcs\", " +
                                  "\"pinnedQuestAmount\": 1, \"starredNpcs\": [\"BrainyMivilin\"], \"rewardType\": \"Wood\"}]}]";
            // A pinned quest the database no longer holds gives way to a new one.
            string save = PlayTutorialDone + ", \"shopFTUEPopupShown\": true, \"currentPinnedQuestId\": \"pinnedGone\", \"unlockedNPCs\": [\"PapaMivilin\", \"BrainyMivilin\"], \"placematPositions\": {\"npcs\": [" +
                          "{\"uniqueNpcId\": \"BrainyMivilin\", \"npcId\": \"BrainyMivilin\", \"location\": \"INVENTORY\"}]}";
            using (var first = new Session(Session.ReturningPlayer(12, save)))
            {
                // The collection downloads the quests; the next start reads them.
                Directory.CreateDirectory(Path.Combine(first.Home, "cdn"));
                // The table goes in encrypted with QuameVio.Encryption.Encrypt, under the first
                // session's Home before it starts.
                File.WriteAllText(Path.Combine(first.Home, "cdn", "PinnedQuestsDatabase.json"), (string)first.Call("QuameVio.Encryption", "Encrypt", Pinned));
                first.Run("tap playButton");
                first.Run("wait 1");
                first.Run("quit");
                // The second start loads the table the first one left.
                using (var session = new Session(Session.CopyOf(first.Home)))
                {
                    session.Run("tap playButton");
                    session.Run("wait 1");
                    // Worked: pinnedGone is gone from the table, and of the two open quests
                    // pinnedBrainy wins with required level 5 over 1.
                    Assert.Equal("pinnedBrainy", (string)session.PlayerData.currentPinnedQuestId);
                    session.Run("tap lannodexTabButton");
                    session.Run("wait 1");
                    // Placing BrainyMivilin, the starred character, from the inventory meets the
                    // pinned amount of 1.
                    session.Run("tap npcItemView(Clone)#1/placeButton");
                    session.Run("wait 2");

                    session.Run("tap missionTabButton");
                    session.Run("wait 1");
                    Assert.Contains("1/1", session.Active("pinnedQuestProgressText"));
                    session.Run("tap pinnedQuestButton");
                    session.Run("wait 1");
                    session.Run("tap openChestButton");
                    session.Run("wait 5");
                    // Claiming records the id as played, and the reward sequence closes once the
                    // chest has played out.
                    Assert.Contains("pinnedBrainy", (List<string>)session.PlayerData.pinnedQuestsPlayed);
                    Assert.Null(session.Active("RewardSequencePopup"));
                }
            }
        }
    }
}
