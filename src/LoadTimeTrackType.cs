/// <summary>
/// The scene changes whose load time analytics tracks.
/// </summary>
public enum LoadTimeTrackType
{
    TITLE_COLLECTION
}
