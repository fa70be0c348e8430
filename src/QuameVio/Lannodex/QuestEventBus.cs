using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Carries what the player does to the daily quests that count it.
    /// </summary>
    public static class QuestEventBus
    {
        public enum EventType
        {
            SOCIAL_FACEBOOK_CONNECT_QUEST_SUCCESSFUL = 1000,
            GAMEPLAY_BUBBLES_POPPED = 1001,
            DECORATION_PLACED = 2000
        }

        /// <summary>(type, amount, data) for every published event.</summary>
        public static event Action<EventType, int, object> EventPublished;

        public static void Publish(EventType type, int amount, object data)
        {
            if (EventPublished != null)
            {
                EventPublished(type, amount, data);
            }
        }

        public static void Publish(int type, int amount)
        {
            Publish((EventType)type, amount, null);
        }

        /// <summary>A decoration moved onto the placemat counts as one placed.</summary>
        public static void Publish(QuestsPublisherClasses publisher, QuestsSubSections section, object data)
        {
            Publish(EventType.DECORATION_PLACED, 1, data);
        }
    }
}
