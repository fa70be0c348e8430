using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Runs coroutines for code that is not a component; it is kept across scenes.
    /// </summary>
    public class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner s_instance;

        public static CoroutineRunner Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = PersistentObject.Create<CoroutineRunner>("CoroutineRunner");
                }
                return s_instance;
            }
        }
    }
}
