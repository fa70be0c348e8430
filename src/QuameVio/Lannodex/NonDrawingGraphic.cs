using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>A graphic that takes touches and draws nothing.</summary>
    public class NonDrawingGraphic : Graphic
    {
    }
}
