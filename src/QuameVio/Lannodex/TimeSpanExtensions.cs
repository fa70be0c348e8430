/*
 * Formats a time span as a countdown clock.
 */
using System;

namespace QuameVio.Lannodex
{
    public static class TimeSpanExtensions
    {
        /// <summary>"1:05:09" from an hour up, "5:09" below.</summary>
        public static string ToPrettyString(this TimeSpan span)
        {
            // A negative span shows as 0:00.
            if (span < TimeSpan.Zero)
            {
                span = TimeSpan.Zero;
            }
            // Hours come from TotalHours, so days fold into them: 26 h 5 min 9 s gives "26:05:09",
            // while 59 min 59 s gives "59:59".
            return span.TotalHours >= 1
                ? string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds)
                : string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
        }
    }
}
