using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The bubbles left to shoot: the one in the launcher, the next one, and how many in all. Their
    /// colours come from those still on the board. A tap swaps the two.
    /// </summary>
    public class BubbleQueue : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Text m_bubblesLeftText;
        [SerializeField] private float m_swapSeconds = 0.2f;

        private BubbleShooter m_shooter;
        private ColoredBubble m_activeBubble;
        private ColoredBubble m_nextBubble;

        /// <summary>Bubbles left to shoot, the one in the launcher included.</summary>
        public int bubbleCount { get; private set; }

        public bool swappingEnabled { get; set; } = true;

        public bool isAnimating { get; private set; }

        public IBubble activeBubble
        {
            get { return m_activeBubble; }
        }

        public IBubble nextBubble
        {
            get { return m_nextBubble; }
        }

        public void Fill(BubbleShooter shooter, int count)
        {
            m_shooter = shooter;
            Clear();
            bubbleCount = count;
            Refresh();
        }

        public void AddBubbles(int count)
        {
            bubbleCount += count;
            Refresh();
        }

        /// <summary>The launcher takes the active bubble; the next one moves up.</summary>
        public ColoredBubble Take()
        {
            ColoredBubble taken = m_activeBubble;
            m_activeBubble = m_nextBubble;
            m_nextBubble = null;
            bubbleCount--;
            Refresh();
            return taken;
        }

        /// <summary>Puts a bubble in the launcher in place of the active one, which becomes the next.</summary>
        public void Load(ColoredBubble bubble)
        {
            if (m_nextBubble != null)
            {
                Destroy(m_nextBubble.gameObject);
            }
            m_nextBubble = m_activeBubble;
            m_activeBubble = bubble;
            Show();
        }

        public void Swap()
        {
            if (m_nextBubble == null || isAnimating)
            {
                return;
            }
            ColoredBubble active = m_activeBubble;
            m_activeBubble = m_nextBubble;
            m_nextBubble = active;
            Show();
            StartCoroutine(SwapRoutine());
        }

        private IEnumerator SwapRoutine()
        {
            isAnimating = true;
            yield return new WaitForSeconds(m_swapSeconds);
            isAnimating = false;
        }

        /// <summary>Bubbles of a colour gone from the board take one still there.</summary>
        public void Refresh()
        {
            if (m_activeBubble == null && bubbleCount > 0)
            {
                m_activeBubble = m_shooter.CreateShot(PickColor());
            }
            if (m_nextBubble == null && bubbleCount > 1)
            {
                m_nextBubble = m_shooter.CreateShot(PickColor());
            }
            BubbleColorMask onBoard = ColorsOnBoard();
            foreach (ColoredBubble bubble in new[] { m_activeBubble, m_nextBubble })
            {
                if (bubble != null && bubble.bubbleColorMask.IsSingleColor() && onBoard.HasColor() && !onBoard.IsColor(bubble.bubbleColorMask))
                {
                    bubble.bubbleColorMask = PickColor();
                }
            }
            Show();
        }

        public void Clear()
        {
            foreach (ColoredBubble bubble in new[] { m_activeBubble, m_nextBubble })
            {
                if (bubble != null)
                {
                    Destroy(bubble.gameObject);
                }
            }
            m_activeBubble = null;
            m_nextBubble = null;
            bubbleCount = 0;
            Show();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (swappingEnabled && m_shooter != null && m_shooter.CanShoot)
            {
                Swap();
            }
        }

        private BubbleColorMask ColorsOnBoard()
        {
            var colors = BubbleColorMask.colorless;
            foreach (IBubble bubble in m_shooter.Board.bubbles.Where(b => b is ColoredBubbleBase))
            {
                colors |= bubble.bubbleColorMask & m_shooter.Board.levelBubbleColors;
            }
            return colors;
        }

        private BubbleColorMask PickColor()
        {
            BubbleColorMask colors = ColorsOnBoard();
            List<BubbleColorMask> choices = (colors.HasColor() ? colors : m_shooter.Board.levelBubbleColors).GetEnumerable().ToList();
            return choices.Count == 0 ? BubbleColorMask.red : choices[Random.Range(0, choices.Count)];
        }

        private void Show()
        {
            if (m_activeBubble != null)
            {
                m_activeBubble.transform.SetParent(transform, false);
                m_activeBubble.name = "activeBubble " + m_activeBubble.bubbleColorMask.ToString().Replace(", ", "+");
            }
            if (m_nextBubble != null)
            {
                m_nextBubble.transform.SetParent(transform, false);
                m_nextBubble.name = "nextBubble " + m_nextBubble.bubbleColorMask.ToString().Replace(", ", "+");
            }
            if (m_bubblesLeftText != null)
            {
                m_bubblesLeftText.text = bubbleCount.ToString();
            }
        }
    }
}
