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
            get { return s_instance ?? (s_instance = new LannodexMinimapEventService()); }
        }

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
            playerData.activeMinimapEventProgress = Math.Max(playerData.activeMinimapEventProgress, levelNumber);
            RecordOutcome(true);
        }

        public void RecordLevelLoss()
        {
            RecordOutcome(false);
        }

        /// <summary>The last level's outcome is forgotten, as when it was never played.</summary>
        public void ResetLevelWinStatus()
        {
            playerData.activeMinimapEventLastLevelOutcome = false;
            playerData.activeMinimapLastLevelOutcomeDate = default(DateTime);
        }

        private static void RecordOutcome(bool won)
        {
            playerData.activeMinimapEventLastLevelOutcome = won;
            playerData.activeMinimapLastLevelOutcomeDate = DateTime.UtcNow;
        }
    }
}
