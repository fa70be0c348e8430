using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>Tells the player the boss is beaten; closing it goes on to the next popup.</summary>
    public class BossBeatenPopup : ClosePopup
    {
    }
}
