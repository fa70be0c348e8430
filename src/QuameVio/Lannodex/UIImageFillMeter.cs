using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>A fill meter that is first shown at the value last seen.</summary>
    public class UIImageFillMeter : ImageFillMeter
    {
        public void SetInitialValue(float value)
        {
            fillAmount = value;
        }
    }
}
