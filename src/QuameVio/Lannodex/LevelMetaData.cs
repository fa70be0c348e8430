using System;

namespace QuameVio.Lannodex
{
    /// <summary>What the game knows of a level beyond its board: whether winning it completes a mission.</summary>
    [Serializable]
    public class LevelMetaData
    {
        public int levelIndex;
        public bool isMissionLevel;
    }
}
