using System;

namespace QuameVio.BubbleShooter
{
    /// <summary>A level objective: an item, how many the level asks for, and how many are collected.</summary>
    [Serializable]
    public class ItemProgress
    {
        public string stringId;
        public int totalQuantity;
        public int currentQuantity;
    }
}
