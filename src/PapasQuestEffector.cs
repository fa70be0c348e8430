/// <summary>
/// What happened to a daily quest, for analytics.
/// </summary>
public enum PapasQuestEffector
{
    STARTED,
    PROGRESS,
    COMPLETED,
    SKIPPED
}
