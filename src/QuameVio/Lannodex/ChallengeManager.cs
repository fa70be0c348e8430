using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The endless challenges: the one running by the UTC clock comes from Resources/ChallengeDatabase.json.
    /// </summary>
    public class ChallengeManager
    {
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

        /// <summary>The challenge running now, or null when none is.</summary>
        public static ActiveChallengeData GetCurrentChallengeState()
        {
            TextAsset database = Resources.Load<TextAsset>("ChallengeDatabase");
            DateTime now = ServerTime.GetCurrentServerDateTime();
            ChallengeData current = database == null
                ? null
                : JsonConvert.DeserializeObject<List<ChallengeData>>(database.text).Find(c => c.parsedStartTime <= now && now < c.parsedEndTime);
            ActiveChallengeData.challengeData = current;
            return current == null ? null : new ActiveChallengeData { challengeId = current.ID };
        }
    }
}
