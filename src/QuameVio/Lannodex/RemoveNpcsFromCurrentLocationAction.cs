/*
 * Rearranges the current location so that the NPCs named in npcsToShowArray are shown there:
 * listed NPCs move to the center tile and unlisted ones at this location go to inventory. Entries
 * without an npc id and decorations are left as they are. Unlisted NPCs at other locations are not
 * moved.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class RemoveNpcsFromCurrentLocationAction : CollectionAction
    {
        public string[] npcsToShowArray;

        List<string> npcsToShow = new List<string>();

        public override void OnEnter()
        {
            base.OnEnter();
            // The list is rebuilt from the array on each entry, and a null array throws here.
            npcsToShow = new List<string>(npcsToShowArray);

            for (var i = 0; i < PlacematViewModel.Model.Npcs.Length; ++i)
            {
                var detail = PlacematViewModel.Model.Npcs[i];
                if(string.IsNullOrEmpty(detail.npcId))
                    continue;
                if (mivilinDatabase.GetNpcType(detail.npcId) == NpcType.DECORATION)
                    continue;
                // First pass: a listed NPC anywhere but inventory, including another location or
                // none, is centered here; an unlisted NPC at this location goes to inventory and
                // keeps its tile.
                if (detail.location != "INVENTORY" && npcsToShow.Contains(detail.npcId))
                    PlacematViewModel.SetNpcLocationInData(detail.uniqueNpcId, PlacematViewModel.Model.LocationId,
                        PlacematViewModel.GetCenterTile());
                else if (detail.location == PlacematViewModel.Model.LocationId && !npcsToShow.Contains(detail.npcId))
                    PlacematViewModel.SetNpcLocationInData(detail.uniqueNpcId, "INVENTORY",
                        detail.tilePosition);

                // The second pass reads the same detail. Listed NPCs in inventory move to the
                // center, and unlisted ones with no location yet are sent to inventory at tile
                // zero; placed ones keep their location and tile.
                if (detail.location == "INVENTORY" && npcsToShow.Contains(detail.npcId))
                    PlacematViewModel.SetNpcLocationInData(detail.uniqueNpcId, PlacematViewModel.Model.LocationId,
                        PlacematViewModel.GetCenterTile());
                else if (string.IsNullOrEmpty(detail.location) && !npcsToShow.Contains(detail.npcId))
                    PlacematViewModel.SetNpcLocationInData(detail.uniqueNpcId, "INVENTORY",
                        new int2(0));
            }

            Finish();
        }
    }
}
