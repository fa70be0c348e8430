/// <summary>What happened to the minimap event, for analytics.</summary>
public enum MinimapEffector
{
    REWARDED
}
