/// <summary>
/// Steps of the new player's funnel, sent to analytics.
/// </summary>
public enum FunnelEvents
{
    GAME_LAUNCHED,
    TITLE_PLAY_CLICKED
}
