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
        private ColoredBubble m_loadedBubble;

        /// <summary>Bubbles left to shoot, the one in the launcher included.</summary>
        public int bubbleCount { get; private set; }

        public bool swappingEnabled { get; set; } = true;

        public bool isAnimating { get; private set; }

        /// <summary>The bubble the launcher shoots next: one loaded in it, or the queue's first.</summary>
        public IBubble activeBubble
        {
            get { return m_loadedBubble != null ? m_loadedBubble : m_activeBubble; }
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

        /// <summary>The launcher takes the loaded bubble, which costs none of the count, or the active one; the next one moves up.</summary>
        public ColoredBubble Take()
        {
            if (m_loadedBubble != null)
            {
                ColoredBubble loaded = m_loadedBubble;
                m_loadedBubble = null;
                return loaded;
            }
            ColoredBubble taken = m_activeBubble;
            m_activeBubble = m_nextBubble;
            m_nextBubble = null;
            bubbleCount--;
            Refresh();
            return taken;
        }

        /// <summary>Puts a bubble in the launcher ahead of the queue, in place of any loaded before.</summary>
        public void Load(ColoredBubble bubble, string description)
        {
            Unload();
            m_loadedBubble = bubble;
            m_loadedBubble.transform.SetParent(transform, false);
            m_loadedBubble.name = "loadedBubble " + description;
        }

        public void Unload()
        {
            if (m_loadedBubble != null)
            {
                Destroy(m_loadedBubble.gameObject);
                m_loadedBubble = null;
            }
        }

        public void Swap()
        {
            if (m_nextBubble == null || m_loadedBubble != null || isAnimating)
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
            BubbleColorMask onBoard = ColorsOnBoard();
            if (m_activeBubble == null && bubbleCount > 0)
            {
                m_activeBubble = m_shooter.CreateShot(PickColor(onBoard));
            }
            if (m_nextBubble == null && bubbleCount > 1)
            {
                m_nextBubble = m_shooter.CreateShot(PickColor(onBoard));
            }
            foreach (ColoredBubble bubble in new[] { m_activeBubble, m_nextBubble })
            {
                if (bubble != null && bubble.bubbleColorMask.IsSingleColor() && onBoard.HasColor() && !onBoard.IsColor(bubble.bubbleColorMask))
                {
                    bubble.bubbleColorMask = PickColor(onBoard);
                }
            }
            Show();
        }

        public void Clear()
        {
            Unload();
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

        /// <summary>A colour still on the board, or any of the level's when none is.</summary>
        private BubbleColorMask PickColor(BubbleColorMask colors)
        {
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
