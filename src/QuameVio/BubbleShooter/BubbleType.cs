namespace QuameVio.BubbleShooter
{
    /// <summary>The kinds of bubble the launcher and the board tell apart.</summary>
    public enum BubbleType
    {
        Special,
        Colored
    }
}
