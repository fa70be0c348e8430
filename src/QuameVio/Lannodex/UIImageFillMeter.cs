using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>The fill meter of the journal's quests.</summary>
    public class UIImageFillMeter : ImageFillMeter
    {
    }
}
