using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The streak level shown on the Play button; none shows at 0.</summary>
    public class PlayButtonHud : MonoBehaviour
    {
        [SerializeField] private Text m_streakLevelText;

        public void UpdateStreakLevel(int streakLevel)
        {
            m_streakLevelText.text = streakLevel.ToString();
            m_streakLevelText.gameObject.SetActive(streakLevel > 0);
        }
    }
}
