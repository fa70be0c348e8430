using UnityEngine;

namespace QuameVio
{
    public static class QualitySettingsManager
    {
        private const int LowEndMemoryMegabytes = 2048;

        /// <summary>A device with less than 2 GB of memory gets the lighter art.</summary>
        public static bool IsLowEndDevice
        {
            get { return SystemInfo.systemMemorySize < LowEndMemoryMegabytes; }
        }
    }
}
