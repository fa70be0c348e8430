using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// One daily quest of the database: the event it counts and how many make the goal.
    /// </summary>
    [Serializable]
    public class QuestData
    {
        public string id;
        public QuestGroup questGroup;
        public QuestDifficulty questDifficulty;
        public int requiredLevel;
        public QuestEventBus.EventType questEvent;
        public int goalAmount;
        public QuestType questType;
        public string decorationId;
        public string titleLocalizationId;
        public string descriptionLocalizationId;
        public ChestType rewardType;
    }
}
