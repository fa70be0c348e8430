/*
 * Lets any code pulse the Play button through a static call. Awake records the latest instance,
 * and Pulse sets that Animator's "Pulse" trigger. Pulse does nothing if no instance has woken.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The collection's Play button, which can pulse to draw the eye.</summary>
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Animator))]
    public class PulsePlayButton : MonoBehaviour
    {
        private static PulsePlayButton s_instance;

        private void Awake()
        {
            s_instance = this;
        }

        public static void Pulse()
        {
            if (s_instance != null)
            {
                s_instance.GetComponent<Animator>().SetTrigger("Pulse");
            }
        }
    }
}
