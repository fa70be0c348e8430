namespace QuameVio.BubbleShooter
{
    /// <summary>Called on every bubble of the board once the pops of a turn are over, before the loose bubbles drop.</summary>
    public interface IHandleBubbleActionAfterPoppingAll
    {
        void OnBubbleActionAfterPoppingAll();
    }
}
