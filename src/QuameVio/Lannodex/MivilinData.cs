using System;

namespace QuameVio.Lannodex
{
    /// <summary>A character of the collection.</summary>
    [Serializable]
    public class MivilinData : BasePlaceableData
    {
        public bool CanWalk = true;
    }
}
