namespace QuameVio.BubbleShooter
{
    /// <summary>Called on every bubble of the board when a shot has landed in its cell.</summary>
    public interface IHandleBubbleLanded
    {
        void OnBubbleLanded(IBubble bubble);
    }
}
