/*
 * Holds the streak events of each cohort as a ScriptableObject and answers two lookups. One finds
 * the event running at a given time for a cohort and player level, and the other finds an event by
 * id in any cohort. The data can be replaced wholesale by UpdateData or by loading a file written
 * by SaveToJson. Files hold JSON passed through Encryption.Encrypt, and loading reverses that with
 * Encryption.Decrypt before parsing. Date lookups also filter events by a minimum app version
 * compared against Application.version.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FullInspector;

namespace QuameVio.Lannodex
{
    [CreateAssetMenu()]
    public class StreakEventsDatabase : ScriptableObject
    {
        [SerializeField] private string m_spreadSheetId;
        [SerializeField] private string m_tableNameInSheet;

        /// <summary>
        /// This is the list of events for each cohort.
        /// </summary>
        [SerializeField]
        private List<StreakEventsCohortDataPair> m_cohortDataList;

        private bool m_stopLogSpam = false;

        /// <summary>
        /// Only cohorts whose name equals cohortGroup are searched; the first event in list order
        /// that passes the level, version and time checks is returned, so overlapping events
        /// resolve to the earlier entry. Null means no match or no loaded data.
        /// </summary>
        public StreakEventData? GetEventByDate(DateTime dateTime, int highestLevelPlayed, string cohortGroup)
        {
            if (m_cohortDataList == null)
                return null;

            for (int i = 0; i < m_cohortDataList.Count; i++)
            {
                if (m_cohortDataList[i].cohort != cohortGroup) continue;

                for (int j = 0; j < m_cohortDataList[i].events.Count; j++)
                {
                    var eventData = m_cohortDataList[i].events[j];
                    var eventStart = eventData.parsedStartDate;
                    // The window is half-open: an event starting at 10:00 with HourDuration 48
                    // matches from 10:00 up to, but not including, 10:00 two days later.
                    var eventEnd = eventStart.Add(new TimeSpan(eventData.HourDuration, 0, 0));
                    

                    // The level check is inclusive: with RequiredLevel 20, a highest level of 20
                    // qualifies and 19 does not.
                    if (highestLevelPlayed < eventData.RequiredLevel)
                        continue;

                    if (!MeetsVersionRequirement(eventData))
                        continue;

                    //Dates are all from unity so we just provide 0 for the seconds which isn't necessary for events
                    if (dateTime >= eventStart && dateTime < eventEnd)
                        return eventData;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on Id alone, across all cohorts and with no date, level or version check; the
        /// first match in list order wins.
        /// </summary>
        public StreakEventData? GetEventDataById(string eventId)
        {
            if (m_cohortDataList == null)
                return null;

            for (int i = 0; i < m_cohortDataList.Count; i++)
            {
                for (int j = 0; j < m_cohortDataList[i].events.Count; j++)
                {
                    var eventData = m_cohortDataList[i].events[j];
                    if (eventData.Id == eventId)
                        return eventData;
                }
            }
            return null;
        }

        public void RetrieveDataFromGoogleSheet()
        {
        }

        /// <summary>
        /// Stores the caller's list reference as is, so later changes to that list show up in
        /// lookups.
        /// </summary>
        public void UpdateData(List<StreakEventsCohortDataPair> _cohortDataList)
        {
            m_cohortDataList = _cohortDataList;
        }

        /// <summary>
        /// Appends ".json" to filename, so pass the name without an extension; LoadFromJsonFile
        /// instead takes the full path including the extension.
        /// </summary>
        public void SaveToJson(string filename)
        {
            string json = SerializationHelpers.SerializeToContent<List<StreakEventsCohortDataPair>, JsonNetSerializer>(m_cohortDataList);
            json = Encryption.Encrypt(json);
            System.IO.File.WriteAllText(filename + ".json", json);
        }

        public void LoadFromJsonFile(string pathToJsonFileWithExtension)
        {
            string rawString = System.IO.File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(rawString);
        }

        /// <summary>
        /// Decrypts, then parses; the current list is replaced only by a non-null parse result, and
        /// a parse exception is rethrown to the caller with the old list left in place.
        /// </summary>
        private void LoadFromJsonString(string json)
        {
            json = Encryption.Decrypt(json);
            List<StreakEventsCohortDataPair> cohortDataList = null;

            try
            {
                cohortDataList = SerializationHelpers.DeserializeFromContent<List<StreakEventsCohortDataPair>, JsonNetSerializer>(json);
            }
            catch (Exception)
            {
                cohortDataList = null;
                throw;
            }
            finally
            {
                if (cohortDataList != null)
                {
                    m_cohortDataList = cohortDataList;
                }
            }
        }

        /// <summary>
        /// Events without MinVersion always pass and an unreadable MinVersion fails the event. An
        /// empty or unparsable app version is treated as 0.0.0, so it meets only minimums no higher
        /// than that.
        /// </summary>
        private bool MeetsVersionRequirement(StreakEventData streakEventData)
        {
            var appVersionString = Application.version.Trim();
            if (String.IsNullOrEmpty(appVersionString))
            {
                LogIt.Error("StreakEventDatabase", "Unexpected appVersionString " + appVersionString);
                appVersionString = "0.0.0";
            }

            Version appVersion;
            try
            {
                // System.Version needs two to four dot-separated numbers: "1.4.2" parses, while
                // "1" or "1.4-beta" throws and falls to the catch.
                appVersion = new Version(appVersionString);
            }
            catch (Exception e)
            {
                LogIt.Error("StreakEventDatabase", "Unable to parse appVersionString " + appVersionString + ". Received " + e + ": " + e.Message);
                appVersion = new Version(0, 0, 0);
            }

            var streakMinVersionString = streakEventData.MinVersion;

            //Not all events have min versions.
            if (string.IsNullOrEmpty(streakMinVersionString))
            {
                return true;
            }
            else
            {
                Version streakMinVersion;
                try
                {
                    streakMinVersion = new Version(streakMinVersionString);
                }
                catch (Exception e)
                {
                    LogIt.Error("StreakEventDatabase", "Unable to parse streakMinVersionString. Received " + e + ": " + e.Message);
                    return false;
                }

                // Compares component by component: app 1.5.2 meets a minimum of 1.5.0 but not 1.6,
                // and 1.5 counts as lower than 1.5.0 because a missing build number sorts first.
                return appVersion >= streakMinVersion;
            }
        }
    }
}
