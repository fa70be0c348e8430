using System.Collections.Generic;
using QuameVio.Lannodex;

namespace Sony
{
    /// <summary>
    /// The game's analytics events, sent to the analytics SDK.
    /// </summary>
    public static class Analytics
    {
        private static void Send(string name, Dictionary<string, string> payload = null)
        {
            SwrveComponent.Instance.SDK.NamedEvent(name, payload);
        }

        public static void Funnel_event(FunnelEvents funnelEvent)
        {
            Send("funnel." + funnelEvent.ToString().ToLowerInvariant());
        }

        public static void Basic_Event(string eventName)
        {
            Send(eventName);
        }

        public static void BeginTrackLoadTime(LoadTimeTrackType trackType)
        {
            Send("loadtime.begin." + trackType.ToString().ToLowerInvariant());
        }

        /// <summary>The age the player gave, as a user property.</summary>
        public static void SetUserAge()
        {
            SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>
            {
                { "coppa_13_or_over", CoppaCompliance.ThirteenOrOver.ToString() },
                { "gdpr_minor", GDPRCompliance.IsMinor.ToString() }
            });
        }

        public static void PapasQuest_Event(PapasQuestEffector effector, Quest quest)
        {
            Send("papas_quest." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "quest_id", quest.questData.id },
                { "progress", quest.progress.ToString() }
            });
        }
    
        /// <summary>A change of coins: why, how many (negative when spent), and what for.</summary>
        public static void Coins_Event(CoinEffector effector, int amount, string details)
        {
            Send("coins." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "amount", amount.ToString() },
                { "details", details ?? string.Empty }
            });
        }
    }
}
