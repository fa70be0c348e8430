using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Shows a countdown to when the next quest arrives.
    /// </summary>
    public class CooldownQuestItem : MonoBehaviour
    {
        [SerializeField] private Text m_cooldownText;
        private DateTimeOffset m_nextQuestTime;

        public void Init(DateTimeOffset nextQuestTime)
        {
            m_nextQuestTime = nextQuestTime;
        }

        void Update()
        {
            var timeSpan = m_nextQuestTime - DateTimeOffset.UtcNow;

            // Whole days count as hours: 1 day 2 hours reads 26:00:00. Once the time has passed
            // it stays at 0:00:00.
            if (timeSpan < TimeSpan.Zero)
            {
                timeSpan = TimeSpan.Zero;
            }
            m_cooldownText.text = string.Format("{0}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
