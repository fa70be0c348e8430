/*
 * Shows the level's number and a Play button; Play raises PlayEvent with the stored level index.
 * Closing, by button or by the back key inherited from ClosePopup, raises CloseEvent and then
 * CancelEvent.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The popup before a level: its number, Play, and close, which cancels.
    /// </summary>
    public class LevelInfoPopup : ClosePopup
    {
        [SerializeField] private Button m_playButton;
        [SerializeField] private Text m_levelHeaderText;

        private int m_levelIndex;

        /// <summary>
        /// This CancelEvent belongs to this popup alone and is raised only from OnCloseClicked.
        /// </summary>
        public event Action CancelEvent;
        public event Action<int> PlayEvent;

        public int levelIndex
        {
            get { return m_levelIndex; }
            set
            {
                m_levelIndex = value;
                // The header shows the index plus one, so index 0 reads as level 1 through the
                // localized "Level_Header" format.
                UpdateLevelHeaderText(string.Format(Localization.GetText("Level_Header"), value + 1));
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_playButton.onClick.AddListener(OnPlayClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_playButton.onClick.RemoveListener(OnPlayClicked);
        }

        protected void UpdateLevelHeaderText(string text)
        {
            m_levelHeaderText.text = text;
        }

        protected override void OnCloseClicked()
        {
            // CloseEvent is raised first, then CancelEvent.
            base.OnCloseClicked();
            CancelEvent?.Invoke();
        }

        private void OnPlayClicked()
        {
            PlayEvent?.Invoke(levelIndex);
        }
    }
}
