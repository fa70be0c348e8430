/*
 * Collects one level's play statistics in static fields and sends them as one analytics event.
 * BeginTracking zeroes the counters and starts the clock, StopFPS can mark when play ended, and
 * FinishTracking counts the attempt, sends the event and updates the retry count. BeginTracking
 * does not reset bubblesRemaining, retryAmount or the hefty and minimap fields, so they keep
 * whatever was last set.
 */
using System;
using System.Collections.Generic;
using QuameVio.UnityConnectedServices;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// What the player did in the current level, for analytics: tracking begins with the level and
    /// ends with its outcome, which sends it all.
    /// </summary>
    public static class UserLevelStats
    {
        public static int currencySpentSoft;
        public static bool boostersUsed_extraBubbles;
        public static bool boostersUsed_starShower;
        public static int boostersPurchased_verticalZap;
        public static int boostersPurchased_horizontalZap;
        public static int boostersPurchased_rainbowBubble;
        public static int boostersPurchased_colorClear;
        public static int boostersPurchased_superfill_ingame;
        public static int superFillAmount;
        public static int secondChancesPurchased;
        public static int bubblesRemaining;
        /// <summary>
        /// FinishTracking adds one when isRetry is set and returns it to 0 otherwise; BeginTracking
        /// leaves it alone, so it carries into the next level's event.
        /// </summary>
        public static int retryAmount;
        public static bool isHeftyLevel;
        public static string heftyLevelDifficulty;
        public static int heftyLevelNumber;
        public static bool isMinimapLevel;
        public static int minimapLevelNumber;
        public static string minimapId;

        private static DateTime s_startTime;
        /// <summary>
        /// Null until StopFPS is called; while it is null, the time is measured up to
        /// FinishTracking itself.
        /// </summary>
        private static DateTime? s_playEndTime;

        public static void BeginTracking()
        {
            currencySpentSoft = 0;
            boostersUsed_extraBubbles = boostersUsed_starShower = false;
            boostersPurchased_verticalZap = boostersPurchased_horizontalZap = boostersPurchased_rainbowBubble = 0;
            boostersPurchased_colorClear = boostersPurchased_superfill_ingame = superFillAmount = secondChancesPurchased = 0;
            s_startTime = DateTime.UtcNow;
            s_playEndTime = null;
        }

        /// <summary>Play is over: the time played stops here, whatever popups follow.</summary>
        public static void StopFPS()
        {
            s_playEndTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Sends the level's stats with its outcome; a level lost or quit is one more attempt at it,
        /// and a retry counts towards the next one.
        /// </summary>
        public static void FinishTracking(LevelOutcome outcome, bool isRetry = false)
        {
            // A win leaves the saved attempt count as it is; any other outcome adds one and saves
            // before the count is read into the event, so a first loss from 0 reports 1.
            if (outcome != LevelOutcome.WON)
            {
                LannodexSaveService.Instance.playerData.currentLevelAttempts++;
                LannodexSaveService.Instance.Save();
            }
            // For seconds, a StopFPS call 95.7 s after BeginTracking is truncated to 95, however
            // long popups then delay FinishTracking.
            var stats = new Dictionary<string, object>
            {
                { "outcome", outcome.ToString() },
                { "seconds", (int)((s_playEndTime ?? DateTime.UtcNow) - s_startTime).TotalSeconds },
                { "bubblesRemaining", bubblesRemaining },
                { "secondChancesPurchased", secondChancesPurchased },
                { "retryAmount", retryAmount },
                { "attempts", LannodexSaveService.Instance.playerData.currentLevelAttempts },
                { "extraBubbles", boostersUsed_extraBubbles },
                { "starShower", boostersUsed_starShower },
                { "verticalZap", boostersPurchased_verticalZap },
                { "horizontalZap", boostersPurchased_horizontalZap },
                { "rainbowBubble", boostersPurchased_rainbowBubble },
                { "colorClear", boostersPurchased_colorClear },
                { "superFillInGame", boostersPurchased_superfill_ingame },
                { "superFillAmount", superFillAmount },
                { "isHeftyLevel", isHeftyLevel },
                { "isMinimapLevel", isMinimapLevel }
            };
            if (isHeftyLevel)
            {
                // Joined with a comma as difficulty then number, for example "hard,12".
                stats["heftyLevel"] = heftyLevelDifficulty + "," + heftyLevelNumber;
            }
            if (isMinimapLevel)
            {
                stats["minimapLevel"] = minimapId + "," + minimapLevelNumber;
            }
            Sony.Analytics.Custom_Event("levelOutcome", stats);
            // This runs after sending, so the event carries the count from before this finish:
            // three retries then a win report 0, 1, 2 and then 3, after which the count is 0.
            retryAmount = isRetry ? retryAmount + 1 : 0;
        }
    }
}
