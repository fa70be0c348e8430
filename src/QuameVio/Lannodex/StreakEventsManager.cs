using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using System.IO;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
   public class StreakEventsManager : MonoBehaviour
   {
        #region Singleton

        /// <summary>
        /// This runs automatically once at load, so the singleton exists before any scene code
        /// calls the static methods.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void CreateInstance()
        {
            var resourceObject = Resources.Load<StreakEventsManager>("StreakEventsManager");

            if (resourceObject == null)
            {
                LogIt.Error("StreakEventsManager", "Unable to find the prefab for Streak Events Manager");
                return;
            }

            // If the prefab is missing, s_instance stays null, and the static lookups that use it
            // will then fail.
            s_instance = Instantiate(resourceObject);
            DontDestroyOnLoad(s_instance.gameObject);

            Init();
        }

        #endregion

        private static StreakEventsManager s_instance;

        [SerializeField] private StreakEventsDatabase m_streakEventsDatabase;
        [SerializeField] private BoosterDatabase m_boosterDatabase;

        [SerializeField] private bool m_lockToLocal;
        private const string jsonFileName = "StreakEventsDatabase.json";

        // The maximum amount of attempts before we
        // Temporarily allow only local usage no matter what
        private const int fetchRemoteDataMaxRetries = 5;

        //Static for now, don't want initialization to mess with instance.
        private static int s_retryCount = 0;

        //Tells us if we are done retrieving data from the CDN
        private static bool s_stoppedFetchingRemoteData = false;

        private static bool s_hasFetchedRemoteData = false;

        /// <summary>
        /// A saved event id takes precedence over the date search, so an event the player already
        /// joined continues to resolve until CompleteCurrentEvent clears it.
        /// </summary>
        public static StreakEventData? GetActiveEvent()
        {
            string cohortGroup = GameConstants.GetString("STREAK_EVENTS_GROUP");
            // Check for a current event in PlayerPrefs
            // This is in the instance the player left while in an event and rejoined
            var currentPlayerEventId = LannodexSaveService.Instance.playerData.currentStreakEventId;
            if (!string.IsNullOrEmpty(currentPlayerEventId))
            {
                return s_instance.m_streakEventsDatabase.GetEventDataById(currentPlayerEventId);
            }

            // Don't check for a new event until we get to the map (where there is no server time
            // checks and no levels in progress)
            if (SceneManager.GetActiveScene().name != "Collection")
                return null;

            // Wait for the server time before finding a new event
            if (!ServerTime.isServerTimeFetched)
                return null;

            // Check for an active event
            var date = ServerTime.GetCurrentServerDateTime();
            // For example, a highest completed index of 4 becomes 5, which is then compared
            // against RequiredLevel.
            var highestLevelCompleted = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1;//+1 is to make it consistent with what the user sees in the world map.

            return s_instance.m_streakEventsDatabase.GetEventByDate(date, highestLevelCompleted, cohortGroup);
        }

        /// <summary>
        /// Clearing the id and both progress counters lets the next GetActiveEvent call search for
        /// a new event by date.
        /// </summary>
        public static void CompleteCurrentEvent()
        {
            LannodexSaveService.Instance.playerData.currentStreakEventId = string.Empty;
            LannodexSaveService.Instance.playerData.userViewedStreakProgress = 0;
            LannodexSaveService.Instance.playerData.currentStreakProgress = 0;
            LannodexSaveService.Instance.Save(shouldSync: false);
        }

        //Static because this should be called after instance is instantiated
        private static void Init()
        {
            // Forcing this flag to false means the serialized inspector value never stops the
            // remote fetch.
            s_instance.m_lockToLocal = false;
            if (!s_instance.m_lockToLocal)
            {
                s_instance.FetchRemoteData();
            }
        }

        /// <summary>
        /// Checks for the streak event database file in the cdn.
        /// </summary>
        private void FetchRemoteData()
        {
            var downloadManager = PriorityDownloadManager.Instance;
            downloadManager.GetLocalPathAsync(new DownloadRequest(jsonFileName, HandleDownloadCallback));
        }

        /// <summary>
        /// Deserializes the fetched remote data from the priority download manager
        /// </summary>
        /// <param name="cdnResult"></param>
        private void HandleDownloadCallback(CdnResult cdnResult)
        {
            if(cdnResult.Success)
            {
                if(!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
                {
                    var hasError = false;
                    try
                    {
                        // On a successful load, the downloaded data replaces the database asset's
                        // list for the whole session.
                        m_streakEventsDatabase.LoadFromJsonFile(cdnResult.LocalPath);
                    }
                    catch
                    {
                        LogIt.Error(this, "There was a problem parsing StreakEventsDatabase.json");
                        hasError = true;
                        // The finally block still runs after this return, so fetching is marked as
                        // stopped even though the data was not marked as fetched.
                        return;
                    }
                    finally
                    {
                        if (!hasError)
                        {
                            s_hasFetchedRemoteData = true;
                        }

                        s_stoppedFetchingRemoteData = true;
                    }

                }
                else
                {
                    LogIt.Warn(this, "Something went wrong!");
                    s_stoppedFetchingRemoteData = true;
                    return;
                }
            }
            else
            {
                // Only a failed download retries, and at most five times. A missing file or a
                // parse error stops fetching without a retry.
                s_retryCount++;
                //Try again
                if (!s_hasFetchedRemoteData && s_retryCount <= fetchRemoteDataMaxRetries && !s_stoppedFetchingRemoteData)
                    FetchRemoteData();
            }
        }
   }
}
