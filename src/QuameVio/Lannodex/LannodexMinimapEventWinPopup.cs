using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>A minimap level won: how many bubbles it cleared.</summary>
    public class LannodexMinimapEventWinPopup : ClosePopup
    {
        [SerializeField] private Text m_bubbleCountText;

        public void PopuplateData(int totalTrackedBubbles)
        {
            m_bubbleCountText.text = totalTrackedBubbles.ToString();
        }
    }
}
