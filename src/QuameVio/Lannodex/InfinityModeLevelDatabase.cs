using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The endless levels, keyed "difficulty,number" in Resources/InfinityLevels.json, in the
    /// form of the other levels. The harder ones come as more are completed.
    /// </summary>
    public static class InfinityModeLevelDatabase
    {
        private const int LevelsPerDifficulty = 5;

        /// <summary>The key of the level last handed out.</summary>
        public static string loadedInfinityLevelInfo { get; private set; }

        /// <summary>
        /// The level of the key given, when it is one; otherwise the first of the right difficulty
        /// not played yet, which joins the played list (all played: the list starts again).
        /// </summary>
        public static ILevelData GetInfinityLevel(int highestCompleted, ref List<string> levelsPlayed, string levelInfo)
        {
            TextAsset file = Resources.Load<TextAsset>("InfinityLevels");
            Dictionary<string, LannodexLevelData> levels = file == null
                ? new Dictionary<string, LannodexLevelData>()
                : JsonConvert.DeserializeObject<Dictionary<string, LannodexLevelData>>(file.text);
            string key = levelInfo;
            if (string.IsNullOrEmpty(key) || !levels.ContainsKey(key))
            {
                List<string> difficulties = levels.Keys.Select(k => k.Split(',')[0]).Distinct().ToList();
                string difficulty = difficulties.Count == 0 ? null : difficulties[System.Math.Min(highestCompleted / LevelsPerDifficulty, difficulties.Count - 1)];
                List<string> candidates = levels.Keys.Where(k => k.StartsWith(difficulty + ",")).ToList();
                List<string> played = levelsPlayed;
                if (candidates.All(played.Contains))
                {
                    played.RemoveAll(candidates.Contains);
                }
                key = candidates.FirstOrDefault(k => !played.Contains(k));
                if (key != null)
                {
                    levelsPlayed.Add(key);
                }
            }
            loadedInfinityLevelInfo = key;
            return key == null ? null : levels[key];
        }
    }
}
