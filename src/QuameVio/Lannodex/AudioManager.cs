using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Plays the game's sound effects; it is kept across scenes.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager s_instance;

        private AudioSource m_soundEffects;

        public static AudioManager instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = PersistentObject.Create<AudioManager>("AudioManager");
                }
                return s_instance;
            }
        }

        private void Awake()
        {
            m_soundEffects = gameObject.AddComponent<AudioSource>();
        }

        public void PlaySoundEffect(AudioClip clip)
        {
            m_soundEffects.PlayOneShot(clip);
        }
    }
}
