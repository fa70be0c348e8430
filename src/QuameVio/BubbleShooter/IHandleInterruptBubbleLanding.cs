namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Asked of every bubble of the board before a shot takes its cell; a false answer stops the
    /// landing and the shot is gone.
    /// </summary>
    public interface IHandleInterruptBubbleLanding
    {
        bool OnInterruptBubbleLanding(IBubble landingBubble, VectorHex position);
    }
}
