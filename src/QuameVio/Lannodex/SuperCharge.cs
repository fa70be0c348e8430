using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The super meter of a level: it fills as bubbles pop and is spent when the super fires.</summary>
    public class SuperCharge
    {
        private float m_value;

        public event Action<float> SuperValueUpdated;

        public BubbleColorMask superColor { get; set; } = BubbleColorMask.red | BubbleColorMask.yellow | BubbleColorMask.green |
                                                           BubbleColorMask.teal | BubbleColorMask.blue | BubbleColorMask.purple;

        public bool supersAreEnabled { get; set; } = true;

        /// <summary>From 0, empty, to 1, ready to fire.</summary>
        public float value
        {
            get { return m_value; }
            set
            {
                m_value = Mathf.Clamp01(value);
                SuperValueUpdated?.Invoke(m_value);
            }
        }

        public bool isFull
        {
            get { return m_value >= 1f; }
        }

        public void Fill()
        {
            value = 1f;
        }
    }
}
