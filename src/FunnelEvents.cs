/// <summary>
/// Steps of the new player's funnel, sent to analytics.
/// </summary>
public enum FunnelEvents
{
    GAME_LAUNCHED,
    TITLE_PLAY_CLICKED,
    PRELEVELPOPUP_LOADED,
    PRELEVELPOPUP_PLAYCLICKED,
    WIN_FIRST_LEVEL
}
