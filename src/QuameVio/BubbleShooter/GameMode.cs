namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// What a level asks: clear every bubble, collect the items the bubbles hold, or beat a boss
    /// (alone, or with items to collect as well).
    /// </summary>
    public enum GameMode
    {
        PopBubbles,
        RescueMivilin,
        BossOnly,
        BossWithNpc
    }
}
