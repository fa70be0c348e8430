using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Popup that fills in a new booster's name, description and image, and pauses the music while
    /// its sound plays.
    /// </summary>
    public class NewBoosterUnlockedPopup : ConfirmPopup
    {
        [SerializeField]
        private Text m_boosterText;

        [SerializeField]
        private Text m_boosterDescriptionText;

        [SerializeField]
        private Image m_boosterImage;

        [SerializeField]
        private float m_bgmMuteTime = 4f;

        [SerializeField]
        private AudioClip m_popupOpenedSFX;

        private Dictionary<BoosterType, Sprite> m_sprites;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            if ( m_popupOpenedSFX )
            {
                AudioManager.instance.PlaySoundEffect(m_popupOpenedSFX);
                // Music is paused only when an open sound is set. The audio manager runs the
                // restart, so closing the popup early does not stop it.
                AudioManager.instance.StartCoroutine(MuteMusicRoutine());
            }
        }

        /// <summary>
        /// Saves the current track, fades it over 0.1 s and restarts it after m_bgmMuteTime
        /// seconds.
        /// </summary>
        private IEnumerator MuteMusicRoutine()
        {
            AudioClip curMusic = AudioManager.instance.GetActiveBackgroundMusic();
            AudioManager.instance.StopBackgroundMusic(0.1f);
            yield return new WaitForSeconds(m_bgmMuteTime);
            AudioManager.instance.PlayBackgroundMusic(curMusic);
        }

        public void UpdateInfo( BoosterType boosterType, string localizedBoosterName, string localizedBoosterDescription, Sprite boosterSprite )
        {
            m_boosterText.text = localizedBoosterName;
            m_boosterDescriptionText.text = localizedBoosterDescription;
            m_boosterImage.sprite = boosterSprite;
        }
    }
}
