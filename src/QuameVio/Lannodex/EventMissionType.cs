namespace QuameVio.Lannodex
{
    /// <summary>What a seasonal event counts.</summary>
    public enum EventMissionType
    {
        PopBubbles,
        UseSuper,
        WinLevels
    }
}
