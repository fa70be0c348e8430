// Stand-in for the Unity engine: scenes are built from the host's scene table.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene loads go to the host through Player.RequestLoad, and the mode is ignored, so an
    /// Additive load is asked for like a Single one and sceneLoaded always reports Single; in Unity
    /// an Additive scene opens alongside the ones already loaded.
    /// </summary>
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string sceneName)
        {
            name = sceneName;
        }

        public string name { get; }

        public bool IsValid()
        {
            return name != null;
        }
    }

    public static class SceneManager
    {
        private static Scene s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene()
        {
            return s_active;
        }

        public static void LoadScene(string sceneName)
        {
            Player.RequestLoad(sceneName);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Player.RequestLoad(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            UnityAction<Scene, LoadSceneMode> done = null;
            done = (scene, mode) =>
            {
                sceneLoaded -= done;
                operation.Complete();
            };
            sceneLoaded += done;
            Player.RequestLoad(sceneName);
            return operation;
        }

        internal static void SetActive(Scene scene)
        {
            s_active = scene;
            Time.timeSinceLevelLoad = 0f;
        }

        internal static void RaiseLoaded(Scene scene)
        {
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void RaiseUnloaded(Scene scene)
        {
            sceneUnloaded?.Invoke(scene);
        }
    }
}
