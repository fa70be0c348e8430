using System;
using System.Collections.Generic;

namespace Sony
{
    /// <summary>
    /// In-app marketing messages: a trigger asks the marketing SDK for the message it holds for it,
    /// and the caller hears whether one was shown.
    /// </summary>
    public static class IAM
    {
        /// <summary>Asks for the message of a trigger, with the payload and where it was asked from.</summary>
        public static void Request(string trigger, Dictionary<string, string> payload = null, Action<bool> shownCallback = null, string source = null)
        {
            var eventPayload = payload == null ? new Dictionary<string, string>() : new Dictionary<string, string>(payload);
            if (source != null)
            {
                eventPayload["source"] = source;
            }
            SwrveComponent.Instance.SDK.NamedEvent(trigger, eventPayload);
            SwrveBaseMessage message = SwrveComponent.Instance.SDK.GetBaseMessage(trigger);
            if (message != null)
            {
                LogIt.Log(nameof(IAM), "Showed " + message.Name + " for " + trigger);
            }
            shownCallback?.Invoke(message != null);
        }
    }
}
