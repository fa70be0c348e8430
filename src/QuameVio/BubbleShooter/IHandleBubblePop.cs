namespace QuameVio.BubbleShooter
{
    /// <summary>Called on every bubble of the board when another one pops, and when its pop is over.</summary>
    public interface IHandleBubblePop
    {
        void OnBubblePopped(IBubble bubble);

        void OnBubblePopEnded(IBubble bubble);
    }
}
