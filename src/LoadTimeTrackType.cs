/// <summary>
/// The scene changes whose load time analytics tracks.
/// </summary>
public enum LoadTimeTrackType
{
    TITLE_COLLECTION,
    GAME_COLLECTION,
    GAME_MINIMAP,
    GAME_GAME
}
