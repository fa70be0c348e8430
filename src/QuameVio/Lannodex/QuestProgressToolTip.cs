/*
 * Fills the quest tooltip with the localized title and the reached progress over the target.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The pinned quest's title and its progress, as "2/5".</summary>
    public class QuestProgressToolTip : ToolTipBase
    {
        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_progressText;

        public void InitData(QuestProgressToolTipData data)
        {
            m_titleText.text = Localization.GetText(data.titleLocKey);
            // Progress is capped at the target, so toProgress 7 with target 5 shows "5/5".
            m_progressText.text = Mathf.Min(data.toProgress, data.target) + "/" + data.target;
        }
    }
}
