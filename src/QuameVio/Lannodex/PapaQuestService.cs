/*
 * Holds the quest definitions and reads and writes the player's active quest in the save service's
 * player data, as a singleton set in Awake. The definitions come from a JSON file fetched through
 * the download manager at Start; until then, lookups find only a database assigned in the
 * inspector, if any. GetCurrentQuestState rebuilds an ActivePapaQuest from the saved fields on
 * every call and also sets the static ActivePapaQuest.quest definition that popups read.
 * RerollQuest chooses the next quest, the first quest once and otherwise a random eligible one,
 * and stores it with SetCurrentQuestState. The status properties compare saved progress, expiry
 * and the paid flag against the definition.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using QuameVio.ServerService;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
	public class PapaQuestService : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so callers that run before that see null. If several instances exist, the
		/// last one to wake wins.
		/// </summary>
		private static PapaQuestService m_instance;

		public static PapaQuestService instance
		{
			get
			{
				return m_instance;
			}
		}

		[SerializeField] private PapaQuestDatabase m_PapaQuestDatabase;
		[SerializeField] private IconDatabase m_iconDatabase;
        [SerializeField] private MivilinInventory m_coinInventory;
		[SerializeField] private bool m_lockToLocal;

		private const string FIRST_PAPAS_QUEST_KEY = "first_papas_quest";
		public const string DefaultCohortName = "CONTROL";

		private const string JSON_FILENAME = "PapaQuestDatabase.json";

		/// <summary>
		/// Returns null while no database is present. Callers then treat the quest as not existing.
		/// </summary>
		private PapaQuestData GetPapaQuestData(string PapaQuestId, string cohort)
		{
			if (m_PapaQuestDatabase == null)
			{
				LogIt.Log(this, "PapaQuestDatabase is not loaded from CDN yet.");
				return null;
			}

			return m_PapaQuestDatabase.GetMissionInfo(PapaQuestId, cohort);
		}

        private LannodexSaveService saveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        /// <summary>
        /// Reads the cohort from the PAPAS_QUEST_COHORT game constant and falls back to CONTROL,
        /// with an error, when the constant is missing.
        /// </summary>
        public string currentCohort
        {
            get
            {
                string cohortName;
                if (GameConstants.TryGetString("PAPAS_QUEST_COHORT", out cohortName))
                {
                    return cohortName;
                }

                LogIt.Error(this, "Unable to find cohort from GameConstants. Using CONTROL");
                return DefaultCohortName;
            }
        }

		/// <summary>
		/// True only when a quest is set, has not expired, has a definition and is short of its
		/// target. For example, 9 of 10 with expiry in the future gives true, and 10 of 10 gives
		/// false.
		/// </summary>
		public bool missionIsInProgress
		{
			get
			{
				ActivePapaQuest currentState = GetCurrentQuestState();
				if (currentState != null)
				{

					if (currentState.expiration < DateTime.UtcNow)
					{
						LogIt.Log("Papa's Quest " + currentState.papaQuestId + " Expired at " + currentState.expiration.ToString());
						return false;
					}

					PapaQuestData currentQuest = GetPapaQuestData(currentState.papaQuestId, currentState.questCohort);
					if (currentQuest == null)
					{
						LogIt.Log("Papa's Quest " + currentState.papaQuestId + " does not exist.");
						return false;
					}

					if (currentState.progress >= currentQuest.amount)
					{
						LogIt.Log("Papa's Quest " + currentState.papaQuestId + " is complete.");
						return false;
					}

					return true;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		/// <summary>
		/// Static shortcut that reads through the instance set in Awake.
		/// </summary>
		public static bool papaQuestHasMissionUpdates
		{
			get { return m_instance.hasMissionUpdates; }
		}

		/// <summary>
		/// True when the quest has expired, reached its target, or has not been seen yet. Expiry is
		/// checked before the definition lookup, so an expired quest reports an update even if its
		/// definition is missing.
		/// </summary>
		public bool hasMissionUpdates
		{
			get
			{
				ActivePapaQuest currentState = GetCurrentQuestState();
				if (currentState != null)
				{
					if (currentState.expiration < DateTime.UtcNow)
					{
						return true;
					}

					PapaQuestData currentQuest = GetPapaQuestData(currentState.papaQuestId, currentState.questCohort);
					if (currentQuest == null)
					{
						LogIt.Log("Papa's Quest " + currentState.papaQuestId + " does not exist.");
						return false;
					}

					if (currentState.progress >= currentQuest.amount)
					{
						return true;
					}

					if (!currentState.playerHasSeen)
					{
						return true;
					}

					return false;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		/// <summary>
		/// A paid win counts as complete whatever the progress. Expiry is not considered here, so
		/// an expired quest that reached its target still reports complete.
		/// </summary>
		public bool hasCompletedQuest
		{
			get
			{
				ActivePapaQuest currentState = GetCurrentQuestState();
				if (currentState != null)
				{

					if (currentState.paidToWin)
					{
						return true;
					}

					PapaQuestData currentQuest = GetPapaQuestData(currentState.papaQuestId, currentState.questCohort);
					if (currentQuest == null)
					{
						LogIt.Log("Papa's Quest " + currentState.papaQuestId + " does not exist.");
						return false;
					}

					if (currentState.progress >= currentQuest.amount)
					{
						return true;
					}

					return false;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		public void Awake()
		{
			m_instance = this;
		}

		public void Start()
		{
			var downloadManager = PriorityDownloadManager.Instance;
			// HandleDownloadCallback replaces the database once the file has been fetched.
			downloadManager.GetLocalPathAsync(new DownloadRequest(JSON_FILENAME, HandleDownloadCallback));
		}

		private void HandleDownloadCallback(CdnResult cdnResult)
		{
			if (cdnResult.Success)
			{
				if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
				{
					try
					{
                        // The new database replaces the field only once parsed, so a file that fails
                        // to parse leaves the database that was there.
                        PapaQuestDatabase database = ScriptableObject.CreateInstance<PapaQuestDatabase>();
                        database.LoadFromJson(cdnResult.LocalPath);
                        m_PapaQuestDatabase = database;
					}
					catch (Exception e)
					{
						LogIt.Error("PapaQuestService", e.Message);
					}
				}
				else
				{
					LogIt.Error("PapaQuestService", "The file does not exist on the path.");
				}
			}
			else
			{
				LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
			}
		}

		/// <summary>
		/// Rolls a new quest only when no quest id is saved, then reads the state back to log the
		/// result.
		/// </summary>
		public void RerollPapaQuestIfNull()
		{
			LogIt.Log("Checking Papa State");

			ActivePapaQuest quest = GetCurrentQuestState();

			if (quest == null)
			{
				LogIt.Log("Changing Papa State");
				RerollQuest();

				quest = GetCurrentQuestState();

				string questID = quest != null ? quest.papaQuestId : "null";
				LogIt.Log("Papa State is " + questID);
			}
		}

		[ContextMenu("Reroll Papa Quest")]
		public void RerollQuest(string specificCohort = null)
		{
			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "Cannot get playerData");
				return;
			}

			if (string.IsNullOrEmpty(specificCohort))
			{
				specificCohort = currentCohort;
                if (string.IsNullOrEmpty(specificCohort))
                {
                    specificCohort = DefaultCohortName;
                }
			}

            // Only logs. Selection continues with whatever cohort was chosen.
            if (!GameConstants.ConstantsLoaded)
            {
                LogIt.Error(this, "Picking Papas Quest without a cohort.");
            }

            // Uses the database directly, so it needs a loaded database.
            PapaQuestData[] missionInfoForThisCohort = m_PapaQuestDatabase.GetPapaQuestsForCohort(specificCohort).ToArray();

			List<PapaQuestData> availablePapaQuests = new List<PapaQuestData>(missionInfoForThisCohort);

			for (int i = availablePapaQuests.Count - 1; i >= 0; i--)
			{
				// Filter away the currently active quest, the first quest (it is only ever given below)
				// and any that are higher level than the user can complete.
				if (availablePapaQuests[i].ID == saveService.playerData.activePapaQuestId || availablePapaQuests[i].ID == FIRST_PAPAS_QUEST_KEY)
				{
					availablePapaQuests.RemoveAt(i);
				}
				else
				{
					// A quest stays only if its required level is below the highest completed
					// index plus 2. For example, with index 4 the limit is 6: a quest needing 5
					// stays and one needing 6 is dropped.
					int levelPlayerCanUnlock = saveService.playerData.highestLevelCompletedIndex + 2;
					if (availablePapaQuests[i].requiredLevel >= levelPlayerCanUnlock)
					{
						availablePapaQuests.RemoveAt(i);
					}
				}
			}

            bool startingBonusPowerupMissionInit = false;

            // On the first level load of a new game override the first quest with the FTUE mission.
            if (saveService.playerData.papaQuestFirstQuestPlayed == false)
            {
                PapaQuestData firstPapaQuestData = GetPapaQuestData(FIRST_PAPAS_QUEST_KEY, specificCohort);
                if (firstPapaQuestData != null)
                {
                    int levelPlayerCanUnlock = saveService.playerData.highestLevelCompletedIndex + 2;
                    if (firstPapaQuestData.requiredLevel < levelPlayerCanUnlock)
                    {
                        // The kind stays Utc, so the DateTimeOffset conversion keeps the UTC clock
                        // value, as the random path's expiry does.
                        DateTime currentTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
                        // Expiry is the current time plus the definition's days and hours. For
                        // example, 1 day and 6 hours gives 30 hours from now.
                        DateTimeOffset firstMissionExpirationTime = currentTime + new TimeSpan(firstPapaQuestData.durationDays, firstPapaQuestData.durationHours, 0, 0);
                        ActivePapaQuest firstQuest = new ActivePapaQuest(firstPapaQuestData.ID, specificCohort, firstMissionExpirationTime);
                        Debug.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + firstQuest.expiration);

                        saveService.playerData.papaQuestFirstQuestPlayed = true;
                        // The new state is saved with sync, and the seen progress is then reset to
                        // match so the popup meter does not animate progress left over from the
                        // old quest.
                        SetCurrentQuestState(firstQuest, true);
                        UpdateUserViewedProgress();

                        startingBonusPowerupMissionInit = true;
                    }
                }
            }

			if (startingBonusPowerupMissionInit == false)
			{
                if (availablePapaQuests.Count > 0)
                {
                    // Random.Range with int arguments excludes the upper bound, so each eligible
                    // quest is equally likely.
                    PapaQuestData selectedPapaQuest = availablePapaQuests[Random.Range(0, availablePapaQuests.Count)];

                    // Do not ever reset the user to the first bonus mission once they've completed the FTUE
                    if (selectedPapaQuest.ID == FIRST_PAPAS_QUEST_KEY)
                    {
                        RerollQuest();
                        return;
                    }

                    //calulate the expiration date as long as its not the first mission
                    DateTimeOffset missionExpirationTime = DateTimeOffset.UtcNow + new TimeSpan(selectedPapaQuest.durationDays, selectedPapaQuest.durationHours, 0, 0);
                    ActivePapaQuest newPapaQuest = new ActivePapaQuest(selectedPapaQuest.ID, specificCohort, missionExpirationTime);
                    LogIt.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + newPapaQuest.expiration);
                    SetCurrentQuestState(newPapaQuest, true);
                    UpdateUserViewedProgress();
                }
                else
                {
                    // With no eligible quest the saved id becomes empty, which
                    // GetCurrentQuestState treats as no quest.
                    ClearCurrentState();
                }
			}


			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest != null)
			{
				// Stores the first 10 characters of a new GUID in PlayerPrefs before the start
				// analytics event is sent.
				PlayerPrefs.SetString("PapaQuestGUID", Guid.NewGuid().ToString().Substring(0, 10));

				Sony.Analytics.Quest_Event(QuestEffector.STARTED, currentQuest, string.Empty);
			}
			else if (saveService.playerData.highestLevelCompletedIndex > 25)
			{
				// High level players should always have a quest so this is a problem.
				LogIt.Error(this, "No papas quest found");
			}
		}

        /// <summary>
        /// Maps the cohort integers from older saves to names: 0 is ALL, 1 is CONTROL, 2 to 4 are A
        /// to C. Any other value logs an error and falls back to CONTROL.
        /// </summary>
        public static string ConvertOldCohortIndexToCohortString(int oldCohortIndex)
        {
            switch (oldCohortIndex)
            {
                case 4:
                    return "C";
                case 3:
                    return "B";
                case 2:
                    return "A";
                case 1:
                    return DefaultCohortName;
                case 0:
                    return "ALL";
                default:
                    LogIt.Error("PapaQuestService", "oldCohortIndex " + oldCohortIndex + " is not recognized.");
                    return DefaultCohortName;
            }
        }

		/// <summary>
		/// Returns a new object on every call, so changes to it persist only through
		/// SetCurrentQuestState. It returns a state even when the definition is missing. In that
		/// case the static ActivePapaQuest.quest keeps its previous value.
		/// </summary>
		public ActivePapaQuest GetCurrentQuestState()
		{
			if (string.IsNullOrEmpty(saveService.playerData.activePapaQuestId))
            {
				return null;
            }

            // First load it using the new string names. If it doesn't find it load it with the old ints.
            string currentCohortName = saveService.playerData.activePapaQuestCohortName;
            if (string.IsNullOrEmpty(currentCohortName))
            {
                // Loads up the quests from an old save. These playerData values should no longer be set anywhere, so all quests should contain cohortName
                currentCohortName = ConvertOldCohortIndexToCohortString(saveService.playerData.activePapaQuestCohort);            
            }

            PapaQuestData quest = GetPapaQuestData(saveService.playerData.activePapaQuestId, currentCohortName);
			if (quest != null)
            {
				ActivePapaQuest.quest = quest;
            }
			else
			{
				LogIt.Log("Papa Quest " + saveService.playerData.activePapaQuestId + " not found in cohort " + currentCohortName + ".");
			}

            return new ActivePapaQuest(saveService.playerData.activePapaQuestId, currentCohortName,
                saveService.playerData.activePapaQuestExpiration,
                saveService.playerData.activePapaQuestPlannedReward,
                saveService.playerData.activePapaQuestProgress,
                saveService.playerData.activePapaQuestExtentions,
                saveService.playerData.activePapaQuestPlayerHasSeen,
                saveService.playerData.activePapaQuestPaidToWin);
		}

		/// <summary>
		/// Writes every saved quest field except the seen progress, then saves, syncing only when
		/// asked.
		/// </summary>
		public void SetCurrentQuestState(ActivePapaQuest active, bool shouldSync = false)
		{
            saveService.playerData.activePapaQuestId = active.papaQuestId;
            saveService.playerData.activePapaQuestCohortName = active.questCohort;
            saveService.playerData.activePapaQuestExpiration = active.expiration;
            saveService.playerData.activePapaQuestProgress = active.progress;
            saveService.playerData.activePapaQuestExtentions = active.extentions;
            saveService.playerData.activePapaQuestPlayerHasSeen = active.playerHasSeen;
            saveService.playerData.activePapaQuestPlannedReward = active.plannedReward;
            saveService.playerData.activePapaQuestPaidToWin = active.paidToWin;
            saveService.Save(shouldSync);
		}
		
		/// <summary>
		/// Returns the seen progress as a ratio of the target amount. For example, 4 seen of 10
		/// gives 0.4. It calls GetCurrentQuestState first only to refresh ActivePapaQuest.quest.
		/// With a zero amount the divisor becomes the seen progress, or 1 if that is zero, so the
		/// result is 1 or 0.
		/// </summary>
		public float GetUserViewedProgress()
		{
			GetCurrentQuestState();

			float viewedProgress = 0;
			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "missing playerData");
			}
			else
			{
				viewedProgress = saveService.playerData.activePapaQuestSeenProgress;
			}
			
			float progressRequired = 0;
			if (ActivePapaQuest.quest == null)
			{
				LogIt.Error(this, "null quest");
			}
			else
			{
				progressRequired = ActivePapaQuest.quest.amount;
			}

			if (progressRequired == 0f)
			{
				LogIt.Error(this, "divide by zero attempt");
				progressRequired = viewedProgress != 0 ? viewedProgress : 1f;
			}
			return viewedProgress / progressRequired;
		}

		/// <summary>
		/// Copies the current progress into the seen progress, so the next GetUserViewedProgress
		/// starts the meter where the progress is now.
		/// </summary>
		public void UpdateUserViewedProgress()
		{
            saveService.playerData.activePapaQuestSeenProgress = saveService.playerData.activePapaQuestProgress;
			saveService.Save();
		}

		public bool HasUserViewedFTUE()
		{
            return saveService.playerData.papaQuestFtueSeen;
		}

		public void UserViewedFTUE()
		{
            saveService.playerData.papaQuestFtueSeen = true;
			saveService.Save();
		}

		/// <summary>
		/// The new expiry is counted from now, not added to the old expiry. For example, 24 hours
		/// means 24 hours from this call. The extension count rises by one and the save is synced.
		/// </summary>
		public void ExtendTime(float hours)
		{
            saveService.playerData.activePapaQuestExtentions++;
            saveService.playerData.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddHours(hours);
			saveService.Save(true);
		}

		/// <summary>
		/// After the null checks, the reward depends only on the highest completed level and a
		/// Jeweled chest. The saved planned reward is not read.
		/// </summary>
		public RewardData GetReward()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest == null)
			{
				LogIt.Error(this, "Why are we trying to GetReward() from a null currentQuest?");
				return null;
			}
			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "Cannot GetReward() without playerData");
				return null;
			}
			
			if (ActivePapaQuest.quest == null)
			{
				LogIt.Error(this, "Cannot find reward tiers for quest");
				return null;
			}
			
			return RewardSystem.GetRewardForChestType(saveService.playerData.highestLevelCompletedIndex, ChestType.Jeweled);
		}

		public Sprite GetIcon(string target)
		{
			return m_iconDatabase.GetIcon(target);
		}

		[ContextMenu("Display Papa Quest State")]
		public void DisplayCurrentState()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest != null)
			{
				LogIt.Log(currentQuest.ToString());
			}
		}

		[ContextMenu("Complete Papa Quest State")]
		public void CheatCompleteCurrentState()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest != null)
			{
				// Setting progress to the target makes hasCompletedQuest report true after the
				// save.
				currentQuest.progress = ActivePapaQuest.quest.amount;
				SetCurrentQuestState(currentQuest, true);
			}
		}

		[ContextMenu("Clear Papa Quest State")]
		public void ClearCurrentState()
		{
			// An empty id marks no active quest. This save is not synced, because shouldSync
			// defaults to false.
			SetCurrentQuestState(new ActivePapaQuest(string.Empty, DefaultCohortName, DateTimeOffset.Now));
		}

		/// <summary>
		/// Checks this object's coin inventory and removes coins through the static call. For
		/// example, asking 50 with 40 coins returns false and changes nothing.
		/// </summary>
		public bool SpendCoins(int count, CoinEffector cause)
		{
            if (m_coinInventory.coinCount >= count)
            {
                MivilinInventory.RemoveCoins(count, cause);
                return true;
            }
			return false;
		}
	}
}
