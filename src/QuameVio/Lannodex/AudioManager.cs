/*
 * Holds one lazily created instance with two AudioSources added in Awake: one for one-shot effects
 * and one that loops the music. Volumes are read from PlayerPrefs in Awake, defaulting to 1, and
 * written back on each change. It remembers the last effect and when it played, so a repeat of the
 * same clip within a second can be dropped.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Plays the game's sound effects and background music; it is kept across scenes. The two
    /// volumes are kept in PlayerPrefs.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private const string SfxVolumeKey = "sfxVolume";
        private const string BgmVolumeKey = "bgmVolume";

        private static AudioManager s_instance;

        private AudioSource m_soundEffects;
        private AudioSource m_backgroundMusic;
        private AudioClip m_lastClip;
        /// <summary>
        /// Starting at MinValue makes the first throttled call always play.
        /// </summary>
        private float m_lastClipTime = float.MinValue;

        public static AudioManager instance
        {
            get
            {
                if (s_instance == null)
                {
                    // The volume getters and play methods rely on Awake having added both sources
                    // to this object.
                    s_instance = PersistentObject.Create<AudioManager>("AudioManager");
                }
                return s_instance;
            }
        }

        public float sfxVolume
        {
            get { return m_soundEffects.volume; }
        }

        public float bgmVolume
        {
            get { return m_backgroundMusic.volume; }
        }

        private void Awake()
        {
            m_soundEffects = gameObject.AddComponent<AudioSource>();
            m_backgroundMusic = gameObject.AddComponent<AudioSource>();
            m_soundEffects.volume = PlayerPrefs.GetFloat(SfxVolumeKey, 1f);
            m_backgroundMusic.volume = PlayerPrefs.GetFloat(BgmVolumeKey, 1f);
        }

        public void PlaySoundEffect(AudioClip clip)
        {
            m_soundEffects.PlayOneShot(clip);
            // Each effect, including direct calls, becomes the one the throttle compares against.
            m_lastClip = clip;
            m_lastClipTime = Time.time;
        }

        /// <summary>Plays the clip unless it played less than a second ago.</summary>
        public void PlaySFXOnceWithinOneSecond(AudioClip clip)
        {
            // Clip A at 10.0 s, A again at 10.4 s is skipped and at 11.0 s plays; clip B at 10.4 s
            // plays and becomes the last clip, so A at 10.5 s plays too.
            if (clip != m_lastClip || Time.time - m_lastClipTime >= 1f)
            {
                PlaySoundEffect(clip);
            }
        }

        public AudioClip GetActiveBackgroundMusic()
        {
            return m_backgroundMusic.clip;
        }

        public void PlayBackgroundMusic(AudioClip clip)
        {
            // Setting the clip and calling Play restarts the music from its start, even when it is
            // the same clip.
            m_backgroundMusic.clip = clip;
            m_backgroundMusic.loop = true;
            m_backgroundMusic.Play();
        }

        /// <summary>The music stops (nothing fades here, whatever the fade time).</summary>
        public void StopBackgroundMusic(float fadeSeconds)
        {
            m_backgroundMusic.Stop();
        }

        public void SetSoundEffectsVolume(float volume)
        {
            m_soundEffects.volume = volume;
            // PlayerPrefs keeps the value in memory until it saves to disk.
            PlayerPrefs.SetFloat(SfxVolumeKey, volume);
        }

        public void SetBackgroundMusicVolume(float volume)
        {
            m_backgroundMusic.volume = volume;
            PlayerPrefs.SetFloat(BgmVolumeKey, volume);
        }
    }
}
