/*
 * Takes the board's bubble count at Setup as the total, then on each refresh shows the current
 * count against it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The bubbles still on the board out of those the level started with.</summary>
    public class GameplayBubbleObjectiveHud : MonoBehaviour
    {
        [SerializeField] private Text m_bubbleCountText;

        private QuameVio.BubbleShooter.BubbleShooter m_bubbleShooter;

        public int TotalTrackedBubbles { get; private set; }

        public void Setup(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            m_bubbleShooter = bubbleShooter;
            // The total is fixed here and does not change when the board changes.
            TotalTrackedBubbles = bubbleShooter.Board.bubbles.Count;
            RefreshBubbleQuantity();
        }

        public void RefreshBubbleQuantity()
        {
            // Before Setup, or when there is no board, the text is left unchanged. Example: 30
            // bubbles left of 40 shows "30 / 40".
            if (m_bubbleShooter != null && m_bubbleShooter.Board != null)
            {
                m_bubbleCountText.text = m_bubbleShooter.Board.bubbles.Count + " / " + TotalTrackedBubbles;
            }
        }
    }
}
