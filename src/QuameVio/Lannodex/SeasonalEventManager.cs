/*
 * Keeps the running seasonal event in two places: its definition in
 * ActiveSeasonalEvent.seasonalEventData, which Init sets, and the player's progress and flags in
 * the save. Until a definition is set, GetCurrentSeasonalEventState returns null and nothing
 * counts. The Record methods update progress only while the event runs and is unfinished.
 * SetCurrentSeasonalEventState writes a state back and saves. CompleteCurrentSeasonalEvent marks
 * the event played, so a later Init can pick another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The seasonal event: the one of the player's cohort (SEASONAL_EVENT_COHORT) running by the
    /// UTC clock from the player's level, from Resources/SeasonalEvents; its progress, counted from
    /// pops, supers and wins, is kept in the save.
    /// </summary>
    public static class SeasonalEventManager
    {
        /// <summary>
        /// Start and end strings must match this pattern exactly; ParseExact throws for any other
        /// shape, which stops Init.
        /// </summary>
        private const string DateFormat = "MM/dd/yyyy HH:mm:ss";

        private static LannodexPlayerData playerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        /// <summary>Takes the running event, starting it in the save when it is new to the player.</summary>
        public static void Init()
        {
            // This is cleared first, so a missing file, an unknown cohort or no matching entry
            // leaves no event active.
            ActiveSeasonalEvent.seasonalEventData = null;
            TextAsset asset = Resources.Load<TextAsset>("SeasonalEvents");
            string cohortName = GameConstants.GetString("SEASONAL_EVENT_COHORT");
            // The cohort is picked by name from a JSON list; a missing asset or an unmatched name
            // gives null.
            SeasonalEventCohort cohort = asset == null ? null : JsonConvert.DeserializeObject<List<SeasonalEventCohort>>(asset.text).Find(c => c.name == cohortName);
            if (cohort == null)
            {
                return;
            }
            // Windows are compared against the UTC time from ServerTime, and the parsed times are
            // stored on each entry.
            DateTime now = ServerTime.GetCurrentServerDateTime();
            foreach (SeasonalEventData data in cohort.seasonalEvents)
            {
                data.parsedStartTime = DateTime.ParseExact(data.startDateTime, DateFormat, CultureInfo.InvariantCulture);
                data.parsedEndTime = DateTime.ParseExact(data.endDateTime, DateFormat, CultureInfo.InvariantCulture);
                // A player qualifies when the next level (highest completed index plus one) is at
                // least requiredLevel; index 9 means level 10, which meets a requirement of 10.
                // The window includes its start and excludes its end.
                bool isRunning = data.parsedStartTime <= now && now < data.parsedEndTime && playerData.highestLevelCompletedIndex + 1 >= data.requiredLevel;
                // An entry is taken if it is the player's saved active event, even past its end,
                // or if it is running and not yet played. The loop takes the first such entry in
                // file order.
                if (data.ID == playerData.activeSeasonalEventId || isRunning && !playerData.seasonalEventsPlayed.Contains(data.ID))
                {
                    // Only a newly chosen event resets the saved progress, flags and start time;
                    // the saved event resumes as it was. Nothing is saved here.
                    if (data.ID != playerData.activeSeasonalEventId)
                    {
                        playerData.activeSeasonalEventId = data.ID;
                        playerData.activeSeasonalEventCohortName = cohort.name;
                        playerData.activeSeasonalEventProgress = 0;
                        playerData.activeSeasonalEventSeenProgress = 0;
                        playerData.activeSeasonalEventPlayerHasSeen = false;
                        playerData.activeSeasonalEventPaidToWin = false;
                        playerData.activeSeasonalEventPlayerStartTime = now;
                    }
                    ActiveSeasonalEvent.seasonalEventData = data;
                    return;
                }
            }
        }

        public static ActiveSeasonalEvent GetCurrentSeasonalEventState()
        {
            // Each call builds a fresh snapshot from the save, so a change to it lasts only once
            // written back, as Record and SetCurrentSeasonalEventState do.
            if (string.IsNullOrEmpty(playerData.activeSeasonalEventId) || ActiveSeasonalEvent.seasonalEventData == null)
            {
                return null;
            }
            return new ActiveSeasonalEvent(playerData.activeSeasonalEventId, playerData.activeSeasonalEventCohortName,
                playerData.activeSeasonalEventProgress, playerData.activeSeasonalEventPlayerHasSeen, playerData.activeSeasonalEventPaidToWin);
        }

        public static void SetCurrentSeasonalEventState(ActiveSeasonalEvent state)
        {
            playerData.activeSeasonalEventProgress = state.progress;
            playerData.activeSeasonalEventPlayerHasSeen = state.playerHasSeen;
            playerData.activeSeasonalEventPaidToWin = state.paidToWin;
            LannodexSaveService.Instance.Save(false);
        }

        /// <summary>The event rewarded: it is played, and the next one may start.</summary>
        public static void CompleteCurrentSeasonalEvent()
        {
            // Adding the id to the played list keeps Init from choosing this event again. Clearing
            // the id and the definition makes GetCurrentSeasonalEventState return null from here
            // on.
            playerData.seasonalEventsPlayed.Add(playerData.activeSeasonalEventId);
            playerData.activeSeasonalEventId = string.Empty;
            ActiveSeasonalEvent.seasonalEventData = null;
            LannodexSaveService.Instance.Save(true);
        }

        public static bool seasonalEventInProgress
        {
            get
            {
                // Running means a state exists and positive time is left; a missing timeRemaining
                // value counts as not running.
                return GetCurrentSeasonalEventState() != null && ActiveSeasonalEvent.timeRemaining.HasValue &&
                       ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds > 0;
            }
        }

        public static bool HasCompletedSeasonalEvent
        {
            get
            {
                ActiveSeasonalEvent state = GetCurrentSeasonalEventState();
                // The event is done once paid for or once progress reaches its amount, for example
                // 25 of 25. A non-null state guarantees the definition read here is set.
                return state != null && (state.paidToWin || state.progress >= ActiveSeasonalEvent.seasonalEventData.amount);
            }
        }

        public static void RecordBubblePopped(IBubble bubble)
        {
            Record(state => state.BubblePopped(bubble));
        }

        public static void RecordSuperActivated(string super)
        {
            Record(state => state.SuperActivated(super));
        }

        public static void RecordLevelWon(string super)
        {
            Record(state => state.WinLevel(super));
        }

        /// <summary>Counts for the running event while it is not done; the level's end saves it.</summary>
        private static void Record(Action<ActiveSeasonalEvent> count)
        {
            // Nothing counts once time is up or the event is done.
            if (seasonalEventInProgress && !HasCompletedSeasonalEvent)
            {
                ActiveSeasonalEvent state = GetCurrentSeasonalEventState();
                count(state);
                // Only the progress is copied back, and only in memory; nothing is saved here.
                playerData.activeSeasonalEventProgress = state.progress;
            }
        }
    }
}
