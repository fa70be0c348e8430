/*
 * MonoBehaviour singleton that picks the player's current minimap event and exposes its timing and
 * level count through static properties. On Start it loads the event database from the CDN into a
 * static field, retrying with doubling waits. Once an event is current, it creates CDN requests
 * for that event's files, then repeats the reload and the requests every hour. Init supplies the
 * model that holds the cohort, completed levels, completed event ids and the cached active event
 * id. GetActiveEvent first tries the cached id; otherwise it searches the cohort for an
 * uncompleted event in its time window whose level and download requirements are met, and caches
 * that event's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FullInspector;
using QuameVio;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.MinimapEvent {
    public class MinimapEventManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake. The static properties below read through it, so they need an instance to
        /// have awoken.
        /// </summary>
        public static MinimapEventManager Instance { get; private set; }

        [SerializeField]
        private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private MinimapEventDatabase m_localMinimapDatabase;

		[SerializeField]
		private bool m_lockToLocal;

		/// <summary>
		/// Static, so the loaded database outlives this component and a later instance skips the
		/// first download in LoadEventDatabase. While it is null, every lookup returns nothing.
		/// </summary>
		private static MinimapEventDatabase s_minimapEventDatabase;
        public const string DefaultCohortName = "CONTROL";
        public const string RogueLikeCohortName = "A";
        private const string JSON_FILENAME = "MinimapEventDatabase.json";

		private IMinimapModel Model { get; set; }

		/// <summary>
		/// A second instance logs an error but still replaces Instance, so the last one to wake
		/// wins.
		/// </summary>
		private void Awake() {
			if (Instance != null) {
				LogIt.Error(nameof(MinimapEventManager), "CreateInstance is running twice!");
			}

			Instance = this;
		}

		public MinimapEventData GetActiveEvent() {
			// Returns null until Init has set the model, the database has loaded and server time
			// is fetched.
			if (Model == null || s_minimapEventDatabase == null || !ServerTime.isServerTimeFetched) return null;
			if (QualitySettingsManager.IsLowEndDevice) {
				LogIt.Warn(this, $"No minimap because ramAmount is less than 512 MB");
				return null;
			}

			string cohortName = Model.Cohort;

			// Is information cached in the model?
			if (!string.IsNullOrEmpty(Model.ActiveEventId)) {
				// A cached id is returned as soon as the cohort lists it, without rechecking the
				// time window, level or downloads.
				MinimapEventData cachedEvent = GetMinimapEventData(Model.ActiveEventId, cohortName);
				if (cachedEvent != null) {
					return cachedEvent;
				}
			}

			// Don't have it cached. Let's check the available events:
			MinimapEventData newCurrentEvent = FindCurrentAndLevelRequirementMetEvents();
			if (newCurrentEvent == null) return null;

			// First: check if we are far enough to see this event.
			if (!LevelRequirementMet(newCurrentEvent)) {
				LogIt.Garth(this, "Level requirement not met.");
				return null;
			}

			// then: check if this event is ready to go.
			if (!DownloadRequirementMet(newCurrentEvent)) {
				LogIt.Garth(this, "Download requirement not met");
				return null;
			}

			// The id is cached only after the download check passes, so until then each call
			// searches again.
			Model.ActiveEventId = newCurrentEvent.ID;
			return newCurrentEvent;
		}

		/// <summary>
		/// Every value in filesToDownload and every entry in levelsFileList must resolve to a
		/// non-empty local path; the first that does not ends the check with false. A null
		/// collection counts as met.
		/// </summary>
		private bool DownloadRequirementMet(MinimapEventData currentEvent) {
			if (currentEvent == null) {
				LogIt.Error(nameof(MinimapEventManager), "null currentEvent");
				return false;
			}

			// are all filesToDownload AND all levelsFileList downloaded?
			if (currentEvent.filesToDownload != null) {
				foreach (string filepath in currentEvent.filesToDownload.Values) {
					string localpath = DownloadManager.Instance.GetLocalPath(filepath);
					if (string.IsNullOrEmpty(localpath)) {
						LogIt.Mukul("File not downloaded:" + filepath);
						return false;
					}
				}
			}

			if (currentEvent.levelsFileList != null) {
				for (int i = 0; i < currentEvent.levelsFileList.Length; i++) {
					string levelFilepath = currentEvent.levelsFileList[i];
					string localpath = DownloadManager.Instance.GetLocalPath(levelFilepath);
					if (string.IsNullOrEmpty(localpath)) {
						LogIt.Mukul("File not downloaded:" + levelFilepath);
						return false;
					}
				}
			}

			return true;
		}

		private bool LevelRequirementMet(MinimapEventData currentEvent) {
			if (currentEvent == null || Model == null) {
				return false;
			}

			// For example, requiredLevel 10 fails with a highest completed level of 9 and passes
			// with 10.
			return currentEvent.requiredLevel <= Model.HighestMainGameLevelNumberCompleted;
		}

		/// <summary>
		/// Returns the first event, in list order, whose window contains server time and whose id
		/// is not completed. Events with an unparsed start or end are logged and skipped.
		/// ignoreServerTime only skips the fetched check; server time is still read.
		/// </summary>
		private MinimapEventData FindCurrentEvent(List<MinimapEventData> events, bool ignoreServerTime = false) {
			if (events == null || Model == null || (!ignoreServerTime && !ServerTime.isServerTimeFetched)) {
				LogIt.Garth(nameof(MinimapEventManager), "FindCurrentEvent is returning null because something is null or ServerTime is not fetched.");
				return null;
			}

			DateTime serverTime = ServerTime.GetCurrentServerDateTime();
			List<string> eventIds = Model.CompletedEventIds != null ? new List<string>(Model.CompletedEventIds) : new List<string>();

			for (int i = 0; i < events.Count; i++) {
				MinimapEventData eventData = events[i];
                if (eventData == null) {
                    continue;
                }

				if (eventData.parsedStartTime == null || eventData.parsedEndTime == null) {
					LogIt.Error(nameof(MinimapEventManager), "null parsedStartTime or null parsedEndTime for event " + eventData.ID);
					continue;
				}

				// The window opens hoursBeforeComingSoon before the start and closes at the end:
				// start 12:00, 6 hours and end 20:00 give 06:00 up to but not including 20:00.
				DateTime eventStartTime = eventData.parsedStartTime.Value - new TimeSpan(0, eventData.hoursBeforeComingSoon, 0, 0);
				if (eventStartTime <= serverTime && serverTime < eventData.parsedEndTime.Value) {
					// Events that have already been completed are skipped.
					if (!eventIds.Contains(eventData.ID)) {
						return eventData;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// True only strictly between start and end, so during the coming-soon hours GetActiveEvent
		/// can return an event while this is false.
		/// </summary>
		public static bool isActive {
			get {
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				if (!ServerTime.isServerTimeFetched || currentEvent == null || s_minimapEventDatabase == null) return false;
				DateTime currentTime = ServerTime.GetCurrentServerDateTime();
				return (currentEvent.parsedStartTime != null && currentTime > currentEvent.parsedStartTime) && (currentEvent.parsedEndTime != null && currentTime < currentEvent.parsedEndTime);
			}
		}

		/// <summary>
		/// True only strictly between the start minus hoursBeforeComingSoon and the start itself;
		/// both comparisons are strict, as in isActive.
		/// </summary>
		public static bool isComingSoon {
			get {
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				if (!ServerTime.isServerTimeFetched || currentEvent == null || s_minimapEventDatabase == null) return false;
				DateTime currentTime = ServerTime.GetCurrentServerDateTime();
				return (comingSoonTime != null && currentTime > comingSoonTime) && (currentEvent.parsedStartTime != null && currentTime < currentEvent.parsedStartTime);
			}
		}

		/// <summary>
		/// Null with no event. With a null parsed end the lifted subtraction also gives null, and
		/// past the end the value is negative.
		/// </summary>
		public static TimeSpan? timeRemaining {
			get {
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				return currentEvent == null || !ServerTime.isServerTimeFetched
					? null
					: currentEvent.parsedEndTime - ServerTime.GetCurrentServerDateTime();
			}
		}

		/// <summary>
		/// Null when the parsed start is null, through the lifted subtraction.
		/// </summary>
		private static DateTime? comingSoonTime {
			get {
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				return currentEvent == null || !ServerTime.isServerTimeFetched
					? null
					: currentEvent.parsedStartTime - new TimeSpan(0, currentEvent.hoursBeforeComingSoon, 0, 0);
			}
		}

		private static TimeSpan? comingSoonTimeRemaining {
			get {
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				return currentEvent == null || comingSoonTime == null || !ServerTime.isServerTimeFetched
					? null
					: currentEvent.parsedStartTime - ServerTime.GetCurrentServerDateTime();
			}
		}

		/// <summary>
		/// Hours include whole days, so 1 day 2 h 5 min 9 s shows 26:05:09. A null or non-positive
		/// remainder shows 00:00:00, and no active event gives an empty string.
		/// </summary>
		public static string comingSoonTimeRemainingText {
			get {
				string text = string.Empty;
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				if (currentEvent != null) {
					if (comingSoonTimeRemaining != null && comingSoonTimeRemaining.Value.TotalSeconds > 0) {
						text = $"{comingSoonTimeRemaining.Value.Hours + comingSoonTimeRemaining.Value.Days * 24:00}:{comingSoonTimeRemaining.Value.Minutes:00}:{comingSoonTimeRemaining.Value.Seconds:00}";
					} else {
						text = "00:00:00";
					}
				}
				return text;
			}
		}

		/// <summary>
		/// Same format and cases as comingSoonTimeRemainingText, counting down to the parsed end
		/// instead.
		/// </summary>
		public static string TimeRemainingText {
			get {
				string text = string.Empty;
				MinimapEventData currentEvent = Instance.GetActiveEvent();
				if (currentEvent != null) {
					if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0) {
						text = $"{timeRemaining.Value.Hours + timeRemaining.Value.Days * 24:00}:{timeRemaining.Value.Minutes:00}:{timeRemaining.Value.Seconds:00}";
					} else {
						text = "00:00:00";
					}
				}
				return text;
			}
		}
        
		/// <summary>
		/// Counts the slots in levelsFileList, including unfilled ones, and is 0 with no active
		/// event.
		/// </summary>
		public static int numberOfLevels {
			get {
				var currentEvent = Instance.GetActiveEvent();
				return currentEvent == null || currentEvent.levelsFileList == null
					? 0
					: currentEvent.levelsFileList.Length;
			}
		}

        /// <summary>
        /// Returns the cohort's version-filtered events with null entries dropped; an unloaded
        /// database gives an empty list.
        /// </summary>
        public List<MinimapEventData> GetMinimapEvents(string cohort = DefaultCohortName) {
            List<MinimapEventData> eventInfos = new List<MinimapEventData>();
			
            if (s_minimapEventDatabase == null) {
                LogIt.Error(this, "Unexpected null data");
                return eventInfos;
            }

            List<MinimapEventData> eventList = s_minimapEventDatabase.GetMinimapEventsForCohort(cohort);
            for (int i = 0; i < eventList.Count; i++) {
                if (eventList[i] == null) {
                    LogIt.Error(this, "Came across a null data[n].");
                    continue;
                }

                eventInfos.Add(eventList[i]);
            }

            return eventInfos;
        }
		/// <summary>
		/// Returns the first event with the id, or null. Model and m_boosterDatabase must be set,
		/// as both are read on a match.
		/// </summary>
		public MinimapEventData GetMinimapEventData(string minimapEventId, string cohort = DefaultCohortName) {

			List<MinimapEventData> eventData = GetMinimapEvents(cohort);
			for (int i = 0; i < eventData.Count; i++) {
				MinimapEventData sData = eventData[i];
				if (sData.ID == minimapEventId) {
					int maxAllowedClears = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.ColorClear);
					// If GetRequiredLevelToComplete gives 20, a player with 19 levels completed
					// gets the default reward (20 <= 20), and one with 20 completed gets the
					// event's own reward.
					if (Model.HighestMainGameLevelNumberCompleted + 1 <= maxAllowedClears) {
						// The override goes on a copy, so the database entry keeps the event's own
						// reward for later lookups.
						sData = new MinimapEventData(sData);
						sData.rewardDataId = "MinimapDefaultReward";
					}
					return sData;
				}
			}
			return null;
		}

		#region "Monobehaviour Methods"
		private void Start() {
			StartCoroutine(InitializationRoutine());
		}

		/// <summary>
		/// The hourly loop starts only after PriorityDownloadCurrentEventFiles first finds a
		/// current event, however long that takes.
		/// </summary>
		private IEnumerator InitializationRoutine() {
			yield return StartCoroutine(LoadEventDatabase());
			yield return StartCoroutine(PriorityDownloadCurrentEventFiles());

			// Reloads hourly: LoadFromCdnRoutine downloads at least once, so new events are picked up.
			while (true) {
				yield return new WaitForSeconds(3600);
				yield return LoadFromCdnRoutine();
				yield return StartCoroutine(PriorityDownloadCurrentEventFiles());
			}
		}

		/// <summary>
		/// Polls once a second for the model, then searches with waits of 1, 2, 4 seconds and so
		/// on, capped at 3600, until an event is current and its level requirement is met.
		/// </summary>
		private IEnumerator PriorityDownloadCurrentEventFiles() {
			// wait until Model is not null.
			while (Model == null) {
				yield return new WaitForSeconds(1);
			}
			// then: find the current and available event.
			MinimapEventData activeEvent = null;
			
			float secondsUntilNextAttempt = 1f;
			while (activeEvent == null) {
				activeEvent = FindCurrentAndLevelRequirementMetEvents();
				if (activeEvent == null) {
					yield return new WaitForSeconds(secondsUntilNextAttempt);
					secondsUntilNextAttempt = Mathf.Min(2 * secondsUntilNextAttempt, 3600); // Max 1 hour between attempts. 
					continue;
				}
			}

			// start download of everything in the currentEvent; an event may list no files.
			if (activeEvent.filesToDownload != null) {
				foreach (var pair in activeEvent.filesToDownload) {
					// Each request is created and not awaited; DownloadRequirementMet later checks
					// for their local paths.
					new CdnRequest(pair.Value, Priority.Normal);
				}
			}

			if (activeEvent.levelsFileList != null) {
				foreach (var file in activeEvent.levelsFileList) {
					new CdnRequest(file, Priority.Normal);
				}
			}
		}

		/// <summary>
		/// Reads Model.Cohort, so callers need a model set: GetActiveEvent checks for it and
		/// PriorityDownloadCurrentEventFiles waits for it.
		/// </summary>
		private MinimapEventData FindCurrentAndLevelRequirementMetEvents() {
			if (s_minimapEventDatabase == null) {
				LogIt.Error(nameof(MinimapEventManager), "null m_minimap");
				return null;
			}

			if (!ServerTime.isServerTimeFetched) {
				return null;
			}

			// Search over events in the active cohort.
			string cohortName = Model.Cohort;
			List<MinimapEventData> events = s_minimapEventDatabase.GetMinimapEventsForCohort(cohortName);
			MinimapEventData currentEvent = FindCurrentEvent(events);
			if (currentEvent == null) {
				return null;
			}

			if (!LevelRequirementMet(currentEvent)) {
				return null;
			}

			return currentEvent;
		}

		/// <summary>
		/// Skips the download when an earlier instance has already loaded the static database.
		/// </summary>
		private IEnumerator LoadEventDatabase() {
			if (s_minimapEventDatabase != null) {
				yield break;
			}

			yield return StartCoroutine(LoadFromCdnRoutine());
		}

        /// <summary>
        /// On the hourly refresh the database is already set, so a failed download waits once and
        /// exits, keeping the old data; a successful load replaces the cohorts in the existing
        /// object.
        /// </summary>
        private IEnumerator LoadFromCdnRoutine() {
            float retryWaitTime = 1f;
            // Downloads once, then retries with doubling waits until a file downloads and decrypts
            // and deserializes without throwing.
            do {
                CdnRequest cdnRequest = new CdnRequest(JSON_FILENAME, Priority.Normal);
                yield return cdnRequest;

                bool hadError = !string.IsNullOrEmpty(cdnRequest.Error);
                bool fileExists = !hadError && !string.IsNullOrEmpty(cdnRequest.LocalPath) && File.Exists(cdnRequest.LocalPath);
                if (!hadError && fileExists) {
                    try {
                        if (s_minimapEventDatabase == null) {
                            s_minimapEventDatabase = ScriptableObject.CreateInstance<MinimapEventDatabase>();
                        }

                        s_minimapEventDatabase.LoadFromJsonFile(cdnRequest.LocalPath);
                        if (s_minimapEventDatabase != null) {
                            break;
                        }
                    } catch (Exception e) {
                        LogIt.Error(nameof(MinimapEventManager), e.Message);
                        // Dropping the database here makes the loop retry until a load succeeds,
                        // and lookups return nothing in the meantime.
                        s_minimapEventDatabase = null;
                    }
                }

                yield return new WaitForSeconds(retryWaitTime);
                // Waits run 1, 2, 4 and so on up to 2048 seconds, then 3600 seconds each time.
                retryWaitTime = Mathf.Min(2 * retryWaitTime, 3600f); // Max 1 hour between attempts. 
            } while (s_minimapEventDatabase == null);
        }

		/// <summary>
		/// With five level slots, LevelNumberCompleted of 5 and no reward given yet, this returns
		/// true.
		/// </summary>
		public bool ShouldRewardUserForTheCurrentEvent() {
			if (Model == null) {
				LogIt.Error(this, "null Model. ShouldRewardUserForTheCurrentEvent() is returning false.");
				return false;
			}

			// Compares against the active event's level-slot count; with no event active it is 0
			// and there is nothing to reward.
			bool hasCompleteEventLevel = numberOfLevels > 0 && Model.LevelNumberCompleted >= numberOfLevels;
			bool rewardNotGivenYet = !Model.RewardsGivenForActiveEvent;
			return hasCompleteEventLevel && rewardNotGivenYet;
		}

		/// <summary>
		/// May be called after Start: the loading coroutines wait for the model, and GetActiveEvent
		/// returns null until it is set.
		/// </summary>
		public void Init(IMinimapModel model) {
			Model = model;
		}
		#endregion
	}
}
