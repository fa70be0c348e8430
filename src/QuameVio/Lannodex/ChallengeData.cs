/*
 * Parses the stored start and end text again on every property read, so a changed field shows at
 * once and a malformed one throws a FormatException at that read.
 */
using System;
using System.Globalization;

namespace QuameVio.Lannodex
{
    /// <summary>An endless challenge: its id and the UTC window it runs in ("yyyy-MM-dd HH:mm").</summary>
    [Serializable]
    public class ChallengeData
    {
        public string ID;
        public string startDateTime;
        public string endDateTime;

        public DateTime parsedStartTime
        {
            get { return Parse(startDateTime); }
        }

        public DateTime parsedEndTime
        {
            get { return Parse(endDateTime); }
        }

        private static DateTime Parse(string text)
        {
            // AssumeUniversal reads text without a zone as UTC, and AdjustToUniversal keeps the
            // result in UTC (Kind Utc) rather than converting it to the device's local time.
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
