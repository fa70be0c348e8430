using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The game's icons by id: boosters by their type's name, items, chests, streak crowns.</summary>
    public class IconDatabase : ScriptableObject
    {
        [SerializeField] private List<string> m_iconIds = new List<string>();

        /// <summary>The icon, or null when the database has none for the id.</summary>
        public Sprite GetIcon(string iconId)
        {
            return iconId != null && m_iconIds.Contains(iconId) ? Resources.Load<Sprite>("Icons/" + iconId) : null;
        }

        public Sprite GetIconForChest(ChestType chestType)
        {
            return GetIcon(chestType + "Chest");
        }

        public Sprite GetIcon(BoosterType boosterType)
        {
            return GetIcon(boosterType.ToString());
        }

        /// <summary>The crown of a win streak, from 1 up.</summary>
        public Sprite GetIconForStreak(int streakLevel)
        {
            return GetIcon("StreakCrown" + streakLevel);
        }
    }
}
