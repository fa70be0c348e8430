using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>Asks whether to quit the level, which costs a heart (not with unlimited hearts) and maybe the streak.</summary>
    public class LoseHeartWarningPopup : ConfirmCancelPopup
    {
        [SerializeField] private GameObject m_loseHeartObject;
        [SerializeField] private GameObject m_loseStreakObject;

        public void UpdateData(bool unlimitedHearts, bool canLoseStreak)
        {
            m_loseHeartObject.SetActive(!unlimitedHearts);
            m_loseStreakObject.SetActive(canLoseStreak);
        }
    }
}
