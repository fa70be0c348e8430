using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>A placed character as the walking AI drives it.</summary>
    public interface IPlacematNpcViewModel
    {
        string NpcTypeId { get; }
        bool IsWalking { get; set; }
        bool ShouldWave { get; set; }
        Vector2 Direction { get; set; }
        /// <summary>
        /// Every member but NpcTypeId can be set, so the walking AI writes its state back here.
        /// </summary>
        float EarliestWalkTime { get; set; }
        int2 TilePosition { get; set; }
        int2 TargetTilePosition { get; set; }
        Vector2 PlacematLocalPosition { get; set; }
    }
}
