namespace QuameVio.Lannodex
{
    /// <summary>What happened to the timed quest, for analytics.</summary>
    public enum QuestEffector
    {
        STARTED,
        WIN,
        PAYWIN,
        EXTEND,
        FAIL
    }
}
