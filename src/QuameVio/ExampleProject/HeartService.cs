/*
 * Keeps the player's hearts in the saved player data, reading the cap and the refill interval from
 * game constants on each access. Regular hearts come back lazily: the readers and RemoveHeart
 * first call Refill, which adds one heart for each whole interval passed since
 * heartReplenishStartTime. Extra hearts sit outside the cap and are spent before regular ones.
 * This class calls no save.
 */
using System;
using QuameVio.Lannodex;

namespace QuameVio.ExampleProject
{
    /// <summary>
    /// Hearts kept in the save: up to MAX_HEARTS, one more every HEART_REFILL_MINUTES (UTC clock)
    /// while below, extra hearts over the most, and unlimited hearts until a time.
    /// </summary>
    public class HeartService : IHeartService
    {
        private static int MaxHearts
        {
            get { return GameConstants.GetInt("MAX_HEARTS"); }
        }

        private static TimeSpan s_refillTime
        {
            get { return TimeSpan.FromMinutes(GameConstants.GetInt("HEART_REFILL_MINUTES")); }
        }

        private static LannodexPlayerData playerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        public bool isUnlimitedHeartsActive
        {
            get { return playerData.unlimitedHeartsEndTime > DateTime.UtcNow; }
        }

        public int heartsRemaining
        {
            get
            {
                Refill();
                return playerData.hearts + playerData.extraHearts;
            }
        }

        public TimeSpan? timeUntilNextHeart
        {
            get
            {
                Refill();
                if (playerData.hearts >= MaxHearts)
                {
                    return null;
                }
                // After Refill less than one interval has passed, so this is positive: start
                // 10:00, interval 30 minutes, now 10:20 gives 10 minutes.
                return playerData.heartReplenishStartTime + s_refillTime - DateTime.UtcNow;
            }
        }

        public bool RemoveHeart()
        {
            Refill();
            if (playerData.extraHearts > 0)
            {
                playerData.extraHearts--;
                return true;
            }
            if (playerData.hearts <= 0)
            {
                return false;
            }
            // The clock starts only when leaving full; below full it is already running, and
            // restarting it would drop the time already counted.
            if (playerData.hearts == MaxHearts)
            {
                playerData.heartReplenishStartTime = DateTime.UtcNow;
            }
            playerData.hearts--;
            return true;
        }

        public void AddHeart()
        {
            if (playerData.hearts < MaxHearts)
            {
                playerData.hearts++;
            }
            else
            {
                playerData.extraHearts++;
            }
        }

        public void FillHearts()
        {
            // The clock is left alone: at the cap Refill adds nothing and timeUntilNextHeart
            // returns null.
            playerData.hearts = Math.Max(playerData.hearts, MaxHearts);
        }

        public void AddExtraHeart(int count)
        {
            playerData.extraHearts += count;
        }

        public void GrantUnlimitedHeartsBooster(TimeSpan duration)
        {
            // A running booster is extended: 1 hour left plus a 2-hour grant ends 3 hours from
            // now.
            DateTime from = isUnlimitedHeartsActive ? playerData.unlimitedHeartsEndTime : DateTime.UtcNow;
            playerData.unlimitedHeartsEndTime = from + duration;
        }

        /// <summary>Gives the hearts that came back while the player was away.</summary>
        private static void Refill()
        {
            // Hearts 2, cap 5, interval 30 minutes, start 9:00, now 10:10: two hearts come back,
            // giving 4 hearts and start 10:00, so the 10 minutes past 10:00 still count toward the
            // next heart.
            while (playerData.hearts < MaxHearts && DateTime.UtcNow - playerData.heartReplenishStartTime >= s_refillTime)
            {
                playerData.hearts++;
                playerData.heartReplenishStartTime += s_refillTime;
            }
        }
    }
}
