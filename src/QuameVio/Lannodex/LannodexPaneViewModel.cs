/*
 * Builds the characters tab's list in one pass over the database's characters, reading the
 * player's save for each one. During that pass it marks newly unlocked characters as seen in the
 * save and keeps the last such id in RecentlyUnlockedMivilinId. Placing a character is handed
 * straight to the callback given to the constructor, and the info button opens a tooltip.
 */
using System;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The characters tab: every character of the database, whether it is unlocked, waiting in the
    /// inventory to be placed, and seen. Opening the tab marks the unlocked ones as seen.
    /// </summary>
    public class LannodexPaneViewModel : BaseViewModel, ILannodexPaneViewModel
    {
        public class LannodexItemData
        {
            public MivilinData mivilinData;
            public string mivilinId;
            public bool isUnlocked;
            /// <summary>
            /// True when the placemat has an entry for this character at the inventory location.
            /// </summary>
            public bool isStored;
            public bool isSeenByPlayer;
        }

        private readonly Action<Vector3, string> m_onPlace;

        public LannodexPaneViewModel(MivilinDatabase database, bool shouldBadge, Action<Vector3, string> onPlace)
        {
            m_onPlace = onPlace;
            ShouldBadge = shouldBadge;
            LannodexList = new List<LannodexItemData>();
            LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
            foreach (MivilinData mivilin in database.GetAllLannodex())
            {
                bool isUnlocked = playerData.unlockedNPCs.Contains(mivilin.id);
                LannodexList.Add(new LannodexItemData
                {
                    mivilinData = mivilin,
                    mivilinId = mivilin.id,
                    isUnlocked = isUnlocked,
                    isStored = Array.Exists(playerData.placematPositions.npcs, n => n.uniqueNpcId == mivilin.id && n.location == CollectionLocationDatabase.INVENTORYLOCATION),
                    isSeenByPlayer = playerData.lannodexSeenInventory.Contains(mivilin.id)
                });
                // This check runs after the item is built, so on the opening that first sees an
                // unlock the item still has isSeenByPlayer false. Later openings show it as seen.
                if (isUnlocked && !playerData.lannodexSeenInventory.Contains(mivilin.id))
                {
                    // When several characters are newly unlocked, the last one in database order
                    // is kept here.
                    RecentlyUnlockedMivilinId = mivilin.id;
                    // This changes only the in-memory record; nothing here saves it.
                    playerData.lannodexSeenInventory.Add(mivilin.id);
                }
            }
        }

        public List<LannodexItemData> LannodexList { get; private set; }

        public string RecentlyUnlockedMivilinId { get; private set; }

        public bool ShouldBadge { get; private set; }

        public void InfoButtonClicked()
        {
            // Fetches the tooltip registered as "MaxMivilinText", then replaces its text id with
            // "Lannodex_Info" before opening it.
            ToolTipText tip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
            tip.toolTipText.id = "Lannodex_Info";
            ToolTipService.instance.Open(tip);
        }

        public void PlaceMivilin(Vector3 position, string npcId)
        {
            m_onPlace(position, npcId);
        }
    }
}
