using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A meter drawn by an image's fill, from 0 to 1.
    /// </summary>
    public class ImageFillMeter : MonoBehaviour
    {
        [SerializeField] private Image m_fillImage;

        public float fillAmount
        {
            get { return m_fillImage.fillAmount; }
            set { m_fillImage.fillAmount = Mathf.Clamp01(value); }
        }
    }
}
