using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The time events run by. Its server here is the machine's UTC clock, so it is known at once.
    /// </summary>
    public static class ServerTime
    {
        public static bool isServerTimeFetched
        {
            get { return true; }
        }

        public static DateTime GetCurrentServerDateTime()
        {
            return DateTime.UtcNow;
        }
    }
}
