using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.ExampleProject
{
    /// <summary>
    /// The levels by number, a hundred a file ("Levels0", "Levels100"...), each a JSON object of
    /// levels keyed by number. The first hundred ship in Resources; the others are essential CDN files.
    /// </summary>
    public static class LevelDatabase
    {
        private const int LevelsPerFile = 100;

        private static readonly Dictionary<string, Dictionary<string, LannodexLevelData>> s_files =
            new Dictionary<string, Dictionary<string, LannodexLevelData>>();

        public static ILevelData GetLevelData(int levelNumber)
        {
            string fileName = "Levels" + levelNumber / LevelsPerFile * LevelsPerFile;
            Dictionary<string, LannodexLevelData> levels;
            if (!s_files.TryGetValue(fileName, out levels))
            {
                string json = ReadFile(fileName);
                levels = json == null ? null : JsonConvert.DeserializeObject<Dictionary<string, LannodexLevelData>>(json);
                if (levels != null)
                {
                    s_files[fileName] = levels;
                }
            }
            LannodexLevelData level;
            if (levels == null || !levels.TryGetValue(levelNumber.ToString(), out level))
            {
                LogIt.Error("LevelDatabase", "No level " + levelNumber + " in " + fileName);
                return null;
            }
            // The A/B table's bubble count for the player's cohort, where it holds the level.
            int? bubbleCount = ABTesting.Instance.GetBubbles(levelNumber);
            if (bubbleCount.HasValue)
            {
                level.bubbleCount = bubbleCount.Value;
            }
            return level;
        }

        /// <summary>A level of the running minimap event: its file, downloaded from the CDN, holds that one level.</summary>
        public static ILevelData GetMinimapLevelData(int levelIndex)
        {
            MinimapEventData active = MinimapEventManager.Instance.GetActiveEvent();
            string path = active == null || levelIndex >= active.levelsFileList.Length ? null : DownloadManager.Instance.GetLocalPath(active.levelsFileList[levelIndex]);
            if (path == null)
            {
                LogIt.Error("LevelDatabase", "No minimap level " + levelIndex);
                return null;
            }
            return JsonConvert.DeserializeObject<LannodexLevelData>(File.ReadAllText(path));
        }

        private static string ReadFile(string fileName)
        {
            if (fileName == "Levels0")
            {
                TextAsset asset = Resources.Load<TextAsset>(fileName);
                return asset == null ? null : asset.text;
            }
            string path = DownloadManager.Instance.GetLocalPath(fileName + ".json");
            return path == null ? null : File.ReadAllText(path);
        }
    }
}
