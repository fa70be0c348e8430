using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>Every level is done: more come with updates.</summary>
    public class AllLevelsCompletedPopup : ClosePopup
    {
    }
}
