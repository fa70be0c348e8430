namespace QuameVio.Lannodex
{
    /// <summary>What happened to the pinned quest, for analytics.</summary>
    public enum PinnedQuestEffector
    {
        STARTED,
        PROGRESS,
        COMPLETED,
        REWARDED
    }
}
