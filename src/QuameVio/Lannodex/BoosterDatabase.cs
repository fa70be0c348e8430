using System;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Each booster's price in coins and the level that must be completed before it unlocks
    /// (-1: never locked).
    /// </summary>
    public class BoosterDatabase : ScriptableObject
    {
        [Serializable]
        public class BoosterData
        {
            public BoosterType type;
            public int requiredLevel = -1;
            public int coinCost;
        }

        [SerializeField] private List<BoosterData> m_boosters = new List<BoosterData>();

        private BoosterData Get(BoosterType type)
        {
            return m_boosters.Find(b => b.type == type) ?? new BoosterData { type = type };
        }

        public int GetRequiredLevelToComplete(BoosterType type)
        {
            return Get(type).requiredLevel;
        }

        /// <summary>The booster's name in the player's language ("Booster_" and its type in the text table).</summary>
        public string GetLocalizedName(BoosterType type)
        {
            return Localization.GetText("Booster_" + type);
        }

        public int GetCoinCost(BoosterType type)
        {
            return Get(type).coinCost;
        }

        /// <summary>Whether the booster is still locked for a player with that many levels completed.</summary>
        public bool BoosterIsLocked(BoosterType type, int levelsCompleted)
        {
            int required = GetRequiredLevelToComplete(type);
            return required != -1 && required > levelsCompleted;
        }
    }
}
