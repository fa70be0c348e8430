namespace QuameVio.Lannodex
{
    /// <summary>A bubble shooter with a super meter.</summary>
    public interface ISuperBubbleShooter
    {
        SuperCharge super { get; }
    }
}
