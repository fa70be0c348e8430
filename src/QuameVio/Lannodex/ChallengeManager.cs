using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The endless challenges: the one running by the UTC clock comes from the CDN's
    /// ChallengeDatabase.json once downloaded, else from the one in Resources (none).
    /// </summary>
    public class ChallengeManager
    {
        public const string DatabaseFileName = "ChallengeDatabase.json";

        public static bool challengeIsInProgress
        {
            get { return GetCurrentChallengeState() != null; }
        }

        /// <summary>The player played a challenge that has ended and has not collected its reward.</summary>
        public static bool ShouldRewardPlayerIfChallengeComplete()
        {
            LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
            ActiveChallengeData current = GetCurrentChallengeState();
            return !string.IsNullOrEmpty(playerData.activeChallengeId) && !playerData.challengeRewardCollected &&
                   (current == null || current.challengeId != playerData.activeChallengeId);
        }

        /// <summary>A won endless level adds one to the player's score on the board of the running challenge.</summary>
        public static void RecordInfinityLevelWon()
        {
            ActiveChallengeData current = GetCurrentChallengeState();
            if (current == null)
            {
                return;
            }
            LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
            if (playerData.activeChallengeId != current.challengeId)
            {
                playerData.activeChallengeId = current.challengeId;
                playerData.challengeProgress = 0;
                playerData.challengeRewardCollected = false;
            }
            playerData.challengeProgress++;
            LannodexDynamoDB.Instance.SetChallengeScoreForPlayer(current.challengeId, playerData.playerId, playerData.playerId, playerData.facebookId, playerData.challengeProgress, null);
        }

        /// <summary>The player's place on a challenge's board, from 1; 0 when not on it.</summary>
        public static int GetRank(List<ChallengeScore> scores, string playerId)
        {
            return scores.FindIndex(s => s.playerId == playerId) + 1;
        }

        /// <summary>The challenge running now, or null when none is.</summary>
        public static ActiveChallengeData GetCurrentChallengeState()
        {
            string downloaded = DownloadManager.Instance.GetLocalPath(DatabaseFileName);
            TextAsset database = downloaded != null ? null : Resources.Load<TextAsset>("ChallengeDatabase");
            // The downloaded file is encrypted, as every downloaded database is; the Resources copy is plain.
            string json = downloaded != null ? Encryption.Decrypt(File.ReadAllText(downloaded)) : database == null ? null : database.text;
            DateTime now = ServerTime.GetCurrentServerDateTime();
            ChallengeData current = json == null
                ? null
                : JsonConvert.DeserializeObject<List<ChallengeData>>(json).Find(c => c.parsedStartTime <= now && now < c.parsedEndTime);
            ActiveChallengeData.challengeData = current;
            return current == null ? null : new ActiveChallengeData { challengeId = current.ID };
        }
    }
}
