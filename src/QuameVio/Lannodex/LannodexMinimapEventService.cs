/*
 * Adapts the player's save to the minimap event model through a singleton that is created on first
 * use. Each property reads or writes the minimap fields of
 * LannodexSaveService.Instance.playerData. When the runtime starts, a manager prefab is loaded
 * from Resources, kept across scene loads and initialised with this singleton as its model. Wins
 * raise the event's progress, and both wins and losses stamp the last outcome with the current UTC
 * time. CompleteCurrentEvent moves the active id to the played list, clears progress, the outcome
 * and the rewards flag, and then saves.
 */
using System;
using System.Collections.Generic;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
    /// <summary>The player's side of the minimap events, kept in the save.</summary>
    public class LannodexMinimapEventService : IMinimapModel
    {
        private static LannodexMinimapEventService s_instance;

        public static LannodexMinimapEventService Instance
        {
            // Created on the first read and reused by every later read.
            get { return s_instance ?? (s_instance = new LannodexMinimapEventService()); }
        }

        /// <summary>The minimap's manager, kept across scenes, with this save as its model.</summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        private static void CreateManager()
        {
            // Resources.Load returns null if no asset named MinimapEventManager exists, and
            // Instantiate then throws, so the prefab must sit in a Resources folder.
            MinimapEventManager manager = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<MinimapEventManager>("MinimapEventManager"));
            UnityEngine.Object.DontDestroyOnLoad(manager.gameObject);
            // The manager gets this singleton as its model, so it reads and writes the save only
            // through the members below.
            manager.Init(Instance);
        }

        /// <summary>
        /// Looked up on every use, so if the save service replaces its playerData, later reads and
        /// writes go to the new record.
        /// </summary>
        private static LannodexPlayerData playerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        public string Cohort
        {
            get { return MinimapEventManager.DefaultCohortName; }
        }

        public string ActiveEventId
        {
            get { return playerData.activeMinimapEventId; }
            set { playerData.activeMinimapEventId = value; }
        }

        public List<string> CompletedEventIds
        {
            get { return playerData.minimapEventsPlayed; }
        }

        public int HighestMainGameLevelNumberCompleted
        {
            // The save counts from 0 and the model counts from 1: a stored index of 4 reports
            // level 5 as the highest completed.
            get { return playerData.highestLevelCompletedIndex + 1; }
        }

        public int LevelNumberCompleted
        {
            get { return playerData.activeMinimapEventProgress; }
        }

        public bool RewardsGivenForActiveEvent
        {
            get { return playerData.activeMinimapEventRewardsGiven; }
        }

        public int GetCurrentEventProgress()
        {
            return playerData.activeMinimapEventProgress;
        }

        public void RecordLevelWin(int levelNumber)
        {
            // Progress never goes down. After a win at level 3, a later win reported for level 2
            // leaves it at 3.
            playerData.activeMinimapEventProgress = Math.Max(playerData.activeMinimapEventProgress, levelNumber);
            RecordOutcome(true);
        }

        public void RecordLevelLoss()
        {
            RecordOutcome(false);
        }

        public string GetRewardIdForCurrentEvent()
        {
            MinimapEventData active = MinimapEventManager.Instance.GetActiveEvent();
            // Null when the manager has no active event.
            return active == null ? null : active.rewardDataId;
        }

        public void RewardsGivenToUser()
        {
            playerData.activeMinimapEventRewardsGiven = true;
        }

        /// <summary>The event done: played, and its progress cleared for the next.</summary>
        public void CompleteCurrentEvent()
        {
            // The id is appended before it is cleared below. In the opposite order the played list
            // would receive an empty string.
            playerData.minimapEventsPlayed.Add(playerData.activeMinimapEventId);
            playerData.activeMinimapEventId = string.Empty;
            playerData.activeMinimapEventProgress = 0;
            playerData.activeMinimapEventRewardsGiven = false;
            ResetLevelWinStatus();
            LannodexSaveService.Instance.Save(true);
        }

        /// <summary>The last level's outcome is forgotten, as when it was never played.</summary>
        public void ResetLevelWinStatus()
        {
            playerData.activeMinimapEventLastLevelOutcome = false;
            // default(DateTime) is DateTime.MinValue, the value an unset date has, so this reads
            // as no outcome recorded.
            playerData.activeMinimapLastLevelOutcomeDate = default(DateTime);
        }

        private static void RecordOutcome(bool won)
        {
            playerData.activeMinimapEventLastLevelOutcome = won;
            // UTC, so the stamp does not move with the device's time zone.
            playerData.activeMinimapLastLevelOutcomeDate = DateTime.UtcNow;
        }
    }
}
