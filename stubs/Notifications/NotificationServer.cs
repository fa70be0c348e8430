// Stand-in for the push-notification server that tells friends what the player did: it logs each
// notification it is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Notifications
{
    public static class NotificationServer
    {
        public static void Send(string type, IList<string> recipientIds, string text)
        {
            Debug.Log("[NotificationServer] " + type + " to " + (recipientIds == null ? "friends" : string.Join(",", recipientIds)) + ": " + text);
        }
    }
}
