using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A win-streak event: when it starts and for how many hours, from which level, the boosters
    /// each step of the streak gives, and what a loss does to the streak.
    /// </summary>
    [Serializable]
    public struct StreakEventData
    {
        public enum StreakLoseType
        {
            Reset,
            OneDrop
        }

        public string Id;
        public string StartDate;
        public int HourDuration;
        public int RequiredLevel;
        public string MinVersion;
        public List<BoosterType> BoostersInOrder;
        public StreakLoseType LoseType;

        /// <summary>StartDate ("yyyy-MM-dd HH:mm", UTC).</summary>
        public DateTime parsedStartDate
        {
            get { return DateTime.ParseExact(StartDate, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal); }
        }

        public int MaxStreakCount
        {
            get { return BoostersInOrder == null ? 0 : BoostersInOrder.Count; }
        }

        public TimeSpan? TimeRemaining
        {
            get
            {
                return ServerTime.isServerTimeFetched
                    ? parsedStartDate.AddHours(HourDuration) - ServerTime.GetCurrentServerDateTime()
                    : (TimeSpan?)null;
            }
        }

        public string TimeRemainingText
        {
            get { return TimeRemaining.HasValue ? TimeRemaining.Value.ToPrettyString() : string.Empty; }
        }
    }
}
