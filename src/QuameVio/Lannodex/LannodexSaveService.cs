/*
 * Keeps the player's save data in one scene-surviving service. It builds the default save, checks
 * it before each save, and syncs it with a remote store through a LannodexDynamoDB component. A
 * sync loads a remote copy keyed by facebookId, playerId or a device id, merges it with the
 * inherited local playerData field by field, writes the merged copy back, and then merges that
 * result into playerData again. The merge has rules for each field: flags are ORed, counters are
 * maxed, lists are united, timestamped groups follow the later stamp, and event or quest state
 * follows local unless both copies name the same id. The isSyncingPlayerData flag lets only one
 * sync coroutine run at a time.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json.Utilities;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    /// <summary>
    ///     This is the external API used to manage the player data.
    /// </summary>
    public class LannodexSaveService : BubbleShooter.BaseSaveService<LannodexPlayerData>
    {
        /// <summary>
        /// Unity calls this once the first scene has loaded. It loads a prefab named after the
        /// class from a Resources folder and instantiates it. It then keeps the copy across scene
        /// changes. If either step yields null, it logs and leaves the method early, so Instance
        /// can stay null and every static access must allow for that.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void CreateInstance()
        {
            // A second run only logs here. The code below still runs and assigns Instance a new
            // copy.
            if (Instance != null) LogIt.Error("MbIapServiceInitializer", "CreateInstance is running twice!");

            // The prefab must sit in a Resources folder under the exact name
            // "LannodexSaveService", or the load returns null.
            var prefab = Resources.Load<LannodexSaveService>(nameof(LannodexSaveService));
            if (prefab == null)
            {
                LogIt.Error(nameof(LannodexSaveService), "null prefab");
                return;
            }

            Instance = Instantiate(prefab);
            if (Instance == null)
            {
                LogIt.Error(nameof(LannodexSaveService), "null Instance");
                return;
            }

            // Without this, the service object would be destroyed on the next scene load, and
            // Instance would then refer to a destroyed object.
            DontDestroyOnLoad(Instance.gameObject);

            LogIt.Log(nameof(LannodexSaveService), $"{nameof(LannodexSaveService)} Instance created.");
        }

        /// <summary>
        ///     This is the singleton to access from other scripts.
        /// </summary>
        public static LannodexSaveService Instance { get; private set; }


        /// <summary>
        /// Static flag. In this class it is only ever set to true, at the end of a sync that
        /// loaded, saved and merged without failure.
        /// </summary>
        public static bool cloudSyncSuccessful { get; set; }

        private LannodexDynamoDB m_dynamo;

        /// <summary>
        /// Lazily finds the scene's LannodexDynamoDB and caches it. The cache is refreshed when the
        /// reference is null or its gameObject is gone, since Unity's overloaded == reports
        /// destroyed objects as null. If no component is found, it logs and returns null, and the
        /// sync coroutine then passes that null into its load and save yieldables.
        /// </summary>
        private LannodexDynamoDB Dynamo {
            get {
                if (m_dynamo == null || m_dynamo.gameObject == null) {
                    m_dynamo = FindObjectOfType<LannodexDynamoDB>();
                    if (m_dynamo == null) LogIt.Error(this, "null m_dynamo");
                }

                return m_dynamo;
            }
        }


        /// <summary>
        /// Set to true at the start of the sync coroutine. It is cleared on the load-failure path,
        /// on the save-failure path and on the success path, each time before the callback runs.
        /// </summary>
        public bool isSyncingPlayerData { get; private set; }

        private bool m_isSavingRemotely;

        /// <summary>
        /// The default save has 5 hearts, the village location unlocked, the install time set to
        /// now, no level completed (-2), and one NPC placed at tile (25, 13). MergePlayerData
        /// starts from this object as well, so any field the merge does not assign, such as
        /// playerId, keeps these defaults.
        /// </summary>
        public override LannodexPlayerData GetNewSave() {
            return new LannodexPlayerData {
                hearts = 5,
                UnlockedCollectionLocations = new List<string>{"villageLocation"},
                timeOfInstall = DateTimeOffset.Now,
                highestLevelCompletedIndex = -2,
                placematPositions =
                         {
                             npcs = new[] {
                                 new NpcPlacematData {
                                     // This id also serves as the fallback location in
                                     // MergePlacematPositions. It must appear in
                                     // UnlockedCollectionLocations, or the merge moves the NPC to
                                     // "INVENTORY".
                                     location = "villageLocation",
                                     npcId = "PapaMivilin",
                                     tilePosition = new int2(25, 13),
                                     uniqueNpcId = "PapaMivilin"
                                 }
                             }
                         },
                unlockedNPCs = new List<string> { "PapaMivilin" }
            };
        }

        /// <summary>
        /// Replaces the in-memory save with a fresh default. Nothing is persisted until Save is
        /// called.
        /// </summary>
        public void ClearLocalPlayerData()
        {
            playerData = GetNewSave();
        }


        /// <summary>
        /// SetUser is the base class's step; the id is then stored on the save as well.
        /// </summary>
        public void SetFacebookUser(string facebookId) {
            SetUser(facebookId);
            playerData.facebookId = facebookId;
            // An existing playerId, for example a hashed device id, is kept here. The next sync
            // then sets playerId to the facebookId and deletes the server record stored under the
            // old id.
            if (string.IsNullOrEmpty(playerData.playerId)) playerData.playerId = facebookId;
        }

        /// <summary>
        /// Static cache, so the hash is computed once per process and then reused.
        /// </summary>
        private static string s_cachedHashedDeviceId = null;
        public static string GetHashedDeviceId() {
            if (s_cachedHashedDeviceId != null) return s_cachedHashedDeviceId;
            // The device identifier is encoded as UTF-8 and hashed with SHA-256, which gives 32
            // bytes.
            var bytes = System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier);
            var generator = new SHA256Managed();
            var hash = generator.ComputeHash(bytes);
            // The result is built as lowercase hex with two digits per byte, for 64 characters in
            // all. The x2 format pads single digits, so a byte of 10 becomes "0a".
            s_cachedHashedDeviceId = string.Empty;

            foreach (var t in hash)
                s_cachedHashedDeviceId += $"{t:x2}";
            return s_cachedHashedDeviceId;
        }

        /// <summary>
        /// Order matters: the data is checked and repaired first, then the base class saves it, and
        /// only then does a remote sync start, if one was asked for.
        /// </summary>
        public override void Save(bool shouldSync = false) {
            Validate(playerData);

            base.Save(shouldSync);

            if (shouldSync)
            {
                // The callback is created once, stored in a static field, and reused by every
                // syncing save.
                if (s_syncCallback == null) {
                    s_syncCallback = isSuccessful =>
                    {
                        if (isSuccessful)
                        {

                        }
                    };
                }

                // If a sync is already running, this returns at once and calls the callback with
                // false, so the save only counts as synced once an earlier sync has finished.
                SyncPlayerData(s_syncCallback);
            }
        }

        static Action<bool> s_syncCallback;

        /// <summary>
        /// A null save is logged and left alone. A save without NPC positions is only logged, and
        /// only once a level has been completed (index 0 or higher). Otherwise any NPC whose tile
        /// position reads as NaN is reset to int2(0) in place.
        /// </summary>
        public static void Validate(LannodexPlayerData playerData) {
            if (playerData == null)
            {
                LogIt.Error(nameof(LannodexSaveService), "Why are we validating a null playerData?");
                return;
            }

            // A fresh save has highestLevelCompletedIndex -2, so an empty placemat list passes
            // silently before the first level is completed.
            if (playerData.placematPositions.npcs == null || playerData.placematPositions.npcs.Length <= 0)
            {
                if (playerData.highestLevelCompletedIndex >= 0)
                {
                    LogIt.Error(nameof(LannodexSaveService), "Received playerData without any npcs positions.");
                    return;
                }
            }
            else
            {
                for (var i = 0; i < playerData.placematPositions.npcs.Length; i++)
                {
                    // The int2 tile position is read as a Vector2 for the NaN test.
                    Vector2 matPosition = playerData.placematPositions.npcs[i].tilePosition;
                    if (float.IsNaN(matPosition.x) || float.IsNaN(matPosition.y))
                    {
                        LogIt.Error(nameof(LannodexSaveService), $"matPosition is {matPosition} so resetting to Vector2.zero");
                        playerData.placematPositions.npcs[i].tilePosition = new int2(0);
                    }
                }
            }
        }

        /// <summary>
        /// Only one sync coroutine runs at a time. A call made during a sync gets false through its
        /// callback, or nothing if no callback is given.
        /// </summary>
        public void SyncPlayerData(Action<bool> callback = null)
        {
            if (!isSyncingPlayerData) StartCoroutine(SyncPlayerDataCoroutine(callback));
            else callback?.Invoke(false);
        }

        /// <summary>
        /// Sequence: load a remote copy, stop on a real failure, merge, save the merged copy
        /// remotely, stop on failure, possibly delete an old record, then merge into local
        /// playerData. Every exit clears isSyncingPlayerData before the callback runs, so the
        /// callback can start another sync.
        /// </summary>
        private IEnumerator SyncPlayerDataCoroutine(Action<bool> callback = null)
        {
            // This is set before the first yield, so any SyncPlayerData call made while this
            // coroutine waits on the server is turned away.
            isSyncingPlayerData = true;

            LoadPlayerYieldable loadPlayerDataFromServerAsync = null;

            // if localData has no playerId, prefer to load server copy, using uniqueDeviceId (not facebookId)
            if (string.IsNullOrEmpty(playerData.playerId))
            {
                // With no playerId, the device is looked up by its hashed id first.
                loadPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, GetHashedDeviceId());
                yield return loadPlayerDataFromServerAsync;
                if (loadPlayerDataFromServerAsync.notFound)
                {
                    // Only when the hashed id is not found is the raw device identifier tried as a
                    // second key.
                    loadPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, SystemInfo.deviceUniqueIdentifier);
                    yield return loadPlayerDataFromServerAsync;
                }
            }
            else
            {
                // otherwise prefer to load server copy, using playerId (could be facebookId if facebook is logged)
                if (!string.IsNullOrEmpty(playerData.facebookId)) loadPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, playerData.facebookId, true);
                else loadPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, playerData.playerId);

                // With a facebookId, that id is the lookup key, even when it differs from
                // playerId.
                yield return loadPlayerDataFromServerAsync;
            }

            // A not-found result is not treated as a failure. The merge then goes ahead, and if
            // the remote playerData is null, MergePlayerData replaces it with a default save.
            if (!loadPlayerDataFromServerAsync.isSuccessful && !loadPlayerDataFromServerAsync.notFound)
            {
                isSyncingPlayerData = false;
                callback?.Invoke(false);
                yield break;
            }

            LannodexPlayerData remotePlayerData = loadPlayerDataFromServerAsync.playerData;
            LannodexPlayerData mergedPlayerData = MergePlayerData(playerData, remotePlayerData);
            // The merged record is keyed by facebookId when one exists, or else by the hashed
            // device id. So a record found only under the raw identifier is written back under the
            // hash.
            if (!string.IsNullOrEmpty(playerData.facebookId)) mergedPlayerData.playerId = playerData.facebookId;
            else mergedPlayerData.playerId = GetHashedDeviceId();

            // The merged copy is written before playerData is touched. If this save fails, local
            // data stays exactly as it was before the sync.
            var savePlayerDataToServerAsync = new SavePlayerYieldable(Dynamo, mergedPlayerData);
            yield return savePlayerDataToServerAsync;

            if (!savePlayerDataToServerAsync.isSuccessful)
            {
                isSyncingPlayerData = false; 
                callback?.Invoke(false); 
                yield break;
            }

            // if we switched users, delete the old user data
            if (mergedPlayerData.playerId != playerData.playerId && !string.IsNullOrEmpty(playerData.playerId)) DeletePlayerDataFromServer(playerData.playerId);

            // The id is captured first because MergePlayerData never assigns playerId, so the
            // second merge would drop it.
            string playerId = mergedPlayerData.playerId;
            // playerData is merged again rather than replaced. It may have changed during the
            // server waits, and merging keeps those local changes under the same per-field rules.
            playerData = MergePlayerData(playerData, mergedPlayerData);
            playerData.playerId = playerId;

            isSyncingPlayerData = false;

            // Set before the callback so the callback already sees the successful state.
            cloudSyncSuccessful = true;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Builds a new save from a default object and fills each field from local, remote or both.
        /// Neither input's own fields are replaced, but some of their lists and placemat entries
        /// are changed in place. Where a value follows the copy with more level progress, remote
        /// wins ties.
        /// </summary>
        private LannodexPlayerData MergePlayerData(LannodexPlayerData localData, LannodexPlayerData remoteData)
        {
            var merged = GetNewSave();

            // If both copies are null, the untouched default save is returned.
            if (localData == null && remoteData == null) return merged; // error, both are null!
            if (localData == null) localData = GetNewSave();
            if (remoteData == null) remoteData = GetNewSave();


            // ORed flags: a flag set on either copy stays set after the merge.
            merged.isTester = localData.isTester || remoteData.isTester;
            if (!string.IsNullOrEmpty(localData.facebookId)) merged.facebookId = localData.facebookId;
            else if (!string.IsNullOrEmpty(remoteData.facebookId)) merged.facebookId = remoteData.facebookId;

            merged.earnedFacebookIncent = remoteData.earnedFacebookIncent || localData.earnedFacebookIncent;
            // Progress counters take the larger value, so progress is never rolled back by the
            // merge.
            merged.highestLevelCompletedIndex = Mathf.Max(localData.highestLevelCompletedIndex, remoteData.highestLevelCompletedIndex);
            merged.discontinuedBoostersCreditGiven = localData.discontinuedBoostersCreditGiven || remoteData.discontinuedBoostersCreditGiven;
            merged.shopFTUEPopupShown = localData.shopFTUEPopupShown || remoteData.shopFTUEPopupShown;
            merged.mivilinLilyUnlocked = localData.mivilinLilyUnlocked || remoteData.mivilinLilyUnlocked;
            merged.hasSeenQuestFtue = localData.hasSeenQuestFtue || remoteData.hasSeenQuestFtue;
            merged.usedFreebeeSecondChance = localData.usedFreebeeSecondChance || remoteData.usedFreebeeSecondChance;
            merged.seenFTUESecondChance = localData.seenFTUESecondChance || remoteData.seenFTUESecondChance;
            merged.UnlockedInfinityMode = localData.UnlockedInfinityMode || remoteData.UnlockedInfinityMode;
            merged.hasOptedInForTargetedAds = localData.hasOptedInForTargetedAds || remoteData.hasOptedInForTargetedAds;
            merged.lastLevelCompleted = Mathf.Max(localData.lastLevelCompleted, remoteData.lastLevelCompleted);
            // These follow the copy with the higher highestLevelCompletedIndex, and remote wins a
            // tie. For example, local 10 and remote 12 take remote; 12 and 12 also take remote; 13
            // and 12 take local.
            merged.currentLevelAttempts = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.currentLevelAttempts : localData.currentLevelAttempts;
            merged.currentMissionId = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.currentMissionId : localData.currentMissionId;
            merged.levelIndexOfLastCollectedMissionReward = Mathf.Max(localData.levelIndexOfLastCollectedMissionReward, remoteData.levelIndexOfLastCollectedMissionReward);
            merged.missionProgress = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.missionProgress : localData.missionProgress;
            merged.recentHeartsRecieved = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex ? remoteData.recentHeartsRecieved : localData.recentHeartsRecieved;

            // Hearts, extra hearts and the replenish start are taken as one group from the same
            // copy, so the count matches its timer. The later start wins, and local wins a tie.
            if (remoteData.heartReplenishStartTime > localData.heartReplenishStartTime) {
                merged.hearts = remoteData.hearts;
                merged.extraHearts = remoteData.extraHearts;
                merged.heartReplenishStartTime = remoteData.heartReplenishStartTime;
            }
            else
            {
                merged.hearts = localData.hearts;
                merged.extraHearts = localData.extraHearts;
                merged.heartReplenishStartTime = localData.heartReplenishStartTime;
            }

            // The later end time is kept, so time already bought on either copy is not lost.
            merged.unlimitedHeartsEndTime = localData.unlimitedHeartsEndTime > remoteData.unlimitedHeartsEndTime ? localData.unlimitedHeartsEndTime : remoteData.unlimitedHeartsEndTime;
            
            // The larger streak is kept; on a tie both values are equal anyway.
            merged.dailyGiftStreak = localData.dailyGiftStreak <= remoteData.dailyGiftStreak ? remoteData.dailyGiftStreak : localData.dailyGiftStreak;
            
            merged.dailyGiftLastTimeAwarded = localData.dailyGiftLastTimeAwarded > remoteData.dailyGiftLastTimeAwarded ? localData.dailyGiftLastTimeAwarded : remoteData.dailyGiftLastTimeAwarded;

            // The coin transactions are united by key, with local values winning on shared keys.
            // For example, local {a:5} and remote {a:7, b:3} give {a:5, b:3}.
            var coinTransactions = new Dictionary<string, int>();

            foreach (KeyValuePair<string, int> pair in localData.coinTransactions) {
                if (!coinTransactions.ContainsKey(pair.Key)) {
                    coinTransactions.Add(pair.Key, pair.Value);
                }
            }

            foreach (KeyValuePair<string, int> pair in remoteData.coinTransactions) {
                if (!coinTransactions.ContainsKey(pair.Key)) {
                    coinTransactions.Add(pair.Key, pair.Value);
                }
            }

            merged.coinTransactions = coinTransactions;
            
            merged.characterFtueLevelPlayed = localData.characterFtueLevelPlayed || remoteData.characterFtueLevelPlayed;
            // The merged stamp is the larger of the two, which matches the inventory chosen on the
            // next line.
            merged.boosterInventoryUpdatedOn = Mathf.Max(localData.boosterInventoryUpdatedOn, remoteData.boosterInventoryUpdatedOn);
            // The inventory follows its update stamp, and local wins a tie, as the hearts do.
            merged.boosterInventory = remoteData.boosterInventoryUpdatedOn <= localData.boosterInventoryUpdatedOn ? localData.boosterInventory : remoteData.boosterInventory;
            
            // The larger total of boosters used is kept.
            merged.totalBoostersUsed = localData.totalBoostersUsed <= remoteData.totalBoostersUsed ? remoteData.totalBoostersUsed : localData.totalBoostersUsed;
            
            // Local entries come first, in their order, followed by remote entries not already
            // present.
            merged.completedFtues = new List<string>();

            if (localData.completedFtues != null) {
                merged.completedFtues.AddRange(localData.completedFtues);
            }

            if (remoteData.completedFtues != null) {
                foreach (string remoteFtue in remoteData.completedFtues) {
                    if (!merged.completedFtues.Contains(remoteFtue)) {
                        merged.completedFtues.Add(remoteFtue);
                    }
                }
            }

            // Quest lists and times come from local only. They are copied into new lists so the
            // merged save does not share the local list objects.
            merged.currentQuestStatusList = new List<QuestStatus>(localData.currentQuestStatusList);
            merged.encounteredQuests = new List<QuestCountPair>(localData.encounteredQuests);
            merged.lastQuestChangeTime = localData.lastQuestChangeTime;
            merged.lastQuestRefreshTime = localData.lastQuestRefreshTime;

            // The earlier install time is kept.
            merged.timeOfInstall = remoteData.timeOfInstall < localData.timeOfInstall ? remoteData.timeOfInstall : localData.timeOfInstall;

            // The view time and the count of views today move together and come from the copy with
            // the later view time; local wins a tie.
            if (remoteData.rvLastViewTime > localData.rvLastViewTime)
            {
                merged.rvLastViewTime = remoteData.rvLastViewTime;
                merged.rvViewsToday = remoteData.rvViewsToday;
            }
            else
            {
                merged.rvLastViewTime = localData.rvLastViewTime;
                merged.rvViewsToday = localData.rvViewsToday;
            }

            if (remoteData.rvLastViewTimeCollection > localData.rvLastViewTimeCollection)
            {
                merged.rvLastViewTimeCollection = remoteData.rvLastViewTimeCollection;
                merged.rvCollectionViews = remoteData.rvCollectionViews;
            }
            else
            {
                merged.rvLastViewTimeCollection = localData.rvLastViewTimeCollection;
                // When both timestamps are equal, the larger view count is kept. The lines below
                // then set the timestamp again to the same later value, so the result does not
                // change.
                merged.rvCollectionViews = remoteData.rvLastViewTimeCollection == localData.rvLastViewTimeCollection ? Mathf.Max(remoteData.rvCollectionViews, localData.rvCollectionViews) : localData.rvCollectionViews;
            }
            merged.rvLastViewTimeCollection = localData.rvLastViewTimeCollection;
            if (remoteData.rvLastViewTimeCollection > localData.rvLastViewTimeCollection)
            {
                merged.rvLastViewTimeCollection = remoteData.rvLastViewTimeCollection;
            }

            // AddLocalSwrveID adds this device's id to localData's own list, which changes the
            // input. The merged list is then the distinct union of both copies.
            merged.swrveIds = new List<string>();
            AddLocalSwrveID(localData);

            if (localData.swrveIds != null) merged.swrveIds.AddRangeDistinct(localData.swrveIds);
            if (remoteData.swrveIds != null) merged.swrveIds.AddRangeDistinct(remoteData.swrveIds);

            //Merging distinct iap history in ascending order of date of transaction
            List<IapPurchaseInfo> localList = localData.iapPurchaseHistory;
            // Remote purchases are appended to the local list object itself, and that same list
            // becomes the merged history, so the input is changed in place. Entries count as
            // duplicates when their dates format to the same string.
            List<IapPurchaseInfo> remoteList = remoteData.iapPurchaseHistory;
            for (int i = 0; i < remoteList.Count; i++)
            {
                var existingRecord = localList.Find(t => t.date.ToString() == remoteList[i].date.ToString());
                if (existingRecord == null)
                {
                    localList.Add(remoteList[i]);
                }
            }
            merged.iapPurchaseHistory = localList;

            // This follows the copy with the higher highest infinity level; remote wins a tie.
            merged.infinityLevelsPlayed = localData.highestInfinityLevelCompleted <= remoteData.highestInfinityLevelCompleted ? remoteData.infinityLevelsPlayed : localData.infinityLevelsPlayed;
            merged.highestInfinityLevelCompleted = Mathf.Max(localData.highestInfinityLevelCompleted, remoteData.highestInfinityLevelCompleted);
            // Unlocked NPCs are united without duplicates, local first.
            merged.unlockedNPCs = new List<string>();
            if (localData.unlockedNPCs != null) merged.unlockedNPCs.AddRangeDistinct(localData.unlockedNPCs);
            if (remoteData.unlockedNPCs != null)
            {
                foreach (string unlockedNPC in remoteData.unlockedNPCs)
                {
                    merged.unlockedNPCs.AddDistinct(unlockedNPC);
                }
            }

            // Challenge progress is combined only when both copies are on the same challenge.
            // Otherwise local is kept whole, and activeChallengeId is then set from local below.
            if (localData.activeChallengeId == remoteData.activeChallengeId)
            {
                merged.challengeProgress = Mathf.Max(localData.challengeProgress, remoteData.challengeProgress);
                merged.challengeRewardCollected = localData.challengeRewardCollected || remoteData.challengeRewardCollected;
            }
            else
            {
                merged.challengeProgress = localData.challengeProgress;
                merged.challengeRewardCollected = localData.challengeRewardCollected;
            }

            // Crowns take the larger value whether or not the challenge matches.
            merged.challengeCrownsAcquired = Mathf.Max(localData.challengeCrownsAcquired, remoteData.challengeCrownsAcquired);
            // The timed quest's identity, time and extensions come from local, as the seasonal
            // event's do; progress is maxed only when both copies name the same quest.
            merged.activePapaQuestId = localData.activePapaQuestId;
            merged.activePapaQuestCohort = localData.activePapaQuestCohort;
            merged.activePapaQuestCohortName = localData.activePapaQuestCohortName;
            merged.activePapaQuestExpiration = localData.activePapaQuestExpiration;
            merged.activePapaQuestPlannedReward = localData.activePapaQuestPlannedReward;
            merged.activePapaQuestExtentions = localData.activePapaQuestExtentions;
            bool isSamePapaQuest = localData.activePapaQuestId == remoteData.activePapaQuestId;
            merged.activePapaQuestProgress = isSamePapaQuest ? Mathf.Max(localData.activePapaQuestProgress, remoteData.activePapaQuestProgress) : localData.activePapaQuestProgress;
            merged.activePapaQuestSeenProgress = isSamePapaQuest ? Mathf.Max(localData.activePapaQuestSeenProgress, remoteData.activePapaQuestSeenProgress) : localData.activePapaQuestSeenProgress;
            // && binds tighter than ||, so the remote flag counts only when both copies are on the
            // same quest.
            merged.activePapaQuestPlayerHasSeen = localData.activePapaQuestPlayerHasSeen || isSamePapaQuest && remoteData.activePapaQuestPlayerHasSeen;
            merged.activePapaQuestPaidToWin = localData.activePapaQuestPaidToWin || isSamePapaQuest && remoteData.activePapaQuestPaidToWin;
            merged.papaQuestFirstQuestPlayed = localData.papaQuestFirstQuestPlayed || remoteData.papaQuestFirstQuestPlayed;
            merged.papaQuestFtueSeen = localData.papaQuestFtueSeen || remoteData.papaQuestFtueSeen;
            merged.activeSeasonalEventId = localData.activeSeasonalEventId;
            merged.activeSeasonalEventCohort = localData.activeSeasonalEventCohort;
            merged.activeSeasonalEventCohortName = localData.activeSeasonalEventCohortName;

            // For the same seasonal event, progress is maxed, flags are ORed and the earlier start
            // time is kept. For a different event, all values come from local.
            if (localData.activeSeasonalEventId == remoteData.activeSeasonalEventId) {
                merged.activeSeasonalEventProgress = Mathf.Max(localData.activeSeasonalEventProgress, remoteData.activeSeasonalEventProgress);
                merged.activeSeasonalEventSeenProgress = Mathf.Max(localData.activeSeasonalEventSeenProgress, remoteData.activeSeasonalEventSeenProgress);
                merged.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen || remoteData.activeSeasonalEventPlayerHasSeen;
                merged.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin || remoteData.activeSeasonalEventPaidToWin;
                merged.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime < remoteData.activeSeasonalEventPlayerStartTime ? localData.activeSeasonalEventPlayerStartTime : remoteData.activeSeasonalEventPlayerStartTime;
            }
            else {
                merged.activeSeasonalEventProgress = localData.activeSeasonalEventProgress;
                merged.activeSeasonalEventSeenProgress = localData.activeSeasonalEventSeenProgress;
                merged.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen;
                merged.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin;
                merged.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime;
            }

            // The events played are united, with local order first.
            merged.seasonalEventsPlayed = new List<string>();
            if (localData.seasonalEventsPlayed != null) merged.seasonalEventsPlayed.AddRange(localData.seasonalEventsPlayed);
            if (remoteData.seasonalEventsPlayed != null)
            {
                foreach (string seasonalEvent in remoteData.seasonalEventsPlayed)
                {
                    if (!merged.seasonalEventsPlayed.Contains(seasonalEvent)) merged.seasonalEventsPlayed.Add(seasonalEvent);
                }
            }
            // The language comes from the current localization setting, not from either copy.
            merged.playerLanguage = Localization.GetLanguage();

            // For the same minimap event, progress and last outcome come from the copy with the
            // later outcome date; remote wins ties. Popup and reward flags are ORed, and the earlier
            // start time is kept. A different event keeps the local copy's values.
            if (localData.activeMinimapEventId == remoteData.activeMinimapEventId)
            {
                merged.activeMinimapEventStartTime = localData.activeMinimapEventStartTime < remoteData.activeMinimapEventStartTime ? localData.activeMinimapEventStartTime : remoteData.activeMinimapEventStartTime;
                if (localData.activeMinimapLastLevelOutcomeDate > remoteData.activeMinimapLastLevelOutcomeDate)
                {
                    merged.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                    merged.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                }
                else {
                    merged.activeMinimapEventProgress = remoteData.activeMinimapEventProgress;
                    merged.activeMinimapEventLastLevelOutcome = remoteData.activeMinimapEventLastLevelOutcome;
                }
                merged.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown || remoteData.activeMinimapEventFTUEPopupShown;
                merged.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown || remoteData.activeMinimapEventIntroAnimShown;
                merged.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown || remoteData.activeMinimapEventTimeOutPopupShown;
                merged.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven || remoteData.activeMinimapEventRewardsGiven;
            }
            else
            {
                merged.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                merged.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown;
                merged.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown;
                merged.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown;
                merged.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                merged.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven;
                merged.activeMinimapEventStartTime = localData.activeMinimapEventStartTime;
            }

            // These ids are assigned after the branches above and always come from local, so they
            // stay consistent with the local-only values chosen when the ids differ.
            merged.activeMinimapEventId = localData.activeMinimapEventId;
            merged.activeChallengeId = localData.activeChallengeId;

            merged.minimapEventsPlayed = new List<string>();
            if (localData.minimapEventsPlayed != null) merged.minimapEventsPlayed.AddRange(localData.minimapEventsPlayed);
            if (remoteData.minimapEventsPlayed != null)
            {
                foreach (string minimapEvent in remoteData.minimapEventsPlayed)
                {
                    if (!merged.minimapEventsPlayed.Contains(minimapEvent)) merged.minimapEventsPlayed.Add(minimapEvent);
                }
            }

            // Infinity level info and the all-levels popup flag come from local only.
            merged.currentInfinityLevelInfo = localData.currentInfinityLevelInfo;

            merged.allLevelsCompletedPopupShown = localData.allLevelsCompletedPopupShown;

            // Plain AddRange keeps any duplicates already inside the local list; only remote items
            // are checked against the list.
            merged.lannodexSeenInventory = new List<string>();
            if (localData.lannodexSeenInventory != null) merged.lannodexSeenInventory.AddRange(localData.lannodexSeenInventory);
            if (remoteData.lannodexSeenInventory != null)
            {
                foreach (string id in remoteData.lannodexSeenInventory)
                {
                    if (!merged.lannodexSeenInventory.Contains(id)) merged.lannodexSeenInventory.Add(id);
                }
            }

            // Unlike the lists next to it, this one also drops duplicates already inside the local
            // list.
            merged.decorationsSeenInventory = new List<string>();
            if (localData.decorationsSeenInventory != null) merged.decorationsSeenInventory.AddRangeDistinct(localData.decorationsSeenInventory);
            if (remoteData.decorationsSeenInventory != null)
            {
                foreach (string id in remoteData.decorationsSeenInventory)
                {
                    if (!merged.decorationsSeenInventory.Contains(id)) merged.decorationsSeenInventory.AddDistinct(id);
                }
            }

            merged.locationsSeenInventory = new List<string>();
            if (localData.locationsSeenInventory != null) merged.locationsSeenInventory.AddRange(localData.locationsSeenInventory);
            if (remoteData.locationsSeenInventory != null)
            {
                foreach (string id in remoteData.locationsSeenInventory)
                {
                    if (!merged.locationsSeenInventory.Contains(id)) merged.locationsSeenInventory.Add(id);
                }
            }

            merged.locationsSeenFirstTimeInventory = new List<string>();
            if (localData.locationsSeenFirstTimeInventory != null) merged.locationsSeenFirstTimeInventory.AddRange(localData.locationsSeenFirstTimeInventory);
            if (remoteData.locationsSeenFirstTimeInventory != null)
            {
                foreach (string id in remoteData.locationsSeenFirstTimeInventory)
                {
                    if (!merged.locationsSeenFirstTimeInventory.Contains(id)) merged.locationsSeenFirstTimeInventory.Add(id);
                }
            }

            // This union must be built before the placemat merge at the end, which uses it to
            // decide which NPC locations remain valid.
            merged.UnlockedCollectionLocations = new List<string>();
            if (localData.UnlockedCollectionLocations != null) merged.UnlockedCollectionLocations.AddRange(localData.UnlockedCollectionLocations);
            if (remoteData.UnlockedCollectionLocations != null)
            {
                foreach (string id in remoteData.UnlockedCollectionLocations)
                {
                    if (!merged.UnlockedCollectionLocations.Contains(id)) merged.UnlockedCollectionLocations.Add(id);
                }
            }

            merged.CurrentCollectionLocationId = localData.CurrentCollectionLocationId;


            // The later timestamp picks the event and its stamp together; remote wins a tie.
            if (localData.unlimitedHeartsEventTimeStamp > remoteData.unlimitedHeartsEventTimeStamp)
            {
                merged.unlimitedHeartsEventTimeStamp = localData.unlimitedHeartsEventTimeStamp;
                merged.currentUnlimitedHeartsEvent = localData.currentUnlimitedHeartsEvent;
            }
            else
            {
                merged.unlimitedHeartsEventTimeStamp = remoteData.unlimitedHeartsEventTimeStamp;
                merged.currentUnlimitedHeartsEvent = remoteData.currentUnlimitedHeartsEvent;
            }

            // Streak state comes from local only.
            merged.currentStreakEventId = localData.currentStreakEventId;
            merged.currentStreakProgress = localData.currentStreakProgress;
            merged.userViewedStreakProgress = localData.userViewedStreakProgress;

            // If only one copy has a sale, that copy's sale is kept. If both have the same
            // location, the earlier end time is kept. If they differ, the sale ending later wins,
            // and local wins a tie. With no sale on either copy, the default values stay.
            if (string.IsNullOrEmpty(localData.NewLocationIdForSale) && !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                merged.NewLocationIdForSale = remoteData.NewLocationIdForSale;
                merged.NewLocationSaleEndTime = remoteData.NewLocationSaleEndTime;
            }
            else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) && string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                merged.NewLocationIdForSale = localData.NewLocationIdForSale;
                merged.NewLocationSaleEndTime = localData.NewLocationSaleEndTime;
            }
            else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) && !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                var localEndTime = localData.NewLocationSaleEndTime;
                var remoteEndTime = remoteData.NewLocationSaleEndTime;
                if (localData.NewLocationIdForSale == remoteData.NewLocationIdForSale)
                {
                    // This keeps the earlier end time. For example, local 10:00 and remote 09:00
                    // give 09:00.
                    var commonEndTime = localEndTime >= remoteEndTime ? remoteEndTime : localEndTime;
                    merged.NewLocationIdForSale = localData.NewLocationIdForSale;
                    merged.NewLocationSaleEndTime = commonEndTime;
                }
                else
                {
                    var useLocal = localEndTime >= remoteEndTime;
                    merged.NewLocationIdForSale = useLocal ? localData.NewLocationIdForSale : remoteData.NewLocationIdForSale;
                    merged.NewLocationSaleEndTime = useLocal ? localEndTime : remoteEndTime;
                }
            }

            // Pinned quest state comes from local only, while the list of pinned quests played is
            // united below.
            merged.currentPinnedQuestId = localData.currentPinnedQuestId;
            merged.hasSeenNewPinnedQuest = localData.hasSeenNewPinnedQuest;
            merged.userViewedPinnedQuestProgress = localData.userViewedPinnedQuestProgress;

            merged.pinnedQuestsPlayed = new List<string>();
            if (localData.pinnedQuestsPlayed != null) merged.pinnedQuestsPlayed.AddRange(localData.pinnedQuestsPlayed);
            if (remoteData.pinnedQuestsPlayed != null)
            {
                foreach (string pinnedQuestPlayed in remoteData.pinnedQuestsPlayed)
                {
                    if (!merged.pinnedQuestsPlayed.Contains(pinnedQuestPlayed)) merged.pinnedQuestsPlayed.Add(pinnedQuestPlayed);
                }
            }

            // The merged unlocked locations are passed in, so an NPC in a location unlocked on
            // either copy keeps its place instead of going to inventory.
            merged.placematPositions = MergePlacematPositions(localData.placematPositions, remoteData.placematPositions, merged.UnlockedCollectionLocations);

            return merged;
        }

        /// <summary>
        /// Changes the save passed in: it creates the swrveIds list if needed and adds "android:"
        /// plus the SDK's current UserId if that entry is absent.
        /// </summary>
        private void AddLocalSwrveID(LannodexPlayerData _playerData)
        {
            if (_playerData.swrveIds == null) _playerData.swrveIds = new List<string>();
            var androidSwrveId = $"android:{SwrveComponent.Instance.SDK.UserId}";

            if (!_playerData.swrveIds.Contains(androidSwrveId))
            {
                _playerData.swrveIds.Add(androidSwrveId);
            }
        }

        /// <summary>
        /// Builds one placemat list keyed by uniqueNpcId, from local entries first and then remote
        /// ones. Both input arrays are repaired in place along the way: missing ids and locations
        /// are filled, locations not unlocked become "INVENTORY", and placed decorations get
        /// suffixed ids. GoldBox entries and empty ids are dropped.
        /// </summary>
        private PlacematPlayerData MergePlacematPositions(PlacematPlayerData localPlacematPositions, PlacematPlayerData remotePlacematPositions, List<string> unlockedLocations)
        {
            // When local is null, this is true only if remote is null too. Otherwise it is true
            // when remote is null or local has at least as many entries. When true, a remote npc
            // already taken from local is skipped, so local's entry stays. For example, local 5
            // and remote 3 keep local; local 2 and remote 4 let remote overwrite.
            var preferRemote = localPlacematPositions.npcs == null ? remotePlacematPositions.npcs == null : remotePlacematPositions.npcs == null || localPlacematPositions.npcs.Length >= remotePlacematPositions.npcs.Length;

            var placematsAreTheSameLength = false;
            if (localPlacematPositions.npcs != null && remotePlacematPositions.npcs != null) placematsAreTheSameLength = localPlacematPositions.npcs.Length == remotePlacematPositions.npcs.Length;

            var dictionary = new Dictionary<string, NpcPlacematData>();
            if (localPlacematPositions.npcs != null) {
                for (var i = 0; i < localPlacematPositions.npcs.Length; i++) {
                    // Entries without a uniqueNpcId fall back to npcId, so older saves still get a
                    // key.
                    if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].uniqueNpcId)) localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].npcId;

                    string npcId = localPlacematPositions.npcs[i].uniqueNpcId;
                    // An empty location defaults to the village, and any location missing from the
                    // unlocked list sends the NPC to "INVENTORY".
                    if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].location)) localPlacematPositions.npcs[i].location = "villageLocation";
                    if (!unlockedLocations.Contains(localPlacematPositions.npcs[i].location)) localPlacematPositions.npcs[i].location = "INVENTORY";

                    if (string.IsNullOrEmpty(npcId))
                    {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                        continue;
                    }

                    //Fix for Same InventoryID issue under same location. HOTFIXED with unique Guid Id For Decoration


                    if (localPlacematPositions.npcs[i].npcId == npcId && localPlacematPositions.npcs[i].location != "INVENTORY" && MivilinDatabase.Instance.GetNpcType(npcId) == NpcType.DECORATION
                    ) {
                        // A placed decoration whose unique id still equals its npcId gets 10
                        // characters of a new Guid appended. The dictionary key stays npcId,
                        // captured above, while the stored entry carries the new id.
                        localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].uniqueNpcId + Guid.NewGuid().ToString().Substring(0, 10);
                    }


                    // Within local, the first entry for a key wins and later duplicates are
                    // skipped.
                    if (dictionary.ContainsKey(npcId))
                    {
                        LogIt.Error(this, "Encountered duplicate npcIds.");
                        continue;
                    }

                    // GoldBox ids are logged and left out of the merged placemat.
                    if (npcId.Contains("GoldBox"))
                    {
                        LogIt.Warn(this,
                            "Its a goldbox, so ignore it. It does not need to be in player placemat positions anymore.");
                    }
                    else {
                        dictionary[npcId] = localPlacematPositions.npcs[i];
                    }
                }
            }

            // Remote entries get the same repairs as local ones.
            if (remotePlacematPositions.npcs != null) {
                for (var j = 0; j < remotePlacematPositions.npcs.Length; j++) {
                    if (string.IsNullOrEmpty(remotePlacematPositions.npcs[j].uniqueNpcId)) remotePlacematPositions.npcs[j].uniqueNpcId = remotePlacematPositions.npcs[j].npcId;

                    string npcId = remotePlacematPositions.npcs[j].uniqueNpcId;
                    if (string.IsNullOrEmpty(remotePlacematPositions.npcs[j].location)) remotePlacematPositions.npcs[j].location = "villageLocation";
                    if (!unlockedLocations.Contains(remotePlacematPositions.npcs[j].location)) remotePlacematPositions.npcs[j].location = "INVENTORY";

                    if (string.IsNullOrEmpty(npcId))
                    {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                        continue;
                    }

                    //Fix for Same InventoryID issue under same location. HOTFIXED with unique Guid Id For Decoration
                    if (remotePlacematPositions.npcs[j].npcId == npcId && remotePlacematPositions.npcs[j].location != "INVENTORY" && MivilinDatabase.Instance.GetNpcType(npcId) == NpcType.DECORATION
                    )
                    {
                        remotePlacematPositions.npcs[j].uniqueNpcId = remotePlacematPositions.npcs[j].uniqueNpcId + Guid.NewGuid().ToString().Substring(0, 10);
                    }

                    // Unlike the local loop, GoldBox is checked before the duplicate test, and the
                    // entry is skipped outright.
                    if (npcId.Contains("GoldBox"))
                    {
                        LogIt.Warn(this, "Its a goldbox, so ignore it. It does not need to be in player placemat positions anymore.");
                        continue;
                    }

                    // Reached for a remote npc already taken from local only when preferRemote is
                    // false; the remote entry then overwrites the local one below.
                    if (preferRemote && dictionary.ContainsKey(npcId)) continue;

                    // The same-length case copies location, tile and mat position from the local
                    // entry at the same index j when it is the same npc, as both arrays are
                    // usually in the same order. It relies on j being valid in the local array,
                    // which holds only because the lengths match.
                    if (placematsAreTheSameLength && localPlacematPositions.npcs[j].npcId == remotePlacematPositions.npcs[j].npcId)
                    {
                        remotePlacematPositions.npcs[j].location = localPlacematPositions.npcs[j].location;
                        remotePlacematPositions.npcs[j].tilePosition = localPlacematPositions.npcs[j].tilePosition;
                        remotePlacematPositions.npcs[j].matPosition = localPlacematPositions.npcs[j].matPosition;
                    }

                    // This adds a new remote npc, or replaces the local entry when preferRemote is
                    // false.
                    dictionary[npcId] = remotePlacematPositions.npcs[j];
                }
            }

            // TileSpacesHaveBeenAssigned is ORed, so once either copy has assigned tile spaces,
            // the merged copy has too.
            return new PlacematPlayerData {
                npcs = dictionary.Values.ToArray(),
                TileSpacesHaveBeenAssigned = localPlacematPositions.TileSpacesHaveBeenAssigned || remotePlacematPositions.TileSpacesHaveBeenAssigned
            };
        }

        /// <summary>
        /// Goes through the static LannodexDynamoDB.Instance, not the cached Dynamo property. The
        /// sync calls this without a callback, so it does not wait for the delete or see its
        /// result.
        /// </summary>
        public void DeletePlayerDataFromServer(string playerId, Action<bool> callback = null)
        {
            LannodexDynamoDB.Instance.DeletePlayerById(callback, playerId);
        }
    }
}
