/*
 * A serialisable record of one player's progress, grouped by feature, which other services read
 * and change in place. The list, dictionary and object fields are created by their initialisers,
 * so a newly constructed record has none of them null. Besides plain fields it derives a few
 * values: the coin balance as the sum of all transactions, the booster total, and today's daily
 * gift day from the last award date and the streak. Dump writes the whole record as indented JSON
 * with Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Everything kept for one player, on the device and in the cloud record.
    /// </summary>
    [Serializable]
    public class LannodexPlayerData
    {
        // Account
        public string playerId;
        public string facebookId;
        public bool isTester;
        public List<string> swrveIds = new List<string>();
        public string playerLanguage;
        public DateTimeOffset timeOfInstall;
        public bool hasOptedInForTargetedAds;

        // Levels and missions
        public int highestLevelCompletedIndex;
        /// <summary>
        /// Starts at -1, meaning no level completed yet. By contrast, highestLevelCompletedIndex
        /// starts at 0.
        /// </summary>
        public int lastLevelCompleted = -1;
        public int currentLevelAttempts;
        public string currentMissionId;
        public int missionProgress;
        public int levelIndexOfLastCollectedMissionReward;
        public bool UnlockedInfinityMode;
        public int highestInfinityLevelCompleted;
        public List<string> infinityLevelsPlayed = new List<string>();
        public string currentInfinityLevelInfo;
        public bool allLevelsCompletedPopupShown;

        // Hearts
        public int hearts;
        public int extraHearts;
        public DateTime heartReplenishStartTime;
        public DateTime unlimitedHeartsEndTime;
        public List<string> recentHeartsRecieved = new List<string>();
        public string currentUnlimitedHeartsEvent;
        public DateTime unlimitedHeartsEventTimeStamp;

        // Coins, boosters and purchases
        public Dictionary<string, int> coinTransactions = new Dictionary<string, int>();
        public BoosterInventory boosterInventory = new BoosterInventory();
        public int boosterInventoryUpdatedOn;
        public int totalBoostersUsed;
        public bool discontinuedBoostersCreditGiven;
        public List<IapPurchaseInfo> iapPurchaseHistory = new List<IapPurchaseInfo>();
        public int dailyGiftStreak;
        public DateTime dailyGiftLastTimeAwarded;
        public bool earnedFacebookIncent;

        // Rewarded videos
        public DateTime rvLastViewTime;
        public int rvViewsToday;
        public DateTime rvLastViewTimeCollection;
        public int rvCollectionViews;

        // Tutorials
        public List<string> completedFtues = new List<string>();
        public bool shopFTUEPopupShown;
        public bool mivilinLilyUnlocked;
        public bool usedFreebeeSecondChance;
        public bool seenFTUESecondChance;
        public bool characterFtueLevelPlayed;

        // Collection
        public PlacematPlayerData placematPositions = new PlacematPlayerData();
        /// <summary>
        /// Ids of characters the player has unlocked; the characters tab tests membership here.
        /// </summary>
        public List<string> unlockedNPCs = new List<string>();
        public List<string> UnlockedCollectionLocations = new List<string>();
        public string CurrentCollectionLocationId;
        public string NewLocationIdForSale;
        public long NewLocationSaleEndTime;
        /// <summary>
        /// Ids of unlocked characters the characters tab has already shown; the tab adds to this
        /// list when it is opened.
        /// </summary>
        public List<string> lannodexSeenInventory = new List<string>();
        public List<string> decorationsSeenInventory = new List<string>();
        public List<string> locationsSeenInventory = new List<string>();
        public List<string> locationsSeenFirstTimeInventory = new List<string>();

        // Daily quests
        public List<QuestStatus> currentQuestStatusList = new List<QuestStatus>();
        public List<QuestCountPair> encounteredQuests = new List<QuestCountPair>();
        public DateTimeOffset lastQuestChangeTime;
        public DateTimeOffset lastQuestRefreshTime;
        public bool hasSeenQuestFtue;

        // Pinned quest
        public string currentPinnedQuestId;
        public bool hasSeenNewPinnedQuest;
        public float userViewedPinnedQuestProgress;
        public List<string> pinnedQuestsPlayed = new List<string>();

        // Timed quest
        public string activePapaQuestId;
        public int activePapaQuestCohort;
        public string activePapaQuestCohortName;
        public DateTimeOffset activePapaQuestExpiration;
        public int activePapaQuestPlannedReward;
        public int activePapaQuestProgress;
        public int activePapaQuestSeenProgress;
        public int activePapaQuestExtentions;
        public bool activePapaQuestPlayerHasSeen;
        public bool activePapaQuestPaidToWin;
        public bool papaQuestFirstQuestPlayed;
        public bool papaQuestFtueSeen;

        // Challenge
        public string activeChallengeId;
        public int challengeProgress;
        public bool challengeRewardCollected;
        public int challengeCrownsAcquired;

        // Seasonal event
        public string activeSeasonalEventId;
        public int activeSeasonalEventCohort;
        public string activeSeasonalEventCohortName;
        public int activeSeasonalEventProgress;
        public int activeSeasonalEventSeenProgress;
        public bool activeSeasonalEventPlayerHasSeen;
        public bool activeSeasonalEventPaidToWin;
        public DateTime activeSeasonalEventPlayerStartTime;
        public List<string> seasonalEventsPlayed = new List<string>();

        // Streak event
        public string currentStreakEventId;
        public int currentStreakProgress;
        public int userViewedStreakProgress;

        // Minimap event
        public string activeMinimapEventId;
        public DateTime activeMinimapEventStartTime;
        /// <summary>
        /// The highest level won in the active minimap event. Only wins raise it, and completing
        /// the event resets it to 0.
        /// </summary>
        public int activeMinimapEventProgress;
        public bool activeMinimapEventLastLevelOutcome;
        /// <summary>
        /// default(DateTime) here means no outcome has been recorded.
        /// </summary>
        public DateTime activeMinimapLastLevelOutcomeDate;
        public bool activeMinimapEventFTUEPopupShown;
        public bool activeMinimapEventIntroAnimShown;
        public bool activeMinimapEventTimeOutPopupShown;
        public bool activeMinimapEventRewardsGiven;
        /// <summary>
        /// Ids of completed minimap events, appended when an event is completed.
        /// </summary>
        public List<string> minimapEventsPlayed = new List<string>();

        /// <summary>The balance: the sum of every coin transaction.</summary>
        public int GetCoins()
        {
            // Each value in coinTransactions is that id's running total, so the balance is never
            // stored itself. For example, -30 under one id and 100 under another gives 70. An
            // empty dictionary gives 0, and LINQ's Sum throws OverflowException past int.MaxValue.
            return coinTransactions.Values.Sum();
        }

        public int GetTotalBoosters()
        {
            // Adds up the held count of every booster kind.
            return boosterInventory.quantities.Values.Sum();
        }

        /// <summary>
        /// The day (1 to 7) of the daily gift waiting today, or null when today's was collected.
        /// Missing a day starts the streak again from day 1.
        /// </summary>
        public int? GetDailyGiftDay()
        {
            // Compares calendar days against the UTC date, so the gift day rolls over at UTC
            // midnight.
            DateTime today = DateTime.UtcNow.Date;
            if (dailyGiftLastTimeAwarded.Date == today)
            {
                return null;
            }
            // If the last award was yesterday and the streak is 3, this gives day 4. A streak of 7
            // wraps to day 1 (7 % 7 + 1). A gap of two or more days, or a date never set, also
            // gives day 1.
            return dailyGiftLastTimeAwarded.Date == today.AddDays(-1) ? dailyGiftStreak % 7 + 1 : 1;
        }

        /// <summary>Records a coin change under its transaction id; a negative amount spends.</summary>
        public void AddCoinTransaction(string id, int amount)
        {
            int previous;
            // For a new id, TryGetValue leaves previous at 0, so the first amount is stored as it
            // is. Repeated ids accumulate: 50 then -20 under one id store 30.
            coinTransactions.TryGetValue(id, out previous);
            coinTransactions[id] = previous + amount;
        }

        /// <summary>Counts one more time the quest has been handed to the player.</summary>
        public void AddEncounteredQuest(string questId)
        {
            // Matched by id, so each quest id has one entry; Find returns null the first time a
            // quest is seen.
            QuestCountPair pair = encounteredQuests.Find(p => p.id == questId);
            if (pair == null)
            {
                encounteredQuests.Add(new QuestCountPair { id = questId, count = 1 });
            }
            else
            {
                // Find returns the listed object itself, so the increment updates the entry in the
                // list.
                pair.count++;
            }
        }

        public string Dump()
        {
            // Serialises the whole record, public fields included, as indented JSON using
            // Json.NET's default settings.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
