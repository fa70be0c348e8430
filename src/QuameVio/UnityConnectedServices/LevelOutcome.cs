namespace QuameVio.UnityConnectedServices
{
    /// <summary>How a level ended, as level analytics reports it.</summary>
    public enum LevelOutcome
    {
        WON,
        LOST,
        QUITTED
    }
}
