namespace QuameVio.ServerService
{
    /// <summary>
    /// Critical downloads go first and are tried again until they succeed.
    /// </summary>
    public enum Priority
    {
        Normal,
        Critical
    }
}
