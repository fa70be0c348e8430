using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Loads a scene in the background; isLoading holds until it is in.
    /// </summary>
    public static class LoadingScreen
    {
        public static bool isLoading { get; private set; }

        public static void LoadLevel(string sceneName)
        {
            isLoading = true;
            SceneManager.LoadSceneAsync(sceneName).completed += operation => isLoading = false;
        }
    }
}
