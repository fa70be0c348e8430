/*
 * Builds the rows of the decorations tab from the database, the placemat model and the saved
 * player data, rebuilding the list on every query. Each row counts the copies of its decoration
 * that sit in the placemat's inventory location. Rows that are unlocked but not yet seen drive the
 * unseen count and the recently-unlocked id. Buying removes coins, appends an inventory entry to
 * the placemat's Npcs array, saves and asks the owner to refresh badges. Placing and opening the
 * coin shop are handed to callbacks given to the constructor.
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
    /// The decorations tab: the decorations each location's shop sells, how many of each wait in
    /// the inventory, and buying one for coins. A decoration bought waits in the inventory as a
    /// copy with its own unique id until it is placed. The pinned quest's starred ones are marked.
    /// </summary>
    public class DecorationsPaneViewModel : BaseViewModel, IDecorationsPaneViewModel
    {
        /// <summary>
        /// One row of the tab, a snapshot taken when GetDecorationsForLocation ran; later purchases
        /// or sightings do not change an existing row.
        /// </summary>
        public class DecorationItemData
        {
            public DecorationData decorationData;
            public string decorationId;
            public int npcItemPrice;
            public bool isStored;
            public bool isQuestObject;
            public int quantityStored;
            public bool isUnlocked;
            public bool isBuyable;
            public bool isSeenByPlayer;
        }

        /// <summary>
        /// The decoration that BuyDecoration gives without charging while the shop tutorial popup
        /// is not yet marked as shown.
        /// </summary>
        private const string PinkHouseId = "MivilinHousePinkDecor";

        private readonly MivilinDatabase m_database;
        private readonly PlacematViewModel m_placemat;
        private readonly Action<Vector3, string> m_onPlace;
        private readonly Action m_openCoinShop;
        private readonly Action m_refreshBadges;
        private readonly Action m_paneLoaded;

        public DecorationsPaneViewModel(MivilinDatabase database, PlacematViewModel placemat, Action<Vector3, string> onPlace, Action openCoinShop, Action refreshBadges, Action paneLoaded)
        {
            m_database = database;
            m_placemat = placemat;
            m_onPlace = onPlace;
            m_openCoinShop = openCoinShop;
            m_refreshBadges = refreshBadges;
            m_paneLoaded = paneLoaded;
        }

        /// <summary>
        /// Read on every access, so it always follows the player data the save service currently
        /// holds.
        /// </summary>
        private static LannodexPlayerData PlayerData
        {
            get { return LannodexSaveService.Instance.playerData; }
        }

        public void InfoButtonClicked()
        {
            // Reuses the tool-tip named MaxMivilinText and swaps its text id before opening it.
            ToolTipText tip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
            tip.toolTipText.id = "Decorations_Info";
            ToolTipService.instance.Open(tip);
        }

        public bool IsStoreFTUEShown()
        {
            return PlayerData.shopFTUEPopupShown;
        }

        public string GetCurrentLocation()
        {
            return m_placemat.LocationId;
        }

        public bool IsLocationUnlocked(string locationId)
        {
            CollectionLocationData? location = CollectionLocationDatabase.Instance.GetLocationData(locationId);
            // A location id that the location database does not know counts as locked.
            return location.HasValue && CollectionLocationDatabase.IsUnlocked(location.Value, PlayerData);
        }

        public int GetUnseenNpcCountForLocation(string locationId)
        {
            // Example: three decorations sold at the location, two of them unlocked and one of
            // those already seen, gives 1.
            return GetDecorationsForLocation(locationId).FindAll(d => d.isUnlocked && !d.isSeenByPlayer).Count;
        }

        /// <summary>The decorations of a tab count as seen once the tab is shown.</summary>
        public void HandleTabClickedEvent(string locationId)
        {
            foreach (DecorationItemData item in GetDecorationsForLocation(locationId))
            {
                if (item.isUnlocked && !item.isSeenByPlayer)
                {
                    // This only adds to the in-memory list; this method does not call Save.
                    PlayerData.decorationsSeenInventory.Add(item.decorationId);
                }
            }
        }

        public List<DecorationItemData> GetDecorationsForLocation(string locationId)
        {
            var items = new List<DecorationItemData>();
            // Looked up once for the whole list; with no active pinned quest, no row is a quest
            // object.
            PinnedQuestData? pinnedQuest = PinnedQuestsManager.GetActiveEvent();
            foreach (DecorationData decoration in m_database.GetAllDecorations())
            {
                // Rows are chosen by the shop's location, so a decoration whose npcUnlockLocation
                // matches no tab appears in none.
                if (decoration.npcUnlockLocation != locationId)
                {
                    continue;
                }
                // Counts the placemat entries of this decoration that sit in the inventory
                // location; placed copies are not counted. Example: two bought and one placed
                // gives quantityStored 1 and isStored true.
                int stored = Array.FindAll(m_placemat.Model.Npcs, n => n.npcId == decoration.id && n.location == CollectionLocationDatabase.INVENTORYLOCATION).Length;
                items.Add(new DecorationItemData
                {
                    decorationData = decoration,
                    decorationId = decoration.id,
                    npcItemPrice = decoration.price,
                    isStored = stored > 0,
                    isQuestObject = pinnedQuest.HasValue && pinnedQuest.Value.StarredNpcs.Contains(decoration.id),
                    quantityStored = stored,
                    isUnlocked = PlayerData.unlockedNPCs.Contains(decoration.id),
                    isBuyable = decoration.isBuyable,
                    isSeenByPlayer = PlayerData.decorationsSeenInventory.Contains(decoration.id)
                });
            }
            return items;
        }

        public string GetRecentlyUnlockedId(string locationId)
        {
            // FindLast picks the unseen unlocked row that comes last in database order, not the
            // one unlocked most recently.
            DecorationItemData recent = GetDecorationsForLocation(locationId).FindLast(d => d.isUnlocked && !d.isSeenByPlayer);
            return recent == null ? null : recent.decorationId;
        }

        public void ClearRecentlyUnlockedId(string locationId)
        {
            // Marks every unlocked unseen decoration of the tab as seen, so GetRecentlyUnlockedId
            // then returns null for it.
            HandleTabClickedEvent(locationId);
        }

        public void PlaceDecoration(Vector3 position, string npcId)
        {
            m_onPlace(position, npcId);
        }

        /// <summary>
        /// Pays the price, or nothing for the pink house of the first-purchase tutorial, and puts a
        /// new copy in the inventory. The detail view only offers this when the coins suffice.
        /// </summary>
        public void BuyDecoration(DecorationItemData item, Vector3 position)
        {
            // Free only while the shop tutorial is not marked as shown; after that, the pink house
            // costs its price like any other decoration.
            bool isFree = item.decorationId == PinkHouseId && !PlayerData.shopFTUEPopupShown;
            if (!isFree)
            {
                MivilinInventory.RemoveCoins(item.npcItemPrice, CoinEffector.OTHER, item.decorationId);
            }
            // Each copy's id is the decoration id followed by the first 10 characters of a new
            // GUID, so copies of one decoration differ while still starting with the decoration
            // id.
            string uniqueId = item.decorationId + Guid.NewGuid().ToString().Substring(0, 10);
            // The array is copied into a list, extended and assigned back, so the model receives a
            // new array.
            var npcs = new List<NpcPlacematData>(m_placemat.Model.Npcs);
            // A new copy starts in the inventory location at position zero.
            npcs.Add(new NpcPlacematData(uniqueId, item.decorationId, CollectionLocationDatabase.INVENTORYLOCATION, new int2(0), true));
            m_placemat.Model.Npcs = npcs.ToArray();
            // Saves after both the coin removal and the new inventory entry, then has the badges
            // refreshed from the changed state.
            LannodexSaveService.Instance.Save(false);
            m_refreshBadges();
        }

        public void OpenCoinShop()
        {
            m_openCoinShop();
        }

        public void PaneLoaded()
        {
            // Of the constructor's callbacks, only this one may be null.
            if (m_paneLoaded != null)
            {
                m_paneLoaded();
            }
        }
    }
}
