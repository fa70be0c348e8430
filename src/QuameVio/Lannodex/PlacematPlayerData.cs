using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Where the player's characters and decorations stand on the placemat of each location.
    /// </summary>
    [Serializable]
    public class PlacematPlayerData
    {
        public NpcPlacematData[] npcs = new NpcPlacematData[0];
        public bool TileSpacesHaveBeenAssigned;
    }
}
