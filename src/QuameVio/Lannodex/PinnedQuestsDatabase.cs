/*
 * Holds pinned-quest definitions grouped by cohort in a ScriptableObject that can be refilled from
 * an encrypted JSON file. Loading decrypts the text, deserializes a list of cohort/quest pairs and
 * hands it to UpdateData, which stores it and sorts each cohort's quests by SortOrder. One query
 * looks up a quest by id across all cohorts. The other picks, within one cohort, the unplayed
 * quest whose level window contains the player level and whose required level is highest. Both
 * queries reject quests whose minimum version is above the running app version, and SaveToJson
 * writes the same encrypted format back out.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Opt-in JSON serialization reads and writes only the fields marked JsonProperty, under the
    /// given names. Deserialization can therefore fill the private fields, while other code sees
    /// them only through read-only getters.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct PinnedQuestData
    {
        public enum PinnedQuestType
        {
            ReachLevel,
            PlaceStarredNpcs
        }

        [JsonProperty("id")] [SerializeField] private string m_id;
        [JsonProperty("sortOrder")] [SerializeField] private int m_sortOrder;
        [JsonProperty("minVersion")] [SerializeField] private string m_minVersion;
        [SerializeField] [JsonProperty("locationId")] private string m_locationId;
        [JsonProperty("requiredLevel")] [SerializeField] private int m_requiredLevel;
        /// <summary>
        /// This is an exclusive upper bound: the quest is offered only while the player level is
        /// below this value.
        /// </summary>
        [SerializeField] [JsonProperty("lastLevelAvailableOn")] private int m_lastLevelAvailableOn;
        /// <summary>
        /// The JSON names questHeader and questBlurb map to the title and blurb localization keys.
        /// </summary>
        [SerializeField] [JsonProperty("questHeader")] private string m_questTitleLocKey;
        [SerializeField] [JsonProperty("questBlurb")] private string m_questBlurbLocKey;
        [SerializeField] [JsonProperty("pinnedQuestType")] private PinnedQuestType m_pinnedQuestType;
        [JsonProperty("pinnedQuestAmount")] [SerializeField] private int m_pinnedQuestAmount;
        [SerializeField] [JsonProperty("starredNpcs")] private List<string> m_starredNpcs;
        [JsonProperty("rewardType")] [SerializeField] private ChestType m_rewardType;

        public PinnedQuestData(int _sortOrder, string _id, string _minVersion, string _locationId,
            int _requiredLevel, int _lastLevelAvailableOn, string _questTitleLocKey, string _questBlurbLocKey,
            PinnedQuestType _pinnedQuestType, int _pinnedQuestAmount,
            List<string> _starredNpcs, ChestType _rewardType
        )
        {
            m_sortOrder = _sortOrder;
            m_id = _id;
            m_minVersion = _minVersion;
            m_locationId = _locationId;
            m_requiredLevel = _requiredLevel;
            m_lastLevelAvailableOn = _lastLevelAvailableOn;
            m_questTitleLocKey = _questTitleLocKey;
            m_questBlurbLocKey = _questBlurbLocKey;
            m_pinnedQuestType = _pinnedQuestType;
            m_pinnedQuestAmount = _pinnedQuestAmount;
            m_starredNpcs = _starredNpcs;
            m_rewardType = _rewardType;
        }

        public int SortOrder
        {
            get { return m_sortOrder; }
        }

        public string Id
        {
            get { return m_id; }
        }

        public string MinVersion
        {
            get { return m_minVersion; }
        }

        public string LocationId
        {
            get { return m_locationId; }
        }

        public int RequiredLevel
        {
            get { return m_requiredLevel; }
        }

        public int LastLevelAvailableOn
        {
            get { return m_lastLevelAvailableOn; }
        }

        public string QuestTitleLocKey
        {
            get { return m_questTitleLocKey; }
        }

        public string QuestBlurbLocKey
        {
            get { return m_questBlurbLocKey; }
        }

        public PinnedQuestType PinnedQuestTypeRef
        {
            get { return m_pinnedQuestType; }
        }

        public int PinnedQuestAmount
        {
            get { return m_pinnedQuestAmount; }
        }

        public List<string> StarredNpcs
        {
            get { return m_starredNpcs; }
        }

        public ChestType RewardType
        {
            get { return m_rewardType; }
        }
    }

    /// <summary>
    /// Pairs one cohort name with its quests. If the same cohort name appears twice in the list,
    /// both entries are searched.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct PinnedQuestsCohortDataPair
    {
        [JsonProperty("cohort")] public string cohort;
        [JsonProperty("quests")] public List<PinnedQuestData> quests;

        public PinnedQuestsCohortDataPair(string _cohort, List<PinnedQuestData> _quests)
        {
            cohort = _cohort;
            quests = _quests;
        }
    }

    [CreateAssetMenu]
    public class PinnedQuestsDatabase : ScriptableObject
    {
        [SerializeField] private string m_spreadSheetId;
        [SerializeField] private string m_tableNameInSheet;
        [SerializeField] private List<PinnedQuestsCohortDataPair> m_cohortDataList;

        private bool m_stopLogSpam;

        /// <summary>
        /// Get one event by Id. If it meets the requirements.
        /// </summary>
        /// <param name="eventId">Event id that we're querying.</param>
        /// <returns>Returns a PinnedQuestData instance if the event id is valid. And the player version it at least the min client version.
        /// Returns default(PinnedQuestData) if it doesn't find the quest or if it doesn't meet the min version requirements.</returns>
        public PinnedQuestData? GetQuestDataById(string eventId)
        {
            if (m_cohortDataList == null)
                return default(PinnedQuestData?);

            for (int cohortIndex = 0; cohortIndex < m_cohortDataList.Count; cohortIndex++)
            {
                // Each cohort's quests list must be non-null for this loop.
                for (int dataIndex = 0; dataIndex < m_cohortDataList[cohortIndex].quests.Count; dataIndex++)
                {
                    PinnedQuestsCohortDataPair pair = m_cohortDataList[cohortIndex];
                    PinnedQuestData data = pair.quests[dataIndex];

                    if (data.Id == eventId && MeetsVersionRequirement(data))
                    {
                        return data;
                    }
                }
            }

            return default(PinnedQuestData?);
        }

        /// <summary>
        /// Picks, within the matching cohort, a quest where RequiredLevel &lt;= highestLevel &lt;
        /// LastLevelAvailableOn and whose id is not in pinnedQuestsPlayed, choosing the highest
        /// RequiredLevel. On a tie the later quest in the list wins because of &gt;=. For example,
        /// at level 12, quest A (10 to 20) and quest B (12 to 15) give B.
        /// </summary>
        public PinnedQuestData? GetLatestPinnedQuestData(int highestLevel, string cohortGroup,
            List<string> pinnedQuestsPlayed)
        {
            if (m_cohortDataList == null)
                return default(PinnedQuestData?);

            PinnedQuestData? latestQuestData = default(PinnedQuestData?);
            int latestQuestRequiredLevel = int.MinValue;

            for (int cohortDataListIndex = 0; cohortDataListIndex < m_cohortDataList.Count; cohortDataListIndex++)
            {
                PinnedQuestsCohortDataPair currentQuestGroup = m_cohortDataList[cohortDataListIndex];
                if (currentQuestGroup.cohort != cohortGroup)
                    continue;

                for (int dataIndex = 0; dataIndex < currentQuestGroup.quests.Count; dataIndex++)
                {
                    PinnedQuestData data = currentQuestGroup.quests[dataIndex];
                    int requiredLevel = data.RequiredLevel;
                    int lastRequiredLevel = data.LastLevelAvailableOn;

                    if (requiredLevel >= latestQuestRequiredLevel && highestLevel >= requiredLevel &&
                        highestLevel < lastRequiredLevel)
                    {
                        // pinnedQuestsPlayed must be non-null.
                        if (!pinnedQuestsPlayed.Contains(data.Id))
                        {
                            // The threshold rises before the version check. A quest too new for
                            // this app therefore still shuts out lower-level quests that come
                            // after it in the list, while a lower-level quest picked before it
                            // stays picked.
                            latestQuestRequiredLevel = requiredLevel;

                            // If the client version is lower the required version, this will stay null.
                            if (MeetsVersionRequirement(data))
                            {
                                latestQuestData = data;
                            }
                        }
                    }
                }
            }

            return latestQuestData;
        }

        public void RetrieveDataFromGoogleSheet()
        {
        }

        /// <summary>
        /// Updates m_cohortDataList and sorts all quests by SortOrder value.
        /// </summary>
        public void UpdateData(List<PinnedQuestsCohortDataPair> _cohortDataList)
        {
            // The list is stored by reference, not copied, and its quest lists are sorted in
            // place, so the caller sees the new order. A null list throws on Count.
            m_cohortDataList = _cohortDataList;
            if (m_cohortDataList.Count > 0)
            {
                for (int i = 0; i < m_cohortDataList.Count; i++)
                {
                    PinnedQuestsCohortDataPair pair = m_cohortDataList[i];
                    if (pair.quests.Count > 0)
                    {
                        // List.Sort is not stable, so quests with equal SortOrder can land in any
                        // order. That order decides ties in GetLatestPinnedQuestData.
                        m_cohortDataList[i]
                            .quests
                            .Sort((q1, q2) => q1.SortOrder.CompareTo(q2.SortOrder));
                    }
                }
            }
        }

        /// <summary>
        /// Generates an encrypted JSON file. Used for debugging.
        /// </summary>
        /// <param name="filename">Filename post fixed with ".json".</param>
        public void SaveToJson(string filename)
        {
            // Uses the same JsonNetSerializer and Encryption pair as LoadFromJsonString, so files
            // written here can be read back by LoadFromJsonFile.
            string serializedObject =
                SerializationHelpers.SerializeToContent<List<PinnedQuestsCohortDataPair>, JsonNetSerializer>(
                    m_cohortDataList);

            serializedObject = Encryption.Encrypt(serializedObject);
            System.IO.File.WriteAllText(filename + ".json", serializedObject);
        }

        /// <summary>
        /// Loads from a local file and parses the data. Used mainly for debugging.
        /// </summary>
        /// <param name="pathToJsonFileWithExtension">The path for the json file.</param>
        public void LoadFromJsonFile(string pathToJsonFileWithExtension)
        {
            string json = System.IO.File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(json);
        }

        /// <summary>
        /// Only a successful, non-null parse replaces the data. A deserialization error is rethrown
        /// to the caller, and because newData is null by then, the finally block leaves the
        /// existing list in place.
        /// </summary>
        private void LoadFromJsonString(string json)
        {
            json = Encryption.Decrypt(json);

            List<PinnedQuestsCohortDataPair> newData = null;

            try
            {
                newData = SerializationHelpers.DeserializeFromContent<List<PinnedQuestsCohortDataPair>,
                    JsonNetSerializer>(json);
            }
            catch (Exception)
            {
                newData = null;
                throw;
            }
            finally
            {
                if (newData != null)
                {
                    UpdateData(newData);
                }
            }
        }

        /// <summary>
        /// Compares System.Version values. An empty or unparsable app version is logged and treated
        /// as 0.0.0, an empty minimum version always passes, and an unparsable minimum fails. For
        /// example, app 1.4.2 against minimum 1.4 passes, because a version with fewer components
        /// compares lower.
        /// </summary>
        private bool MeetsVersionRequirement(PinnedQuestData pinnedQuestData)
        {
            string appVersionString = Application.version.Trim();
            if (string.IsNullOrEmpty(appVersionString))
            {
                LogIt.Error("PinnedQuestDatabase", $"Unexpected appVersionString {appVersionString}");
                appVersionString = "0.0.0";
            }

            Version appVersion;
            try
            {
                appVersion = new Version(appVersionString);
            }
            catch (Exception ex)
            {
                LogIt.Error("PinnedQuestDatabase",
                    $"Unable to parse appVersionString {appVersionString}. Received {ex}: {ex.Message}");
                appVersion = new Version(0, 0, 0);
            }

            string pinnedQuestMinVersionString = pinnedQuestData.MinVersion;

            if (string.IsNullOrEmpty(pinnedQuestMinVersionString))
                return true;

            Version pinnedQuestMinVersion;
            try
            {
                pinnedQuestMinVersion = new Version(pinnedQuestMinVersionString);
            }
            catch (Exception ex)
            {
                LogIt.Error("PinnedQuestDatabase",
                    $"Unable to parse pinnedQuestMinVersionString. Received {ex}: {ex.Message}");
                return false;
            }

            return appVersion >= pinnedQuestMinVersion;
        }
    }
}
