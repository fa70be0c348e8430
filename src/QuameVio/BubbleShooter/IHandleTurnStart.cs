namespace QuameVio.BubbleShooter
{
    /// <summary>Called on every bubble of the board when a turn starts.</summary>
    public interface IHandleTurnStart
    {
        void OnTurnStart();
    }
}
