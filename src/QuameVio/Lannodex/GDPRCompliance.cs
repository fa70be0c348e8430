/*
 * Answers two questions from device state alone. The first is whether the current culture's region
 * is in a fixed list of EU country codes. The second is whether the age stored in PlayerPrefs is
 * under 16. If no age is stored, the player is not treated as a minor.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// GDPR: whether the device is in the EU (by its region setting), and the age the player gave,
    /// kept on the device; under 16 is a minor.
    /// </summary>
    public static class GDPRCompliance
    {
        private const string AgeKey = "GDPRCompliance.age";
        private const int AgeOfConsent = 16;

        private static readonly string[] s_euRegions =
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE",
            "IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE"
        };

        public static bool IsInEU
        {
            get
            {
                // Example: en-US gives region US, which is not in the list, so the result is
                // false. An empty culture name, or one that RegionInfo rejects, also counts as
                // outside the EU.
                string culture = CultureInfo.CurrentCulture.Name;
                if (string.IsNullOrEmpty(culture))
                {
                    return false;
                }
                try
                {
                    return Array.IndexOf(s_euRegions, new RegionInfo(culture).TwoLetterISORegionName) >= 0;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
        }

        public static bool AgeSet
        {
            get { return PlayerPrefs.HasKey(AgeKey); }
        }

        public static bool IsMinor
        {
            // Example: a stored age of 15 is a minor; 16 is not; no stored age is not a minor.
            get { return AgeSet && PlayerPrefs.GetInt(AgeKey) < AgeOfConsent; }
        }

        public static void SetAge(int age)
        {
            PlayerPrefs.SetInt(AgeKey, age);
        }
    }
}
