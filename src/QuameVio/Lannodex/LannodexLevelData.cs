using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A level of this game: the board, the bubbles to shoot, the mode, the items to collect
    /// (none on a boss-only level), the boss's health and the super character.
    /// </summary>
    public class LannodexLevelData : ILevelData
    {
        public string GameMode { get; set; } = QuameVio.BubbleShooter.GameMode.PopBubbles.ToString();
        public int bubbleCount { get; set; }
        public List<string[]> rows { get; set; } = new List<string[]>();
        public List<Dictionary<string, object>> bubbles { get; set; } = new List<Dictionary<string, object>>();
        public ItemProgress[] objectives;
        public int bossHealth;
        public string superMivilinId;

        /// <summary>The level's items to collect, none collected yet; null when it has none.</summary>
        public static ItemProgress[] GetLevelCollectObjectives(ILevelData levelData)
        {
            var data = levelData as LannodexLevelData;
            if (data == null || data.objectives == null)
            {
                return null;
            }
            return data.objectives.Select(o => new ItemProgress { stringId = o.stringId, totalQuantity = o.totalQuantity }).ToArray();
        }

        public static string GetSuperMivilinId(ILevelData levelData)
        {
            var data = levelData as LannodexLevelData;
            return data == null ? null : data.superMivilinId;
        }
    }
}
