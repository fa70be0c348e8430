/*
 * Passes its two toggles and the quit button on as events while enabled. The setters show the
 * stored settings without raising those events, and closing comes from ClosePopup.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The level paused: its number, the sound and music toggles, quit; close resumes.</summary>
    public class PausePopup : ClosePopup
    {
        [SerializeField] private Text m_levelText;
        [SerializeField] private Toggle m_sfxToggle;
        [SerializeField] private Toggle m_bgmToggle;
        [SerializeField] private Button m_quitButton;

        public event Action<bool> SfxToggleEvent;
        public event Action<bool> BgmToggleEvent;
        public event Action QuitEvent;

        public int levelIndex
        {
            // The index is zero-based: a value of 0 shows the Level_Header text formatted with 1.
            set { m_levelText.text = string.Format(Localization.GetText("Level_Header"), value + 1); }
        }

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so each opening has exactly one of
        /// each.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_sfxToggle.onValueChanged.AddListener(HandleSfxToggled);
            m_bgmToggle.onValueChanged.AddListener(HandleBgmToggled);
            m_quitButton.onClick.AddListener(HandleQuitClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_sfxToggle.onValueChanged.RemoveListener(HandleSfxToggled);
            m_bgmToggle.onValueChanged.RemoveListener(HandleBgmToggled);
            m_quitButton.onClick.RemoveListener(HandleQuitClicked);
        }

        public void SetSfxToggleValue(bool isOn)
        {
            // The change is not notified, so showing the saved setting doesn't raise
            // SfxToggleEvent and apply it again.
            m_sfxToggle.SetIsOnWithoutNotify(isOn);
        }

        public void SetBgmToggleValue(bool isOn)
        {
            // Also set without notifying, for the same reason as SetSfxToggleValue.
            m_bgmToggle.SetIsOnWithoutNotify(isOn);
        }

        private void HandleSfxToggled(bool isOn)
        {
            SfxToggleEvent?.Invoke(isOn);
        }

        private void HandleBgmToggled(bool isOn)
        {
            BgmToggleEvent?.Invoke(isOn);
        }

        private void HandleQuitClicked()
        {
            QuitEvent?.Invoke();
        }
    }
}
