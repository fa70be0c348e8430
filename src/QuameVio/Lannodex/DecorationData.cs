using System;

namespace QuameVio.Lannodex
{
    /// <summary>A decoration of the collection: the location whose shop sells it, and its coin price.</summary>
    [Serializable]
    public class DecorationData : BasePlaceableData
    {
        public string npcUnlockLocation;
        public bool isBuyable;
        public int price;
    }
}
