using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// How many times a daily quest has been handed to the player.
    /// </summary>
    [Serializable]
    public class QuestCountPair
    {
        public string id;
        public int count;
    }
}
