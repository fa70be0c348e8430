using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The player's timed quest of the older kind: which one, its cohort, when it expires, how
    /// far it is, its extensions, and whether it was seen or paid to win. The quest's data is
    /// shared by all, as the service last read it.
    /// </summary>
    public class ActivePapaQuest
    {
        public static PapaQuestData quest;

        public string papaQuestId;
        public string questCohort;
        public DateTimeOffset expiration;
        public int plannedReward;
        public int progress;
        public int extentions;
        public bool playerHasSeen;
        public bool paidToWin;

        public ActivePapaQuest(string id, string cohort, DateTimeOffset expiration)
        {
            papaQuestId = id;
            questCohort = cohort;
            this.expiration = expiration;
        }

        public ActivePapaQuest(string id, string cohort, DateTimeOffset expiration, int plannedReward, int progress, int extentions, bool playerHasSeen, bool paidToWin)
            : this(id, cohort, expiration)
        {
            this.plannedReward = plannedReward;
            this.progress = progress;
            this.extentions = extentions;
            this.playerHasSeen = playerHasSeen;
            this.paidToWin = paidToWin;
        }

        public TimeSpan TimeRemaining()
        {
            return expiration - DateTimeOffset.UtcNow;
        }

        /// <summary>"1d 4:05:09", or empty once the time is over.</summary>
        public string TimeRemainingText()
        {
            TimeSpan left = TimeRemaining();
            if (left <= TimeSpan.Zero)
            {
                return string.Empty;
            }
            return (left.Days > 0 ? left.Days + "d " : string.Empty) + string.Format("{0}:{1:D2}:{2:D2}", left.Hours, left.Minutes, left.Seconds);
        }

        public float GetProgressRatio()
        {
            return quest == null || quest.amount <= 0 ? 0f : Math.Min(1f, (float)progress / quest.amount);
        }

        /// <summary>The coins to finish now: a price for each level still to win.</summary>
        public int PayToWinCost()
        {
            return Math.Max(0, quest.amount - progress) * quest.payToWinCostPerLevel;
        }

        /// <summary>The coins for more time, rising with each extension bought.</summary>
        public int ExtentionCost()
        {
            return quest.extentionCost * (extentions + 1);
        }

        public override string ToString()
        {
            return "papaQuestId '" + papaQuestId + "', progress '" + progress + "', expiration '" + expiration + "', extentions '" + extentions + "'";
        }
    }
}
