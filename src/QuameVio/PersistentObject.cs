using UnityEngine;

namespace QuameVio
{
    /// <summary>
    /// Makes the object of a service that lives across scenes.
    /// </summary>
    public static class PersistentObject
    {
        public static T Create<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            Object.DontDestroyOnLoad(go);
            return go.AddComponent<T>();
        }
    }
}
