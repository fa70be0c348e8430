/*
 * Holds the ordered list of collection locations as a ScriptableObject. It is loaded once from
 * Resources and then overwritten by a downloaded JSON file, if one is present, whose name is kept
 * in the asset. Lookups walk the array in stored order. Unlock checks compare the player's
 * completed level count with each location's required level. Next navigation skips locked entries
 * and wraps, previous navigation steps back through the full list, and id lookup returns the first
 * match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuameVio.Lannodex.Collection
{
    public class CollectionLocationDatabase : ScriptableObject
    {
        public const string INVENTORYLOCATION = "INVENTORY";
        /// <summary>
        /// Decorations unlocked in this location are read by both loaders from the bundles in the
        /// built-in bundles path.
        /// </summary>
        public const string DEFAULTLOCATION = "villageLocation";

        /// <summary>
        /// This name is passed to the download manager to find the downloaded copy. Being
        /// serialized, it can itself be replaced by LoadJson.
        /// </summary>
        [SerializeField] string m_cdnFilename = "CollectionLocationDatabase.json";
        [SerializeField] private CollectionLocationData[] m_locations;
        /// <summary>
        /// Set on the first Instance access. A failed Resources load leaves it null, so the next
        /// access tries again.
        /// </summary>
        static CollectionLocationDatabase s_instance;

        CollectionLocationDatabase()
        {
        }

        public static CollectionLocationDatabase Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load<CollectionLocationDatabase>("CollectionLocationDatabase");
                    if (s_instance == null)
                    {
                        LogIt.Error("CollectionLocationDatabase", "Unable to load CollectionLocationDatabase from Resources.");
                    }
                    else
                    {
                        // A downloaded json, when present, replaces the bundled values, so the
                        // downloaded file wins over what was saved into the asset. One that cannot
                        // be read or parsed is logged, and the bundled values are kept.
                        try
                        {
                            var latestJson = s_instance.GetLatestJson();
                            if (!string.IsNullOrEmpty(latestJson))
                            {
                                s_instance.LoadJson(latestJson);
                            }
                        }
                        catch (Exception e)
                        {
                            LogIt.Error("CollectionLocationDatabase", "Unable to load the downloaded locations: " + e.Message);
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Returns null when no downloaded copy is known. A read failure from File.ReadAllText
        /// throws and is caught by Instance.
        /// </summary>
        string GetLatestJson()
        {
            if (string.IsNullOrEmpty(m_cdnFilename))
            {
                LogIt.Error(this, "Cannot GetLatestJson of a null or empty filename");
                return null;
            }

            string pathOfCdnFile = ServerService.DownloadManager.Instance.GetLocalPath(m_cdnFilename);
            if (string.IsNullOrEmpty(pathOfCdnFile))
            {
                LogIt.Warn(this, "DownloadManager does not have a local path for m_cdnFilename " + m_cdnFilename);
                return null;
            }

            return File.ReadAllText(pathOfCdnFile);
        }

        /// <summary>
        /// Loads with JsonUtility, replacing any existing data.
        /// </summary>
        /// <exception cref="ArgumentException">If the given json was not parseable by JsonUtility.</exception>
        public void LoadJson(string json)
        {
            // FromJsonOverwrite writes into this object; fields absent from the JSON keep their
            // current values.
            JsonUtility.FromJsonOverwrite(json, this);
        }

        /// <summary>
        /// Returns json of all data used by JsonUtility.
        /// </summary>
        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Example: locations A, B and C require levels 1, 3 and 5, and highestLevelCompletedIndex
        /// is 3, which makes 4 levels. Only A and B are unlocked, so from A the result is B, and
        /// from B it wraps to A.
        /// </summary>
        public string GetNextLocation(string currentLocation, LannodexPlayerData pData)
        {
            if (this.m_locations == null || this.m_locations.Length <= 0)
            {
                LogIt.Error(this, "Missing m_locations");
                return null;
            }

            // Get all the unlocked locations
            var unlockedLocationDatas = new List<CollectionLocationData>();
            for (int i = 0; i < this.m_locations.Length; i++)
            {
                if (IsUnlocked(this.m_locations[i], pData))
                {
                    unlockedLocationDatas.Add(this.m_locations[i]);
                }
            }

            // Now go look throught them
            for (int i = 0; i < unlockedLocationDatas.Count; i++)
            {
                var data = unlockedLocationDatas[i];
                if (data.Id == currentLocation)
                {
                    if (i + 1 < unlockedLocationDatas.Count)
                    {
                        var nextData = unlockedLocationDatas[i + 1];
                        return nextData.Id;
                    }
                    else
                    {
                        // If we reached the end of the line, wrap back arund
                        var firstData = unlockedLocationDatas[0];
                        return firstData.Id;
                    }
                }
            }
            // Reached when currentLocation is unknown or locked. The first unlocked location is
            // returned instead.
            LogIt.Error(this, "Unable to find location following " + currentLocation);
            if (unlockedLocationDatas.Count > 0)
            {
                return unlockedLocationDatas[0].Id;
            }
            // Reached when no location is unlocked, which includes a null pData.
            return this.m_locations[0].Id;
        }

        public static bool IsUnlocked(CollectionLocationData location, LannodexPlayerData pData)
        {
            if (pData == null)
            {
                LogIt.Error("CollectionLocationDatabase", "unable to find player data");
                return false;
            }
            // The completed index is zero-based, so adding one gives a count. An index of 2 means
            // 3 levels, which unlocks a location requiring 3.
            int playerLevels = pData.highestLevelCompletedIndex + 1;
            return (playerLevels >= location.RequiredLevelNumber);
        }

        /// <summary>
        /// With a null pData every location counts as locked, and the list comes back empty.
        /// </summary>
        public List<string> GetAllUnlockedLocationIds(LannodexPlayerData pData)
        {
            var locationsToReturn = new List<string>();
            for (int i = 0; i < this.m_locations.Length; i++)
            {
                if (IsUnlocked(this.m_locations[i], pData))
                {
                    locationsToReturn.Add(this.m_locations[i].Id);
                }
            }
            return locationsToReturn;
        }

        public string GetPrevLocation(string currentLocation)
        {
            string toReturn = string.Empty;

            // find the index
            int currentIndex = 0;
            // This walks the full list, not just unlocked entries. An unknown id leaves
            // currentIndex at 0, so it gets an empty string, the same as the first location.
            for (int i = 0; i < this.m_locations.Length; i++)
            {
                if (this.m_locations[i].Id == currentLocation)
                {
                    currentIndex = i;
                    break;
                }
            }

            if (currentIndex > 0)
            {
                // Just return the previous item in the list if it exists
                return this.m_locations.ElementAt(currentIndex - 1).Id;
            }
            return toReturn;
        }

        public CollectionLocationData? GetLocationData(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LogIt.Error(this, "Cannot find LocationData for a null or empty locationId");
                return null;
            }

            // The first location with a matching Id wins.
            for (int i = 0; i < this.m_locations.Length; i++)
            {
                if (this.m_locations[i].Id == locationId)
                {
                    return this.m_locations[i];
                }
            }
            LogIt.Error(this, "Cannot find LocationData for locationId " + locationId);
            return null;
        }
        public CollectionLocationData[] GetAllLocations()
        {
            if (m_locations == null)
            {
                LogIt.Error(this, "null m_locations");
                return null;
            }

            // Returns a new array, so replacing or reordering entries in it leaves m_locations
            // unchanged.
            var toReturn = new CollectionLocationData[m_locations.Length];
            if (m_locations.Length > 0)
            {
                m_locations.CopyTo(toReturn, 0);
            }
            return toReturn;
        }
    }
}
