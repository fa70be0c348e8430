namespace QuameVio.BubbleShooter
{
    /// <summary>Called on every bubble of the board when a turn has ended.</summary>
    public interface IHandleTurnEnd
    {
        void OnTurnEnd();
    }
}
