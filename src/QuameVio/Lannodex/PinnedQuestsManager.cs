/*
 * Keeps one persistent manager, instantiated from a Resources prefab at startup, that loads
 * pinned-quest data from a locally downloaded JSON file and moves the player through pinned
 * quests. The current quest id and the list of played ids live in the save service's player data.
 * CheckForNewQuest assigns a quest only when none is current. CompleteCurrentQuest records the
 * current quest as played, clears it, saves, and then looks for the next one. A PlayerPrefs flag
 * tracks whether the player has seen the quest and is cleared on completion.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using UnityEngine;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    public class PinnedQuestsManager : MonoBehaviour
    {
        private static PinnedQuestsManager s_instance;

        [SerializeField] private PinnedQuestsDatabase m_pinnedQuestsDatabase;
        [SerializeField] private bool m_lockToLocal;

        private const string jsonFileName = "PinnedQuestsDatabase.json";
        private const string hasSeenPinnedQuestPlayerPrefsKey = "hasSeenPinnedQuestPlayerPrefsKey";

        /// <summary>
        /// Unity calls this at startup with no caller in code. If the prefab is missing, s_instance
        /// stays null and the static methods below throw once they reach it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void CreateInstance()
        {
            PinnedQuestsManager prefab = Resources.Load<PinnedQuestsManager>(
                "PinnedQuestsManager");
            if (prefab == null)
            {
                LogIt.Error("PinnedQuestsManager",
                    "Unable to find the prefab for Pinned Quests Manager");
                return;
            }

            s_instance = Instantiate(prefab);
            DontDestroyOnLoad(s_instance.gameObject);

            Init();
        }

        private static void Init()
        {
            // This overrides the serialized m_lockToLocal value, so the check below always passes.
            s_instance.m_lockToLocal = false;
            if (!s_instance.m_lockToLocal)
            {
                s_instance.FetchRemoteData();
            }
        }

        private void FetchRemoteData()
        {
            IPriorityDownloadManager priorityDownloadManager = PriorityDownloadManager.Instance;
            // An empty path skips loading and keeps the database's serialized data. A missing file
            // or a parse error is caught and logged, and the existing data also stays.
            string questDatabaseJsonPath = priorityDownloadManager.GenerateLocalPath(jsonFileName);
            if (!string.IsNullOrEmpty(questDatabaseJsonPath))
            {
                try
                {
                    m_pinnedQuestsDatabase.LoadFromJsonFile(questDatabaseJsonPath);
                }
                catch
                {
                    LogIt.Error(this, "There was a problem parsing PinnedQuestsDatabase.json");
                }
            }
        }

        /// <summary>
        /// Returns null when there is no current quest id. It also returns null when the saved id
        /// is no longer in the database or fails the version check.
        /// </summary>
        public static PinnedQuestData? GetActiveEvent()
        {
            string activeEventId = LannodexSaveService.Instance.playerData.currentPinnedQuestId;
            if (!string.IsNullOrEmpty(activeEventId))
            {
                return s_instance.m_pinnedQuestsDatabase.GetQuestDataById(activeEventId);
            }

            return default(PinnedQuestData?);
        }

        public static void CheckForNewQuest()
        {
            // This constant selects which cohort's quests are eligible.
            string pinnedQuestGroup = GameConstants.GetString("PINNED_QUEST_GROUP");

            //Only kickoff a new quest if a quest isn't currently active for the player
            string currentPinnedQuest = LannodexSaveService.Instance.playerData.currentPinnedQuestId;
            // A saved quest that the loaded database no longer holds is dropped, so a new one can start.
            if (!string.IsNullOrEmpty(currentPinnedQuest) && GetActiveEvent() == null)
            {
                currentPinnedQuest = string.Empty;
                LannodexSaveService.Instance.playerData.currentPinnedQuestId = string.Empty;
            }
            if (string.IsNullOrEmpty(currentPinnedQuest))
            {
                //Add one to Total Level Index because if a player has already completed 
                //  Level 10 (which is index 9 since it's 0 based) then they should be eligible 
                //  to start a new quest for level 11/index 10    
                int playerLevel = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1;
                // pinnedQuestsPlayed stops completed quests from being picked again.
                PinnedQuestData? newQuest =
                    s_instance.m_pinnedQuestsDatabase.GetLatestPinnedQuestData(playerLevel, pinnedQuestGroup,
                        LannodexSaveService.Instance.playerData.pinnedQuestsPlayed);

                // If nothing qualifies, the current id stays empty and the next call tries again.
                if (newQuest != null)
                {
                    LannodexSaveService.Instance.playerData.currentPinnedQuestId = newQuest.Value.Id;
                    LannodexSaveService.Instance.Save(false);
                    
                    // Analytics - Started
                    Sony.Analytics.PinnedQuest_Event(PinnedQuestEffector.STARTED, newQuest.Value, 0);
                }
            }
        }

        /// <summary>
        /// ReachLevel progress is the 1-based level count, so highestLevelCompletedIndex 9 gives
        /// 10. PlaceStarredNpcs counts placed npcs that are starred and at the quest's location.
        /// Only those npcs reach AddDistinct, whose result decides whether the count rises. Any
        /// other quest type gives 0.
        /// </summary>
        public static float GetProgressForQuest(PinnedQuestData questData)
        {
            float newProgressThisSession = 0f;

            if (questData.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.ReachLevel)
            {
                newProgressThisSession = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1;
            }
            else if (questData.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.PlaceStarredNpcs)
            {
                List<string> uniqueCompleteNpcs = new List<string>();
                // StarredNpcs must be non-null here.
                if (questData.StarredNpcs.Count > 0)
                {
                    for (int i = 0; i < LannodexSaveService.Instance.playerData.placematPositions.npcs.Length; i++)
                    {
                        NpcPlacematData placematPosition =
                            LannodexSaveService.Instance.playerData.placematPositions.npcs[i];
                        if (questData.StarredNpcs.Contains(placematPosition.npcId) &&
                            placematPosition.location == questData.LocationId &&
                            CollectionUtils.AddDistinct(uniqueCompleteNpcs, placematPosition.npcId))
                        {
                            newProgressThisSession += 1;
                        }
                    }
                }
            }

            return newProgressThisSession;
        }

        public static void SetPlayerSeenQuestValue(int val)
        {
            PlayerPrefs.SetInt(hasSeenPinnedQuestPlayerPrefsKey, val);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Any nonzero stored value reads back as seen.
        /// </summary>
        public static bool GetPlayerSeenQuestValue()
        {
            if (PlayerPrefs.GetInt(hasSeenPinnedQuestPlayerPrefsKey, 0) == 0)
                return false;

            return true;
        }

        public static void CompleteCurrentQuest()
        {
            PinnedQuestData? currentQuestData = GetActiveEvent();
            // The seen flag is cleared even when there is no active quest; everything after this
            // runs only when one exists.
            SetPlayerSeenQuestValue(0);
            if (currentQuestData != null)
            {
                LannodexSaveService.Instance.playerData.pinnedQuestsPlayed.Add(currentQuestData.Value.Id);
                LannodexSaveService.Instance.playerData.currentPinnedQuestId = string.Empty;
                LannodexSaveService.Instance.Save(false);

                // The finished id is already in pinnedQuestsPlayed, so the chained search cannot
                // pick it again.
                CheckForNewQuest();
            }
        }
    }
}
