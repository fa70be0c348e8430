namespace QuameVio.Lannodex
{
    /// <summary>The "State" values of a location tile's animator.</summary>
    public enum CollectionLocationItemState
    {
        Idle,
        Locked,
        Current,
        New,
        Unlock,
        ComingSoon
    }
}
