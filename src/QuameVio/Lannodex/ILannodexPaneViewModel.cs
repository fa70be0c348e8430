using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// What the Mivilin list pane reads and calls.
    /// </summary>
    public interface ILannodexPaneViewModel : IViewModel
    {
        List<LannodexPaneViewModel.LannodexItemData> LannodexList { get; }
        string RecentlyUnlockedMivilinId { get; }
        bool ShouldBadge { get; }

        void InfoButtonClicked();

        /// <summary>
        /// Places one of type npcId at position.
        /// </summary>
        void PlaceMivilin(Vector3 position, string npcId);
    }
}
