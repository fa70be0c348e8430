/// <summary>What moved the player's win streak, for analytics.</summary>
public enum StreakEffector
{
    STARTED,
    LEVELWON,
    LEVELFAILED,
    ENDED
}
