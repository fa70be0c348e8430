using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The level is lost: the hearts left and the streak; confirm replays, cancel goes home.</summary>
    public class MivilinLosePopup : ConfirmCancelPopup
    {
        [SerializeField] private Text m_heartCountText;
        [SerializeField] private Text m_streakText;

        public int heartCount
        {
            set { m_heartCountText.text = value.ToString(); }
        }

        public void UpdateData(bool isStreakCountReduced, int previousStreakCount, int streakCount)
        {
            m_streakText.gameObject.SetActive(isStreakCountReduced);
            m_streakText.text = previousStreakCount + " > " + streakCount;
        }
    }
}
