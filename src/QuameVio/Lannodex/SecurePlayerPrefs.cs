using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>PlayerPrefs for values the game keeps to itself, under a key of their own.</summary>
    public static class SecurePlayerPrefs
    {
        private const string Prefix = "Secure_";

        public static int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(Prefix + key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(Prefix + key, value);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
