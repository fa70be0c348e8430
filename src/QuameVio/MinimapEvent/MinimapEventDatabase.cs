/*
 * ScriptableObject that holds a list of cohorts, each with its own minimap events, and looks
 * events up by cohort name. GetMinimapEventsForCohort returns the events of the first cohort with
 * the matching name, keeping only those whose minimum version the running app meets.
 * GetMinimapEventInfo returns one event by id from the named cohort, with no version filter. The
 * cohort list is stored as JSON passed through Encryption: SaveToJson serializes then encrypts,
 * and loading decrypts then deserializes, replacing the whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullInspector;
using QuameVio;
using UnityEngine;
using FullInspector.Rotorz.ReorderableList;

namespace QuameVio.MinimapEvent {
    /// <summary>
    /// Database of MinimapEvents for all Cohorts. 
    /// Used in building the database and exported as JSON. 
    /// </summary>
    public class MinimapEventDatabase : BaseScriptableObject {
        private static bool _stopLogSpam; //doesn't need to be serialized.

        public List<MinimapEventCohort> cohorts = new List<MinimapEventCohort>();


        /// <summary>
        /// An empty name or an empty cohort list yields an empty list with a logged message; with
        /// duplicate cohort names only the first match is used.
        /// </summary>
        public List<MinimapEventData> GetMinimapEventsForCohort(string cohortName) {
            if (string.IsNullOrEmpty(cohortName)) {
                LogIt.Error(this, "Cannot GetMinimapEventsForCohort for a missing cohortName");
                return new List<MinimapEventData>();
            }

            if (cohorts == null || cohorts.Count <= 0) {
                LogIt.Warn("MinimapEventDatabase doesn't seem to have any Cohorts.");
                return new List<MinimapEventData>();
            }

            // first: find cohort based on cohortName.
            for (int i = 0; i < cohorts.Count; i++) {
                // then: return cohort's list of MinimapEvents.
                if (cohorts[i].name == cohortName) {
                    return CopyAndCleanList(cohorts[i].minimapEvents);
                }
            }

            // If cohortName can't be found, return empty list.
            LogIt.Warn(this, "Could not find cohortName " + cohortName);
            return new List<MinimapEventData>();
        }

        /// <summary>
        /// Only the list is new: its elements are the database's own objects, so editing one
        /// changes the stored event. Order is kept, and a null list gives an empty result.
        /// </summary>
        private static List<MinimapEventData> CopyAndCleanList(List<MinimapEventData> minimapEvents) {
            List<MinimapEventData> ret = new List<MinimapEventData>();
            if (minimapEvents == null) {
                return ret;
            }

            for (int i = 0; i < minimapEvents.Count; i++) {
                if (MeetsVersionRequirement(minimapEvents[i])) {
                    ret.Add(minimapEvents[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// A null event is rejected. An empty or unparseable app version is treated as 0.0.0, so
        /// any event whose minimum is above that is rejected.
        /// </summary>
        private static bool MeetsVersionRequirement(MinimapEventData minimapEventData) {
            const string gtag = "MinimapDatabase";
            if (minimapEventData == null) {
                LogIt.Error(gtag, "null minimapEventData");
                return false;
            }

            String appVersionString = Application.version.Trim();
            if (string.IsNullOrEmpty(appVersionString)) {
                LogIt.Error(gtag, "Unexpected appVersionString " + appVersionString);
                appVersionString = "0.0.0"; //Keep trying the chain of events.
            }

            Version appVersion;
            try {
                appVersion = new Version(appVersionString);
            } catch (Exception e) {
                LogIt.Error(gtag, "Unable to parse appVersionString " + appVersionString + ". Received " + e + ": " + e.Message);
                appVersion = new Version(0, 0, 0);
            }

            String minVersionString = minimapEventData.minVersion;
            if (string.IsNullOrEmpty(minVersionString)) {
                return true;
            }

            Version minVersion;
            try {
                // System.Version needs two to four numeric parts, so a value such as 3 throws and
                // the event is excluded.
                minVersion = new Version(minVersionString);
            } catch (Exception e) {
                LogIt.Error(gtag, "Unable to parse minimapMinVersionString. Received " + e + ": " + e.Message);
                return false;
            }

            // Missing parts compare as lower: app 1.2 against a minimum of 1.2.0 fails, because
            // 1.2 has no build number and counts as less than 1.2.0.
            return appVersion >= minVersion;
        }

	    /// <summary>
	    /// Unlike GetMinimapEventsForCohort, this does no version filtering. An empty cohort name
	    /// falls back to DefaultCohortName. Only the first cohort with that name is searched; a
	    /// miss there logs that cohort's ids and returns null without trying later cohorts.
	    /// </summary>
	    public MinimapEventData GetMinimapEventInfo(String minimapEventId, String cohortName) {
            if (string.IsNullOrEmpty(minimapEventId)) {
                LogIt.Error(this, "Cannot GetMinimapEventInfo of a missing minimapEventId");
                return null;
            }
            
            if (string.IsNullOrEmpty(cohortName)) {
                LogIt.Error(this, "Missing cohortName.");
                cohortName = MinimapEventManager.DefaultCohortName;
            }

            if (cohorts == null || cohorts.Count <= 0) {
                Debug.LogWarning("MinimapEventDatabase doesn't seem to have any Cohorts.");
                return null;
            }


            // first: find cohort based on cohortName.
            for ( int i= 0 ; i < cohorts.Count; i++) {
                if (cohorts[i].name != cohortName) {
                    continue;
                }

                // then: return based on minimapEventId.
                MinimapEventData minimapEventInfo = cohorts[i].GetMinimapEventData(minimapEventId);
                if (minimapEventInfo == null) {
                    string ids = GetIdsString(cohorts[i]);
                    LogIt.Error(this, $"Could not find sData for minimap Event Id {minimapEventId} and cohortName {cohortName}. ids: {ids}");
                    return null;
                }

                return minimapEventInfo;
            }

            // If cohortName can't be found, return null.
            LogIt.Error(this, Time.frameCount + " Cannot find Minimap Event Info for " + minimapEventId);
            return null;
        }

        /// <summary>
        /// Builds the id list for that log, such as 1, 2, 3, or the words null or empty.
        /// </summary>
        private static string GetIdsString(MinimapEventCohort cohort) {
            if (cohort == null || cohort.minimapEvents == null) {
                return "null";
            } else if (cohort.minimapEvents.Count <= 0) {
                return "empty";
            }

            string ret = string.Empty;
            for (int i = 0; i < cohort.minimapEvents.Count; i++) {
                ret += cohort.minimapEvents[i].ID;
                if (i < cohort.minimapEvents.Count - 1) {
                    ret += ", ";
                }
            }

            return ret;
        }

        /// <summary>
        /// The extension is appended, so pass a name without .json. The file holds encrypted text
        /// rather than readable JSON, and any existing file is overwritten.
        /// </summary>
        public void SaveToJson(string filename) {
            string serializedString = SerializationHelpers.SerializeToContent<List<MinimapEventCohort>, JsonNetSerializer>(cohorts);
            serializedString = Encryption.Encrypt(serializedString);

            string path = filename + ".json";
            File.WriteAllText(path, serializedString);
        }

        public void LoadFromJsonFile(string pathToJsonFileWithExtension) {
            string content = File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(content);
        }

        /// <summary>
        /// Decrypt has to undo the Encrypt used in SaveToJson. The whole cohort list is replaced,
        /// and exceptions from decrypting or deserializing reach the caller, where
        /// LoadFromCdnRoutine catches them.
        /// </summary>
        private void LoadFromJsonString(string json) {
            json = Encryption.Decrypt(json);
            cohorts = SerializationHelpers.DeserializeFromContent<List<MinimapEventCohort>, JsonNetSerializer>(json);
        }

        public void RetrieveDataFromGoogleSheet() {
        }
    }
}
