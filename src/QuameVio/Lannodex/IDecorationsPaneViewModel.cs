using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// What the decorations pane view calls; DecorationsPaneViewModel implements it.
    /// </summary>
    public interface IDecorationsPaneViewModel : IViewModel
    {
        void InfoButtonClicked();
        bool IsStoreFTUEShown();
        string GetCurrentLocation();
        bool IsLocationUnlocked(string locationId);
        int GetUnseenNpcCountForLocation(string locationId);
        /// <summary>
        /// Marks the tab's unlocked decorations as seen.
        /// </summary>
        void HandleTabClickedEvent(string locationId);
        List<DecorationsPaneViewModel.DecorationItemData> GetDecorationsForLocation(string locationId);
        string GetRecentlyUnlockedId(string locationId);
        void ClearRecentlyUnlockedId(string locationId);
        void PlaceDecoration(Vector3 position, string npcId);
        void BuyDecoration(DecorationsPaneViewModel.DecorationItemData item, Vector3 position);
        void OpenCoinShop();
        void PaneLoaded();
    }
}
