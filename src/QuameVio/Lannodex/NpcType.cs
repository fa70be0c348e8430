namespace QuameVio.Lannodex
{
    /// <summary>
    /// What stands on a placemat tile: a character, a decoration, or the player.
    /// </summary>
    public enum NpcType
    {
        MIVILIN,
        DECORATION,
        PLAYER
    }
}
