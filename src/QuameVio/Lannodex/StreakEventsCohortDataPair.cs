using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>The streak events of one cohort.</summary>
    [Serializable]
    public class StreakEventsCohortDataPair
    {
        public string cohort;
        public List<StreakEventData> events = new List<StreakEventData>();
    }
}
