using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The settings of the next level to play (its index, its mode), handed from the scene that
    /// starts it to the gameplay scene.
    /// </summary>
    public static class BaseGameInitializer
    {
        private static readonly Dictionary<string, object> s_levelConfiguration = new Dictionary<string, object>();

        public static void SetLevelConfiguration(string key, object value)
        {
            s_levelConfiguration[key] = value;
        }

        public static T GetLevelConfiguration<T>(string key, T defaultValue = default(T))
        {
            object value;
            return s_levelConfiguration.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void PlayLevel(string sceneName)
        {
            LoadingScreen.LoadLevel(sceneName);
        }
    }
}
