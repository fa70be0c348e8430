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
