using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>Asks whether to quit a minimap level, which loses the event's progress: so many levels to go.</summary>
    public class MinimapLoseProgressWarningPopup : ConfirmCancelPopup
    {
        [SerializeField] private Text m_levelsToGoText;

        public void SetNumberOfLevelsToGo(int levelsToGo)
        {
            m_levelsToGoText.text = string.Format(Localization.GetText("Minimap_LevelsToGo"), levelsToGo);
        }
    }
}
