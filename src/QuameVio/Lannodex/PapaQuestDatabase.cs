/*
 * Holds quest lists grouped by cohort name. LoadFromJson replaces the whole set from an encrypted
 * JSON file, and the lookups find a cohort, then a quest by ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The timed quests of each cohort; the CDN's file, written with the game's Encryption, replaces them.</summary>
    public class PapaQuestDatabase : ScriptableObject
    {
        [Serializable]
        public class Cohort
        {
            public string cohort;
            public List<PapaQuestData> quests = new List<PapaQuestData>();
        }

        [SerializeField] private List<Cohort> m_cohorts = new List<Cohort>();

        public void LoadFromJson(string path)
        {
            m_cohorts = JsonConvert.DeserializeObject<List<Cohort>>(Encryption.Decrypt(File.ReadAllText(path)));
        }

        public List<PapaQuestData> GetPapaQuestsForCohort(string cohort)
        {
            Cohort found = m_cohorts.Find(c => c.cohort == cohort);
            // An unknown cohort gets a fresh empty list. A known one returns its stored list
            // itself, so changes to it change the database.
            return found == null ? new List<PapaQuestData>() : found.quests;
        }

        public PapaQuestData GetMissionInfo(string id, string cohort)
        {
            // Returns null when the ID isn't in that cohort.
            return GetPapaQuestsForCohort(cohort).Find(q => q.ID == id);
        }
    }
}
