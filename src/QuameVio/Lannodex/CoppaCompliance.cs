using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The age the player gave, kept on the device; under 13 is a child under COPPA.
    /// </summary>
    public static class CoppaCompliance
    {
        private const string AgeKey = "CoppaCompliance.age";

        public static bool AgeSet
        {
            get { return PlayerPrefs.HasKey(AgeKey); }
        }

        public static bool ThirteenOrOver
        {
            get { return AgeSet && PlayerPrefs.GetInt(AgeKey) >= 13; }
        }

        public static bool IsMinor
        {
            get { return AgeSet && !ThirteenOrOver; }
        }

        public static void SetAge(int age)
        {
            PlayerPrefs.SetInt(AgeKey, age);
        }
    }
}
