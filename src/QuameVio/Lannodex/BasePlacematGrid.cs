using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>The placemat's tiles: which are taken, and the free place nearest a tile.</summary>
    public static class BasePlacematGrid
    {
        /// <summary>Adds every tile that the items of the model's location stand on, but the one left out.</summary>
        public static void FillBlockedTilePositions(ref HashSet<int2> blocked, IPlacematModel model, string excludedUniqueNpcId)
        {
            foreach (NpcPlacematData npc in model.Npcs)
            {
                BasePlaceableData data;
                if (npc.location != model.LocationId || npc.uniqueNpcId == excludedUniqueNpcId)
                {
                    continue;
                }
                int2 size = MivilinDatabase.Instance.TryGetBasePlaceableData(npc.npcId, out data) ? data.tileSize : new int2(1);
                for (int x = 0; x < size.x; x++)
                {
                    for (int y = 0; y < size.y; y++)
                    {
                        blocked.Add(npc.tilePosition + new int2(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// The bottom-left tile, nearest the one given (ring by ring), where an item of this size
        /// fits inside the grid on free tiles; null when there is no such place.
        /// </summary>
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
                        if (onRing && tile.x >= 0 && tile.y >= 0 && tile.x + size.x <= gridSize.x && tile.y + size.y <= gridSize.y && IsFree(tile, size, blocked))
                        {
                            return tile;
                        }
                    }
                }
            }
            return null;
        }

        private static bool IsFree(int2 tile, int2 size, HashSet<int2> blocked)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    if (blocked.Contains(tile + new int2(x, y)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
