using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>The placemat's tiles: which are taken, and the free one nearest a point.</summary>
    public static class BasePlacematGrid
    {
        /// <summary>Adds the tiles of the model's location its characters stand on, but the one left out.</summary>
        public static void FillBlockedTilePositions(ref HashSet<int2> blocked, IPlacematModel model, string excludedUniqueNpcId)
        {
            foreach (NpcPlacematData npc in model.Npcs)
            {
                if (npc.location == model.LocationId && npc.uniqueNpcId != excludedUniqueNpcId)
                {
                    blocked.Add(npc.tilePosition);
                }
            }
        }

        /// <summary>The free tile, in the grid, nearest the centre (ring by ring), or null when none is free.</summary>
        public static int2? GetNearestVacantTilePosition(int2 center, int2 size, int2 gridSize, HashSet<int2> blocked)
        {
            for (int ring = 0; ring < gridSize.x + gridSize.y; ring++)
            {
                for (int dx = -ring; dx <= ring; dx++)
                {
                    for (int dy = -ring; dy <= ring; dy++)
                    {
                        var tile = new int2(center.x + dx, center.y + dy);
                        bool onRing = System.Math.Abs(dx) == ring || System.Math.Abs(dy) == ring;
                        if (onRing && tile.x >= 0 && tile.y >= 0 && tile.x + size.x <= gridSize.x && tile.y + size.y <= gridSize.y && !blocked.Contains(tile))
                        {
                            return tile;
                        }
                    }
                }
            }
            return null;
        }
    }
}
