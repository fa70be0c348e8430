using System;
using QuameVio.Lannodex;
using UnityEngine;

namespace Sony
{
    /// <summary>
    /// A link the game was opened with is saved (PlayerPrefs "SavedDeeplink") until the collection
    /// can act on it: "coinstore" opens the coin store.
    /// </summary>
    public static class Deeplinks
    {
        private const string SavedDeeplinkKey = "SavedDeeplink";

        /// <summary>Acts on the saved link, if any (the coin store is opened), then calls back.</summary>
        public static void ProcessSavedDeeplink(Action onDone)
        {
            string deeplink = PlayerPrefs.GetString(SavedDeeplinkKey, string.Empty);
            PlayerPrefs.DeleteKey(SavedDeeplinkKey);
            if (deeplink == "coinstore")
            {
                new CoinStoreFlowController().StartFlow(Resources.Load<IconDatabase>(nameof(IconDatabase)));
            }
            else if (deeplink.Length > 0)
            {
                LogIt.Warn("Deeplinks", "Unknown deeplink " + deeplink);
            }
            onDone();
        }
    }
}
