namespace QuameVio.Lannodex
{
    /// <summary>The seasonal event the player is in, kept in the save.</summary>
    public static class SeasonalEventManager
    {
        private static LannodexPlayerData playerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        /// <summary>The player's event, or null when there is none or its data is not loaded.</summary>
        public static ActiveSeasonalEvent GetCurrentSeasonalEventState()
        {
            if (string.IsNullOrEmpty(playerData.activeSeasonalEventId) || ActiveSeasonalEvent.seasonalEventData == null)
            {
                return null;
            }
            return new ActiveSeasonalEvent(playerData.activeSeasonalEventId, playerData.activeSeasonalEventCohortName,
                playerData.activeSeasonalEventProgress, playerData.activeSeasonalEventPlayerHasSeen, playerData.activeSeasonalEventPaidToWin);
        }

        public static bool seasonalEventInProgress
        {
            get
            {
                return GetCurrentSeasonalEventState() != null && ActiveSeasonalEvent.timeRemaining.HasValue &&
                       ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds > 0;
            }
        }

        public static bool HasCompletedSeasonalEvent
        {
            get
            {
                ActiveSeasonalEvent state = GetCurrentSeasonalEventState();
                return state != null && (state.paidToWin || state.progress >= ActiveSeasonalEvent.seasonalEventData.amount);
            }
        }
    }
}
