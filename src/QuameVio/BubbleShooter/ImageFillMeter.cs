using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A meter drawn by an image's fill, from 0 to 1. A new value fills towards it over a moment
    /// from what is shown, then says so; an initial value shows at once.
    /// </summary>
    public class ImageFillMeter : MonoBehaviour
    {
        [SerializeField] private Image m_fillImage;
        [SerializeField] private float m_fillPerSecond = 2f;

        private float m_target;

        public event Action<float> TransitionDoneEvent;

        public float fillAmount
        {
            get { return m_target; }
            set { m_target = Mathf.Clamp01(value); }
        }

        public void SetInitialValue(float value)
        {
            m_target = Mathf.Clamp01(value);
            m_fillImage.fillAmount = m_target;
        }

        private void Update()
        {
            if (m_fillImage.fillAmount != m_target)
            {
                m_fillImage.fillAmount = Mathf.MoveTowards(m_fillImage.fillAmount, m_target, m_fillPerSecond * Time.deltaTime);
                if (m_fillImage.fillAmount == m_target && TransitionDoneEvent != null)
                {
                    TransitionDoneEvent(m_target);
                }
            }
        }
    }
}
