using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A timed quest: the levels to win, from which level it is offered, how long it lasts and is
    /// extended, its texts, and its prices in coins.
    /// </summary>
    [Serializable]
    public class PapaQuestData
    {
        public string ID;
        public int requiredLevel;
        public int amount;
        public int durationDays;
        public int durationHours;
        public float extentionHours;
        public string blurbID;
        public string questIcon;
        public int payToWinCostPerLevel;
        public int extentionCost;
    }
}
