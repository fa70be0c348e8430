using System;
using UnityEngine;

namespace Sony
{
    /// <summary>
    /// Which placements offer rewarded videos, from which level, how many a day and how far apart
    /// (minutes). They come from Resources/AdDisplayRules.json and are handed to Advertising when
    /// the game starts.
    /// </summary>
    [Serializable]
    public class AdDisplayRules
    {
        public bool allowIngameBooster;
        public bool allowOutOfHearts;
        public bool allowPrelevelBooster;
        public bool allowSecondChance;
        public bool allowCollectionCoins;
        public bool useInGameBanners;
        public int minimumLevel;
        public int sharedViewsPerDay;
        public int sharedTimer;
        public int collectionMaxViews;
        public int collectionTimer;
        public bool collectionResetsAtMidnight;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void StartAdvertising()
        {
            var advertising = QuameVio.PersistentObject.Create<AdService>("Advertising").gameObject.AddComponent<Advertising>();
            advertising.Init();
            TextAsset rules = Resources.Load<TextAsset>("AdDisplayRules");
            Advertising.SetDisplayRules(rules == null ? new AdDisplayRules() : JsonUtility.FromJson<AdDisplayRules>(rules.text));
        }
    }
}
