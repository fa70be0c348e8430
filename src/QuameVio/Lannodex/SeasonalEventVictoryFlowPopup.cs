/*
 * Shows the seasonal event's progress before a won level and now, against the event's amount. The
 * completed mark appears only when this level finished the event.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>After a won level: the seasonal event's progress before the level and now.</summary>
    public class SeasonalEventVictoryFlowPopup : ClosePopup
    {
        [SerializeField] private Text m_progressText;
        [SerializeField] private GameObject m_completedObject;

        public void PopulateData(ActiveSeasonalEvent seasonalEvent, int progressBeforeLevel, bool wasCompletedBefore)
        {
            // Without a loaded definition the amount is 0, so any progress counts as reaching it.
            int amount = ActiveSeasonalEvent.seasonalEventData == null ? 0 : ActiveSeasonalEvent.seasonalEventData.amount;
            m_progressText.text = progressBeforeLevel + " > " + seasonalEvent.progress + " / " + amount;
            // For example, before 18, now 20 of 20 and not completed before shows "18 > 20 / 20"
            // with the mark; if the event was already completed, the mark stays hidden.
            m_completedObject.SetActive(!wasCompletedBefore && seasonalEvent.progress >= amount);
        }
    }
}
