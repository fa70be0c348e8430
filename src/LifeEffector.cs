/// <summary>Why the player's hearts changed, for analytics.</summary>
public enum LifeEffector
{
    LEVELQUIT,
    LEVELLOST,
    VIDEO,
    PURCHASED
}
