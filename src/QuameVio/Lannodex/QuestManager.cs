/*
 * Keeps up to three active quests for the player, picks each new one from a quest table and stores
 * their state in the save service's player data. Initialize must run first: it loads the quest
 * table, reads tuning values from GameConstants, rebuilds the active quests from saved status and
 * starts a coroutine that calls AttemptRefresh every frame. AttemptRefresh adds quests once the
 * refresh cooldown has passed, and GetNextQuestData chooses each quest's group by weights built
 * from per-group encounter counts and its difficulty from a cadence indexed by the total encounter
 * count. Progress changes from active quests go to analytics and are then raised again through
 * QuestProgressChangeEvent. All state is static, so every caller shares one quest set, and members
 * that read s_saveService or s_activeQuests assume Initialize has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Every member is static, so there is one quest set per process.
    /// </summary>
    public class QuestManager
    {
        /// <summary>
        /// Set once and never cleared, so any later call to Initialize returns at once, even with a
        /// different save service.
        /// </summary>
        private static bool s_isInitialized = false;
        /// <summary>
        /// Source of playerData, which holds every piece of quest state that persists: status list,
        /// encounter counts, refresh and change times, and the tutorial flag.
        /// </summary>
        private static LannodexSaveService s_saveService;
        private const string jsonFileName = "QuestDatabase.json";
        /// <summary>
        /// The live Quest objects, built with capacity 3. AddNewQuest and RemoveQuest keep this
        /// list and currentQuestStatusList in step. It is null until InstantiateActiveQuests runs.
        /// </summary>
        private static List<Quest> s_activeQuests;
        /// <summary>
        /// Built from a whole number of hours in LoadNewQuestCooldown; a constant of 24 gives
        /// 24:00:00.
        /// </summary>
        private static System.TimeSpan s_refreshCooldown;

        /// <summary>
        /// When false, GetNextQuestData returns null, HasNextQuest, CanChangeQuest and IsUnlocked
        /// return false, and InstantiateActiveQuests leaves the active list empty.
        /// </summary>
        private static bool s_isOn = true;

        /// <summary>
        /// Compared against highestLevelCompletedIndex + 1 in IsUnlocked, and the same comparison
        /// with each row's requiredLevel filters candidates in GetNextQuestData.
        /// </summary>
        private static int s_requiredLevelToUnlock;

        /// <summary>
        /// Coroutines need a MonoBehaviour to run on, so this component exists only to host
        /// UpdateRunner.
        /// </summary>
        private static QuestManagerHelper s_coroutineRunner = null;
        private static QuestDatabase s_questDatabase;

        /// <summary>
        /// Indexed by the total encounter count modulo its length. Each load either fills it from
        /// constants or copies the default array, so it is never empty after loading.
        /// </summary>
        private static List<QuestDifficulty> s_questDifficultyCadence = null;

        // The default difficulty cadence in case there is a parsing error
        private static readonly QuestDifficulty[] s_defaultQuestDifficultyCadence =
        {
            QuestDifficulty.easy,
            QuestDifficulty.easy,
            QuestDifficulty.easy,
            QuestDifficulty.easy,
            QuestDifficulty.medium,
            QuestDifficulty.medium,
            QuestDifficulty.hard,

            QuestDifficulty.easy,
            QuestDifficulty.medium,
            QuestDifficulty.medium,
            QuestDifficulty.hard,
            QuestDifficulty.hard,
            QuestDifficulty.hard,
            QuestDifficulty.hard,

            QuestDifficulty.easy,
            QuestDifficulty.medium,
            QuestDifficulty.hard,

            QuestDifficulty.easy,
            QuestDifficulty.medium,
            QuestDifficulty.hard,
        };
        /// <summary>
        /// Arguments are the quest, its old progress and its new progress. Raised after the
        /// analytics event in OnQuestProgressChangeEvent.
        /// </summary>
        public static event System.Action<Quest, int, int> QuestProgressChangeEvent;
        /// <summary>
        /// Raised only from AttemptRefresh when at least one quest was added. ChangeQuest does not
        /// raise it.
        /// </summary>
        public static event System.Action RefreshEvent;

        /// <summary>
        /// The four Load calls must come before InstantiateActiveQuests, which reads s_isOn, and
        /// before the coroutine starts, because AttemptRefresh reads the cadence and the cooldown.
        /// </summary>
        public static void Initialize(LannodexSaveService saveService)
        {
            if (s_isInitialized) 
                return;

            s_isInitialized = true;
            s_saveService =  saveService;
            
            // The helper object is marked DontDestroyOnLoad so the coroutine keeps running across
            // scene loads.
            var coroutineRunnerGameObject = new GameObject("QuestManagerHelper");
            s_coroutineRunner = coroutineRunnerGameObject.AddComponent<QuestManagerHelper>();
            GameObject.DontDestroyOnLoad(coroutineRunnerGameObject);

            // The asset named QuestDatabase under Resources is loaded first. The JSON step then
            // asks that same asset to load from a local file, and its result is ignored, so the
            // Resources content stays in use when no local path is available.
            s_questDatabase = Resources.Load<QuestDatabase>("QuestDatabase");
            TryLoadQuestDatabaseFromCDN();
            
            LoadQuestDifficultyCadence();
            LoadNewQuestCooldown();
            LoadRequiredLevelToUnlock();
            LoadIsOn();

            // After a constants reload the same four loaders run again, but active quests are not
            // rebuilt.
            GameConstants.ConstantsLoadedEvent += OnGameConstantsReloaded;
            InstantiateActiveQuests();
            s_coroutineRunner.StartCoroutine(UpdateRunner());
        }

        /// <summary>
        /// Returns false when the download manager gives a null or empty path; otherwise it returns
        /// whatever LoadFromJsonFile reports.
        /// </summary>
        private static bool TryLoadQuestDatabaseFromCDN()
        {
            var downloadManager = ServerService.PriorityDownloadManager.Instance;
            string questDatabasePath = downloadManager.GenerateLocalPath(jsonFileName);
            if (string.IsNullOrEmpty(questDatabasePath)) 
                return false;

            return s_questDatabase.LoadFromJsonFile(questDatabasePath);
        }

        /// <summary>
        /// Quests already active stay as they are; only later checks and picks see the new values.
        /// </summary>
        private static void OnGameConstantsReloaded()
        {
            LoadQuestDifficultyCadence();
            LoadNewQuestCooldown();
            LoadRequiredLevelToUnlock();
            LoadIsOn();
        }

        /// <summary>
        /// Reads a comma-separated list of difficulty names. For example, "easy, medium,,hard,"
        /// trims and drops the empty parts to give [easy, medium, hard]. A single entry that does
        /// not parse replaces the whole list with the defaults.
        /// </summary>
        private static void LoadQuestDifficultyCadence()
        {
            string cadenceStr = GameConstants.GetString("PAPAS_QUEST_DIFFICULTY_CADENCE");
            string[] splitCadenceString = cadenceStr.Split(',');
            List<string> questDifficultyParts = new List<string>(splitCadenceString);
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = questDifficultyParts.Count - 1; i >= 0; --i)
            {
                questDifficultyParts[i] = questDifficultyParts[i].Trim();
                if(string.IsNullOrEmpty(questDifficultyParts[i]))
                    questDifficultyParts.RemoveAt(i); // remove empty entries, e.g. from a trailing delimiter
            }

            bool hasParsingError = false;
            var questDifficultyCadence = new List<QuestDifficulty>(questDifficultyParts.Count);
            for (int i = 0; i < questDifficultyParts.Count; ++i)
            {
                try
                {
                    // This Enum.Parse overload is case-sensitive, so "Easy" fails while "easy"
                    // parses.
                    var questDifficulty = (QuestDifficulty)System.Enum.Parse(typeof(QuestDifficulty), questDifficultyParts[i]);
                    questDifficultyCadence.Add(questDifficulty);
                }
                catch
                {
                    hasParsingError = true;
                    // Parsing stops at the first bad entry; entries already parsed are discarded
                    // by the fallback below.
                    break;
                }
            }

            // A string with no entries gives no cadence, so it falls back to the defaults too.
            if (!hasParsingError && questDifficultyCadence.Count > 0)
            {
                s_questDifficultyCadence = questDifficultyCadence;
            }
            else
            {
                // The same log line appears when the string has no entries at all, not only when a
                // name fails to parse.
                Debug.LogError("There was a parsing error! Setting to default client values.");
                s_questDifficultyCadence = new List<QuestDifficulty>(s_defaultQuestDifficultyCadence);
            }
        }
        
        private static void LoadNewQuestCooldown()
        {
            // The constant is read as hours; minutes and seconds are always zero.
            s_refreshCooldown = new System.TimeSpan(GameConstants.GetInt("PAPAS_QUEST_COOLDOWN"), 0, 0);
        }
        
        private static void LoadRequiredLevelToUnlock()
        {
            s_requiredLevelToUnlock = GameConstants.GetInt("PAPAS_QUEST_REQUIRED_LEVEL");
        }
        
        private static void LoadIsOn()
        {
            // Any nonzero value counts as on.
            s_isOn = (GameConstants.GetInt("PAPAS_QUEST_IS_ON") != 0);
        }
        
        /// <summary>
        /// Names the table that GetNextQuestData draws from and that InstantiateActiveQuests checks
        /// saved quests against.
        /// </summary>
        public static string GetQuestCohort()
        {
            return GameConstants.GetString("PAPAS_QUEST_SHEET_GROUP");
        }
        
        /// <summary>
        /// Returns the live list, not a copy, so changing it directly bypasses the saved status
        /// bookkeeping.
        /// </summary>
        public static List<Quest> GetActiveQuests()
        {
            return s_activeQuests;
        }

        public static System.DateTimeOffset GetLastRefreshTime()
        {
            return s_saveService.playerData.lastQuestRefreshTime;
        }

        /// <summary>
        /// For example, a last refresh at 10:00 UTC with a 24-hour cooldown gives 10:00 UTC the
        /// next day.
        /// </summary>
        public static System.DateTimeOffset GetNextRefreshTime()
        {
            return s_saveService.playerData.lastQuestRefreshTime + s_refreshCooldown;
        }

        public static System.TimeSpan GetRefreshCooldown()
        {
            return s_refreshCooldown;
        }

        public static System.DateTimeOffset GetLastQuestChangeTime()
        {
            return s_saveService.playerData.lastQuestChangeTime;
        }

        /// <summary>
        /// Allows a change only on a later local calendar day, not after 24 hours. A change at
        /// 23:00 on day 100 allows another at 00:30 on day 101, because the DayOfYear difference is
        /// 1.
        /// </summary>
        public static bool CanChangeQuest()
        {
            // Can't change quests if off
            if (!s_isOn)
                return false;

            //check if players change a day (calendar day) after the last change
            var lastQuestChangeTime = s_saveService.playerData.lastQuestChangeTime.LocalDateTime;
            // Local time, so it can be compared with LocalDateTime above.
            var now = System.DateTime.Now;

            // A current time at or before the stored change time blocks a change.
            if (now <= lastQuestChangeTime)
                return false;

            var dayDifference = Mathf.Abs(now.DayOfYear - lastQuestChangeTime.DayOfYear);

            if (dayDifference < 1)
                return false;

            // Even on a new day, a change needs a candidate quest to swap in.
            if (GetNextQuestData() == null)
                return false;

            return true;
        }

        public static bool IsOn()
        {
            return s_isOn;
        }

        public static bool IsUnlocked()
        {
            // For example, with a required level of 5, an index of 3 gives 4 >= 5, so it is
            // locked; an index of 4 gives 5 >= 5, so it is unlocked.
            return (s_saveService.playerData.highestLevelCompletedIndex + 1 >= GetRequiredLevelToUnlock()) && s_isOn;
        }

        public static void ResetSeenFtue()
        {
            s_saveService.playerData.hasSeenQuestFtue = false;
        }

        public static bool HasSeenFtue()
        {
            return s_saveService.playerData.hasSeenQuestFtue;
        }

        public static void SetFtueAsSeen()
        {
            s_saveService.playerData.hasSeenQuestFtue = true;
        }

        /// <summary>
        /// Matches on id in the saved status list; returns false when the quest has no saved
        /// status.
        /// </summary>
        public static bool IsQuestSeen(Quest quest)
        {
            foreach (var questStatus in s_saveService.playerData.currentQuestStatusList)
            {
                if (questStatus.id == quest.questData.id && questStatus.seen)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no saved status has this quest's id.
        /// </summary>
        public static void SetQuestAsSeen(Quest quest)
        {
            var questStatus = GetQuestStatus(quest.questData.id);
            if (questStatus != null)
                questStatus.seen = true;
        }

        /// <summary>
        /// The refill still goes through AttemptRefresh's unlock, cooldown and slot checks, so
        /// completing a quest only adds one if the cooldown has already passed.
        /// </summary>
        public static void CompleteQuest(Quest quest)
        {
            RemoveQuest(quest);
            AttemptRefresh();
        }

        /// <summary>
        /// Does not check CanChangeQuest itself. The replacement bypasses the cooldown and does not
        /// update lastQuestRefreshTime, and it can be null when no candidate exists, which leaves
        /// one fewer active quest.
        /// </summary>
        public static Quest ChangeQuest(Quest quest)
        {
            // Sent before removal, while the quest still has its state.
            Sony.Analytics.PapasQuest_Event(PapasQuestEffector.SKIPPED, quest);
            
            RemoveQuest(quest);
            // Picked after RemoveQuest, so the skipped quest is no longer counted as active. Its
            // encounter count stays, however, which affects whether it can be offered again.
            var newQuest = AddNewQuest();
            // Stored in UTC; CanChangeQuest turns it into local time when comparing days.
            s_saveService.playerData.lastQuestChangeTime = System.DateTimeOffset.UtcNow;

            return newQuest;
        }

        public static int GetRequiredLevelToUnlock()
        {
            return s_requiredLevelToUnlock;
        }

        public static bool HasNextQuest()
        {            
            // Don't check for next quest if off
            if (!s_isOn)
                return false;
            
            return GetNextQuestData() != null;
        }

        /// <summary>
        /// Yields first, so the first AttemptRefresh runs one frame after Initialize. The loop runs
        /// for as long as the helper object exists.
        /// </summary>
        private static IEnumerator UpdateRunner() 
        {
            while (true)
            {
                yield return null;
                Update();
            }           
        }

        private static void Update()
        {
            AttemptRefresh();
        }

        /// <summary>
        /// The checks run in order: unlocked, cooldown passed, and fewer than three active quests.
        /// For example, with a 24-hour cooldown, two active quests and a last refresh 25 hours ago,
        /// one quest is added and the timer restarts.
        /// </summary>
        private static void AttemptRefresh()
        {
            if (!IsUnlocked()) 
                return;

            if (System.DateTimeOffset.UtcNow - GetLastRefreshTime() < GetRefreshCooldown())
                return;
          
            // Three is the slot count, the same number used for the list capacity and the trim in
            // InstantiateActiveQuests.
            if(s_activeQuests.Count >= 3)
                return;
            
            bool isAdded = false;

            // Special case on the first time - fill the 3 slots
            if (IsFirstTime())
            {
                // Add quests while there are slots and there is a next quest
                while (s_activeQuests.Count < 3 && HasNextQuest())
                {
                    AddNewQuest();
                    isAdded = true;
                }
            }
            // Otherwise, add only one quest per refresh
            else if (HasNextQuest())
            {
                AddNewQuest();
                isAdded = true; 
            }

            if (isAdded)
            {
                // Stamped only when something was added, so a failed attempt tries again on the
                // next frame instead of waiting a full cooldown.
                s_saveService.playerData.lastQuestRefreshTime = System.DateTimeOffset.UtcNow;
                if(RefreshEvent != null)
                    RefreshEvent();
            }
        }

        /// <summary>
        /// The encounter count is left as it is, so removed quests still count toward future group
        /// weights, difficulty and eligibility.
        /// </summary>
        private static void RemoveQuest(Quest quest)
        {
            quest.End();
            quest.ProgressChangeEvent -= OnQuestProgressChangeEvent;
            s_activeQuests.Remove(quest);
            RemoveQuestFromPlayerData(quest.questData.id);
        }

        /// <summary>
        /// Writes the saved status and the encounter record before building the Quest. Returns null
        /// with no side effects when no candidate exists.
        /// </summary>
        private static Quest AddNewQuest()
        {
            var questData = GetNextQuestData();
            if (questData != null)
            {
                var newQuestStatus = new QuestStatus();
                newQuestStatus.id = questData.id;
                newQuestStatus.progress = 0;
                newQuestStatus.seen = false;
                s_saveService.playerData.currentQuestStatusList.Add(newQuestStatus);
                // GetNextQuestData reads this back as per-id counts through encounteredQuests.
                s_saveService.playerData.AddEncounteredQuest(questData.id);

                var newQuest = QuestFactory.GetQuest(questData, s_saveService);
                s_activeQuests.Add(newQuest);
                newQuest.Begin();
                
                newQuest.ProgressChangeEvent += OnQuestProgressChangeEvent;

                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.STARTED, newQuest);

                return newQuest;
            }
            return null;
        }

        /// <summary>
        /// True when the encounter record is null or empty, meaning no quest has ever been added
        /// for this player.
        /// </summary>
        private static bool IsFirstTime()
        {
            return ((s_saveService.playerData.encounteredQuests == null)
                    || (s_saveService.playerData.encounteredQuests.Count == 0));
        }

        /// <summary>
        /// Chooses one quest from the current cohort's table. Encounter counts decide which rows
        /// are eligible and which group is drawn, and the cadence decides the starting difficulty.
        /// Returns null when nothing is eligible or the chosen group has no candidates.
        /// </summary>
        private static QuestData GetNextQuestData()
        {
            // Don't generate any quest data
            if(!s_isOn)
                return null;

            string sheetGroupName = GetQuestCohort();

            // Copies the table so that the removals below do not change the database's own table.
            var questSheetDictionary = new Dictionary<string, QuestData>(s_questDatabase.GetTable(sheetGroupName));

            int minGameplayQuestsCount = System.Int32.MaxValue;
            int gameplayQuestsCount = 0;
            int socialQuestsCount = 0;
            int decorationQuestsCount = 0;
            int totalQuests = 0;
            // Every row starts at 0. Saved counts then overwrite matching ids, and saved ids that
            // are not in this cohort's table are ignored.
            var encounteredQuests = new Dictionary<string, int>(questSheetDictionary.Count);
            foreach(var row in questSheetDictionary)
            {
                encounteredQuests.Add(row.Key, 0);
            }

            foreach(var encounteredQuestIdCountPair in s_saveService.playerData.encounteredQuests)
            {
                if(encounteredQuests.ContainsKey(encounteredQuestIdCountPair.id))
                    encounteredQuests[encounteredQuestIdCountPair.id] = encounteredQuestIdCountPair.count;
            }
            
            foreach(var encounteredQuest in encounteredQuests)
            {
                string encounteredQuestId = encounteredQuest.Key;
                int encounteredQuestCount = encounteredQuest.Value;
                // Rows whose group is neither gameplay nor social are counted as decoration.
                var questSheetData = questSheetDictionary[encounteredQuestId];
                if(questSheetData.questGroup == QuestGroup.gameplay)
                {
                    gameplayQuestsCount = gameplayQuestsCount + encounteredQuestCount;
                    // minGameplayQuestsCount stays at Int32.MaxValue when the table has no
                    // gameplay rows.
                    if(encounteredQuestCount < minGameplayQuestsCount)
                        minGameplayQuestsCount = encounteredQuestCount;
                }
                else if(questSheetData.questGroup == QuestGroup.social)
                {
                    socialQuestsCount = socialQuestsCount + encounteredQuestCount;
                }
                else
                {
                    decorationQuestsCount = decorationQuestsCount + encounteredQuestCount;
                }
            }

            totalQuests = gameplayQuestsCount + socialQuestsCount + decorationQuestsCount;
            // With the default cadence of 20 entries, a total of 23 gives index 3, which is easy,
            // and a total of 24 gives index 4, which is medium.
            var difficultyIndex = totalQuests % s_questDifficultyCadence.Count;
            var difficulty = s_questDifficultyCadence[difficultyIndex];

            var gameplayEasyList = new List<QuestData>();
            var gameplayMediumList = new List<QuestData>();
            var gameplayHardList = new List<QuestData>();
            var socialEasyList = new List<QuestData>();
            var socialMediumList = new List<QuestData>();
            var socialHardList = new List<QuestData>();
            var decorationEasyList = new List<QuestData>();
            var decorationMediumList = new List<QuestData>();
            var decorationHardList = new List<QuestData>();

            // Remove the previously encountered ones first
            foreach(var encounteredQuest in encounteredQuests)
            {
                string encounteredQuestId = encounteredQuest.Key;
                int encounteredQuestCount = encounteredQuest.Value;
                var questSheetData = questSheetDictionary[encounteredQuestId];
                // A gameplay row stays only if its count equals the lowest gameplay count and it
                // is not active. A social or decoration row stays only if it has never been
                // encountered, and once added it is never offered again. For example, with
                // gameplay counts A=2, B=1 and C=1 and C active, only B remains.
                if(questSheetData.questGroup == QuestGroup.gameplay)
                {
                    bool isCurrentActiveQuest = false;
                    if(s_activeQuests != null)
                    {
                        foreach(var activeQuest in s_activeQuests)
                        {
                            if(activeQuest.questData.id == encounteredQuestId)
                            {
                                isCurrentActiveQuest = true;
                                break;
                            }
                        }
                    }

                    //keep the least encountered gameplay quests unless they are currently active
                    if(encounteredQuestCount == minGameplayQuestsCount && !isCurrentActiveQuest)
                        continue; //skip this quest
                }
                else if(encounteredQuestCount == 0)
                {
                    continue;
                }

                questSheetDictionary.Remove(encounteredQuestId);
            }

            // Every row has been used up under the rules above.
            if(questSheetDictionary.Count <= 0)
                return null;

            // Add the rest
            foreach(var questSheetRow in questSheetDictionary)
            {
                var questSheetData = questSheetRow.Value;

                // Rows that need a higher level than the player's next level are skipped.
                if(s_saveService.playerData.highestLevelCompletedIndex + 1 < questSheetData.requiredLevel)
                    continue;
                
                // Social quests are skipped entirely while CoppaCompliance reports a minor.
                if (CoppaCompliance.IsMinor && questSheetData.questGroup == QuestGroup.social)
                    continue;
                
                // The final else takes every row not matched above, so a row outside the three
                // named groups or difficulties ends up in decorationHardList.
                if(questSheetData.questDifficulty == QuestDifficulty.easy && questSheetData.questGroup == QuestGroup.gameplay)
                    gameplayEasyList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.medium && questSheetData.questGroup == QuestGroup.gameplay)
                    gameplayMediumList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.hard && questSheetData.questGroup == QuestGroup.gameplay)
                    gameplayHardList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.easy && questSheetData.questGroup == QuestGroup.social)
                    socialEasyList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.medium && questSheetData.questGroup == QuestGroup.social)
                    socialMediumList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.hard && questSheetData.questGroup == QuestGroup.social)
                    socialHardList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.easy && questSheetData.questGroup == QuestGroup.decoration)
                    decorationEasyList.Add(questSheetData);
                else if(questSheetData.questDifficulty == QuestDifficulty.medium && questSheetData.questGroup == QuestGroup.decoration)
                    decorationMediumList.Add(questSheetData);
                else
                    decorationHardList.Add(questSheetData);
            }

            int totalGameplayQuestsRemaining = gameplayEasyList.Count + gameplayMediumList.Count + gameplayHardList.Count;
            int totalSocialQuestsRemaining = socialEasyList.Count + socialMediumList.Count + socialHardList.Count;
            int totalDecorationQuestsRemaining = decorationEasyList.Count + decorationMediumList.Count + decorationHardList.Count;
            
            // Each group's weight is the encounter count of the other two groups, or 0 when the
            // group has no candidates, so groups drawn less often weigh more. For example, with
            // gameplay 6, social 1 and decoration 3 (total 10), the weights are 4, 9 and 7.
            int leftOverGameplayQuests = (totalGameplayQuestsRemaining <= 0) ? 0 : totalQuests - gameplayQuestsCount;
            int leftOverSocialQuests = (totalSocialQuestsRemaining <= 0) ? 0 : totalQuests - socialQuestsCount;
            int leftOverDecorationQuests = (totalDecorationQuestsRemaining <= 0) ? 0 : totalQuests - decorationQuestsCount;

            // With no encounters yet, or only one eligible group's, every weight is 0 and the draw
            // below picks decoration. With no decoration quest eligible, the groups that have one
            // get an even chance instead.
            if (leftOverGameplayQuests + leftOverSocialQuests + leftOverDecorationQuests == 0 && totalDecorationQuestsRemaining <= 0)
            {
                leftOverGameplayQuests = (totalGameplayQuestsRemaining <= 0) ? 0 : 1;
                leftOverSocialQuests = (totalSocialQuestsRemaining <= 0) ? 0 : 1;
            }

            bool isGameplayEncounteredLowest = false;
            bool isSocialEncounteredLowest = false;
            bool isDecorationEncounteredLowest = false;

            // Unity's integer Random.Range excludes its upper bound. With weights 4, 9 and 7 it
            // draws from 0–19: 0–3 gives gameplay, 4–12 social and 13–19 decoration.
            // Random.Range(0, 0) returns 0, which falls through to decoration.
            int randomNumber = Random.Range(0, leftOverGameplayQuests + leftOverSocialQuests + leftOverDecorationQuests);
            if(randomNumber >= 0 && randomNumber < leftOverGameplayQuests)
            {
                isGameplayEncounteredLowest = true;
            }
            else if(randomNumber >= leftOverGameplayQuests && randomNumber < (leftOverGameplayQuests + leftOverSocialQuests))
            {
                isSocialEncounteredLowest = true;
            }
            else
            {
                isDecorationEncounteredLowest = true;
            }

            QuestData questData = null;

            if(isGameplayEncounteredLowest)
            {
                // Starts at the cadence difficulty and steps hard, then medium, then easy, then
                // back to hard, taking a uniform random row from the first non-empty list. With
                // all three lists empty, it cycles until 100 tries, warns, and leaves questData
                // null.
                int tryCounter = 0;

                while(questData == null)
                {
                    // Starting at easy with no easy rows wraps round to hard and then medium, so a
                    // harder quest can be returned.
                    if(difficulty == QuestDifficulty.hard)
                    {
                        if(gameplayHardList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, gameplayHardList.Count);
                            questData = gameplayHardList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.medium;                            
                        }
                    }
                    else if(difficulty == QuestDifficulty.medium)
                    {
                        if(gameplayMediumList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, gameplayMediumList.Count);
                            questData = gameplayMediumList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.easy;                            
                        }
                    }
                    else
                    {
                        if(gameplayEasyList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, gameplayEasyList.Count);
                            questData = gameplayEasyList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.hard;
                        }
                    }

                    ++tryCounter;
                    if(tryCounter >= 100)
                    {
                        LogIt.Warn("QuestManager", "There are not enough gameplay quests to choose from in the cohort. Add more quests to remove this error");
                        break;
                    }
                }
            }
            //social category
            else if(isSocialEncounteredLowest)
            {
                // Same stepping as the gameplay branch, over the social lists.
                int tryCounter = 0;

                while(questData == null)
                {
                    if(difficulty == QuestDifficulty.hard)
                    {
                        if(socialHardList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, socialHardList.Count);
                            questData = socialHardList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.medium;                            
                        }
                    }
                    else if(difficulty == QuestDifficulty.medium)
                    {
                        if(socialMediumList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, socialMediumList.Count);
                            questData = socialMediumList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.easy;                            
                        }
                    }
                    else
                    {
                        if(socialEasyList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, socialEasyList.Count);
                            questData = socialEasyList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.hard;
                        }
                    }

                    ++tryCounter;
                    if(tryCounter >= 100)
                    {
                        LogIt.Warn("QuestManager", "There are not enough social quests to choose from in the cohort. Add more quests to remove this error");
                        break;
                    }
                }
            }
            //decoration category
            else
            {
                // Reached also when every weight is 0. If rows remain but all were filtered out by
                // level or by the minor check, every list here is empty, so it runs 100 tries,
                // warns and returns null.
                int tryCounter = 0;

                while(questData == null)
                {
                    if(difficulty == QuestDifficulty.hard)
                    {
                        if(decorationHardList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, decorationHardList.Count);
                            questData = decorationHardList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.medium;                            
                        }
                    }
                    else if(difficulty == QuestDifficulty.medium)
                    {
                        if(decorationMediumList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, decorationMediumList.Count);
                            questData = decorationMediumList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.easy;                            
                        }
                    }
                    else
                    {
                        if(decorationEasyList.Count > 0)
                        {
                            var randQuestIndex = Random.Range(0, decorationEasyList.Count);
                            questData = decorationEasyList[randQuestIndex];
                            break;
                        }
                        else
                        {
                            difficulty = QuestDifficulty.hard;
                        }
                    }

                    ++tryCounter;
                    if(tryCounter >= 100)
                    {
                        LogIt.Warn("QuestManager", "There are not enough decoration quests to choose from in the cohort. Add more quests to remove this error");
                        break;
                    }
                }
            }

            return questData;
        }

        /// <summary>
        /// Returns the first status with this id, or null.
        /// </summary>
        private static QuestStatus GetQuestStatus(string questId)
        {
            foreach (var questStatus in s_saveService.playerData.currentQuestStatusList)
            {
                if (questStatus.id == questId)
                    return questStatus;
            }
            return null; 
        }

        /// <summary>
        /// Removes only the first status with a matching id.
        /// </summary>
        private static void RemoveQuestFromPlayerData(string questId)
        {
            for (int i = 0; i < s_saveService.playerData.currentQuestStatusList.Count; ++i)
            {
                if (s_saveService.playerData.currentQuestStatusList[i].id == questId)
                {
                    s_saveService.playerData.currentQuestStatusList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds Quest objects from saved status. When quests are off, the list is left empty
        /// but saved statuses are kept.
        /// </summary>
        private static void InstantiateActiveQuests()
        {
            s_activeQuests = new List<Quest>(3);

            //Clear active quests (in case the switch was toggled off)
            if (!s_isOn)
                return;
            
            // Walks backwards so RemoveAt does not skip entries. Statuses whose id is not in the
            // current cohort's table are dropped; their encounter counts stay.
            for (int i = s_saveService.playerData.currentQuestStatusList.Count - 1; i >= 0; --i)
            {
                var playerCurrentQuestData = s_saveService.playerData.currentQuestStatusList[i];
                string sheetGroupName = GetQuestCohort();

                if (s_questDatabase.GetQuestData(playerCurrentQuestData.id, sheetGroupName) == null)
                {
                    //quest is not in the current cohort. Remove!
                    s_saveService.playerData.currentQuestStatusList.RemoveAt(i);
                }
            }

            // Keeps only the first three saved statuses, matching the slot count.
            if (s_saveService.playerData.currentQuestStatusList.Count > 3)
            {
                s_saveService.playerData.currentQuestStatusList.RemoveRange(3, s_saveService.playerData.currentQuestStatusList.Count - 3);
            }

            foreach (var playerCurrentQuestData in s_saveService.playerData.currentQuestStatusList)
            {
                string sheetGroupName = GetQuestCohort();
                // Not null here, because the pruning above removed every id missing from this
                // cohort.
                var questData = s_questDatabase.GetQuestData(playerCurrentQuestData.id, sheetGroupName);
                var quest = QuestFactory.GetQuest(questData, s_saveService);
                s_activeQuests.Add(quest);
                quest.Begin();
                quest.ProgressChangeEvent += OnQuestProgressChangeEvent;
            }
        }

        /// <summary>
        /// For example, with a goal of 5, a new progress of 4 sends PROGRESS and 5 or more sends
        /// COMPLETED. The quest is not removed here; removal waits for a CompleteQuest call.
        /// </summary>
        private static void OnQuestProgressChangeEvent(Quest quest, int oldProgress, int newProgress)
        {
            if (newProgress < quest.questData.goalAmount)
            {
                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.PROGRESS, quest);
            }
            else
            {
                Sony.Analytics.PapasQuest_Event(PapasQuestEffector.COMPLETED, quest);
            }
            if(QuestProgressChangeEvent != null)
                QuestProgressChangeEvent(quest, oldProgress, newProgress);
        }
    }
    
    /// <summary>
    /// Has no members of its own; Initialize adds it to a new GameObject only so StartCoroutine has
    /// a MonoBehaviour to run on.
    /// </summary>
    public class QuestManagerHelper : MonoBehaviour
    {
        
    }
}
