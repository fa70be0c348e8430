using System.Collections.Generic;

/// <summary>Tells the player's friends, through the notification server, what the player did.</summary>
public class TransactionalManager
{
    public enum NotificationType
    {
        MivilinUnlocked,
        SendHeartUser,
        HeartSent
    }

    public static readonly TransactionalManager instance = new TransactionalManager();

    /// <summary>To these friends, or to all when none are named.</summary>
    public void SendNotifications(NotificationType type, List<string> recipientIds, string text = null)
    {
        Notifications.NotificationServer.Send(type.ToString(), recipientIds, text);
    }
}
