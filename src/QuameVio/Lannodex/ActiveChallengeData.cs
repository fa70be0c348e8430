using System;

namespace QuameVio.Lannodex
{
    /// <summary>The endless challenge the player is in: the challenge running now and its time left.</summary>
    public class ActiveChallengeData
    {
        public static ChallengeData challengeData;

        public string challengeId;

        public static TimeSpan? timeRemaining
        {
            get
            {
                return challengeData == null ? (TimeSpan?)null : challengeData.parsedEndTime - ServerTime.GetCurrentServerDateTime();
            }
        }

        public string TimeRemainingText()
        {
            return timeRemaining.HasValue ? timeRemaining.Value.ToPrettyString() : string.Empty;
        }
    }
}
