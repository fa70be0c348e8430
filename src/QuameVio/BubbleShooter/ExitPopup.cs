namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Asks whether to leave the game: confirm leaves, cancel stays.
    /// </summary>
    public class ExitPopup : ConfirmCancelPopup
    {
    }
}
