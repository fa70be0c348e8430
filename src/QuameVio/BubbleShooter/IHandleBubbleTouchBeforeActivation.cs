namespace QuameVio.BubbleShooter
{
    /// <summary>Called on the bubbles next to a shot that has landed, before the shot is matched.</summary>
    public interface IHandleBubbleTouchBeforeActivation
    {
        void OnBubbleTouchBeforeActivation(IBubble bubble);
    }
}
