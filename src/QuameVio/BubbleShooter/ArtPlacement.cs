namespace QuameVio.BubbleShooter
{
    /// <summary>Where a bubble's art sits: in place of its own art, or over it.</summary>
    public enum ArtPlacement
    {
        Replace,
        Over
    }
}
