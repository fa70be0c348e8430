/*
 * Turns each game event into a named event with a string payload and hands it to the Swrve SDK
 * through Send. SetUserAge and SetUserLevel instead update user properties. Most event names are a
 * fixed prefix plus an enum value in lower case, so Chest_Event with DAILY_GIFT sends
 * "chest.daily_gift". In several payloads null texts are replaced with empty strings.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.IAPService;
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
            // The booleans go through ToString, so the SDK receives "True" or "False".
            SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>
            {
                { "coppa_13_or_over", CoppaCompliance.ThirteenOrOver.ToString() },
                { "gdpr_minor", GDPRCompliance.IsMinor.ToString() }
            });
        }

        public static void PapasQuest_Event(PapasQuestEffector effector, Quest quest)
        {
            // quest is dereferenced for its id and progress, so it must not be null here, unlike
            // in Quest_Event.
            Send("papas_quest." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "quest_id", quest.questData.id },
                { "progress", quest.progress.ToString() }
            });
        }
    
        public static void PinnedQuest_Event(PinnedQuestEffector effector, PinnedQuestData quest, int progress)
        {
            Send("pinned_quest." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "quest_id", quest.Id },
                { "progress", progress.ToString() }
            });
        }

        public static void Quest_Event(QuestEffector effector, ActivePapaQuest quest, string details)
        {
            // A null quest is still reported, with an empty id and progress "0".
            Send("quest." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "quest_id", quest == null ? string.Empty : quest.papaQuestId },
                { "progress", quest == null ? "0" : quest.progress.ToString() },
                { "details", details ?? string.Empty }
            });
        }

        public static void Minimap_Event(MinimapEffector effector)
        {
            Send("minimap." + effector.ToString().ToLowerInvariant());
        }

        /// <summary>A chest opened: its sequence, its kind, the boosters in it and the character.</summary>
        public static void Chest_Event(RewardSequenceType sequenceType, ChestType chestType, Dictionary<BoosterType, int> rewards, string npcId)
        {
            // The payload starts with the chest kind and character; npcId null becomes an empty
            // string.
            var payload = new Dictionary<string, string> { { "chest", chestType.ToString() }, { "npc", npcId ?? string.Empty } };
            foreach (KeyValuePair<BoosterType, int> reward in rewards)
            {
                // Each booster type becomes its own key holding its count as text, so a reward of
                // three of one booster adds that booster's name mapped to "3". The indexer
                // overwrites, so a key never appears twice.
                payload[reward.Key.ToString()] = reward.Value.ToString();
            }
            Send("chest." + sequenceType.ToString().ToLowerInvariant(), payload);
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
    
        public static void Custom_Event(string eventName, Dictionary<string, object> payload)
        {
            // Every value is converted with the invariant culture, so 1.5f is sent as "1.5" on any
            // device, and a null value becomes an empty string. The payload itself must not be
            // null, since ToDictionary is called on it.
            Send(eventName, payload.ToDictionary(p => p.Key, p => System.Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static void SetUserLevel(int levelNumber)
        {
            SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string> { { "level", levelNumber.ToString() } });
        }

        /// <summary>Something bought with coins: what, for how much, and the balance after (-1: not given).</summary>
        public static void VirtualPurchase_Event(string item, int cost, int balance = -1)
        {
            // The default balance of -1 is sent as "-1".
            Send("virtual_purchase", new Dictionary<string, string>
            {
                { "item", item },
                { "cost", cost.ToString() },
                { "balance", balance.ToString() }
            });
        }

        public static void Tutorial_Event(string tutorial)
        {
            // The tutorial name is appended as given and is not lowered, unlike the enum-based
            // names.
            Send("tutorial." + tutorial);
        }

        public static void Lives_Event(LifeEffector effector)
        {
            Send("lives." + effector.ToString().ToLowerInvariant());
        }

        public static void Streak_Event(StreakEffector effector, string eventId, List<BoosterType> boosters, int progress = 0)
        {
            // Boosters are joined by their enum names with commas, so two boosters give "A,B", and
            // a null list gives an empty string.
            Send("streak." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "event_id", eventId },
                { "boosters", boosters == null ? string.Empty : string.Join(",", boosters) },
                { "progress", progress.ToString() }
            });
        }

        public static void Store_Event(StoreEffectorEnum effector, string iapId = null, int coins = 0)
        {
            // A null iapId is sent as an empty string, and coins defaults to "0".
            Send("store." + effector.ToString().ToLowerInvariant(), new Dictionary<string, string>
            {
                { "iap_id", iapId ?? string.Empty },
                { "coins", coins.ToString() }
            });
        }
    }
}
