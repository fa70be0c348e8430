using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The daily quests, in one table per cohort; bundled in Resources, replaced by a downloaded copy.
    /// </summary>
    public class QuestDatabase : ScriptableObject
    {
        [Serializable]
        public class QuestTable
        {
            public string cohort;
            public List<QuestData> quests = new List<QuestData>();
        }

        [SerializeField] private List<QuestTable> m_tables = new List<QuestTable>();

        /// <summary>Takes the tables of a JSON file; false when there is no such file or it is unreadable.</summary>
        public bool LoadFromJsonFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(path), this);
                return true;
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                LogIt.Error(this, "Unreadable quest database " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>The cohort's quests by id; empty for an unknown cohort.</summary>
        public IDictionary<string, QuestData> GetTable(string cohort)
        {
            QuestTable table = m_tables.FirstOrDefault(t => t.cohort == cohort);
            return table == null ? new Dictionary<string, QuestData>() : table.quests.ToDictionary(q => q.id);
        }

        public QuestData GetQuestData(string id, string cohort)
        {
            QuestData data;
            return GetTable(cohort).TryGetValue(id, out data) ? data : null;
        }
    }
}
