/*
 * Loads the level meta data list once from a JSON text asset in Resources. It then answers whether
 * a level index is a mission level by scanning that list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The levels' meta data, from Resources/LevelMetaDatabase.json.</summary>
    public static class LevelMetaDatabase
    {
        private static List<LevelMetaData> s_levels;

        public static List<LevelMetaData> GetAllLevelMetaData()
        {
            if (s_levels == null)
            {
                TextAsset data = Resources.Load<TextAsset>(nameof(LevelMetaDatabase));
                // A missing asset gives an empty list, so every level then counts as a non-mission
                // level. Either result is cached for as long as the static lives.
                s_levels = data == null ? new List<LevelMetaData>() : JsonConvert.DeserializeObject<List<LevelMetaData>>(data.text);
            }
            return s_levels;
        }

        public static bool IsMissionLevel(int levelIndex)
        {
            // Scans the whole list on every call. If several entries share an index, the level
            // counts as a mission level when any of them says so.
            return GetAllLevelMetaData().Exists(l => l.levelIndex == levelIndex && l.isMissionLevel);
        }
    }
}
