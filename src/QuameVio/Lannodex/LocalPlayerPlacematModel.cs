/*
 * Exposes the player's placemat from the save as a placemat model, reading
 * LannodexSaveService.Instance.playerData on every access. Construction fills in a default
 * location when none is set. Once per save it also gives each entry its own vacant tile, and each
 * tile taken is blocked for the entries after it. The TileSpacesHaveBeenAssigned flag stops that
 * pass from running on later constructions.
 */
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The player's own placemat, in the save. The first time, every character is given a free
    /// tile nearest the placemat's centre.
    /// </summary>
    public class LocalPlayerPlacematModel : IPlacematModel
    {
        public const string DefaultLocationId = "villageLocation";

        public LocalPlayerPlacematModel()
        {
            // A null or empty location id becomes the village location. The change stays in memory
            // until something saves.
            if (string.IsNullOrEmpty(playerData.CurrentCollectionLocationId))
            {
                playerData.CurrentCollectionLocationId = DefaultLocationId;
            }
            PlacematPlayerData positions = playerData.placematPositions;
            if (!positions.TileSpacesHaveBeenAssigned)
            {
                var blocked = new HashSet<int2>();
                // Integer halves: a 9 by 7 grid would give the centre (4, 3).
                var center = new int2(PlacematViewModel.DefaultGridSize.x / 2, PlacematViewModel.DefaultGridSize.y / 2);
                for (int i = 0; i < positions.npcs.Length; i++)
                {
                    // Entries still at (0,0) start their search from the centre, and others start
                    // from their own tile. The blocked set holds only tiles taken earlier in this
                    // loop, not the positions of entries not yet reached.
                    int2? tile = BasePlacematGrid.GetNearestVacantTilePosition(positions.npcs[i].tilePosition == new int2(0) ? center : positions.npcs[i].tilePosition,
                        new int2(1), PlacematViewModel.DefaultGridSize, blocked);
                    // When no vacant tile is found, the entry keeps its old position and blocks
                    // nothing.
                    if (tile.HasValue)
                    {
                        positions.npcs[i].tilePosition = tile.Value;
                        blocked.Add(tile.Value);
                    }
                }
                // Set even when some entries got no tile, so those entries are not searched again.
                positions.TileSpacesHaveBeenAssigned = true;
            }
        }

        private static LannodexPlayerData playerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        public NpcPlacematData[] Npcs
        {
            get { return playerData.placematPositions.npcs; }
            set { playerData.placematPositions.npcs = value; }
        }

        public string LocationId
        {
            get { return playerData.CurrentCollectionLocationId; }
        }
    }
}
