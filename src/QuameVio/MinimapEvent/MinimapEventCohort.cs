/*
 * Names a cohort, by default the manager's default name, and lists its minimap events.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.MinimapEvent
{
    /// <summary>The minimap events of one cohort.</summary>
    [Serializable]
    public class MinimapEventCohort
    {
        public string name = MinimapEventManager.DefaultCohortName;
        public List<MinimapEventData> minimapEvents = new List<MinimapEventData>();

        public MinimapEventData GetMinimapEventData(string minimapEventId)
        {
            // Skips null entries and returns the first event whose ID matches, or null.
            return minimapEvents.Find(e => e != null && e.ID == minimapEventId);
        }
    }
}
