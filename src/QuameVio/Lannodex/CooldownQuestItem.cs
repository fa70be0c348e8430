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

            // Only hours, minutes and seconds are shown, so whole days are dropped: 1 day 2 hours
            // reads 2:00:00. After the time passes the span goes negative and each part shows a
            // minus sign.
            m_cooldownText.text = string.Format("{0}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
