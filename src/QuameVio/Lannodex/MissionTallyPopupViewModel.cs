/*
 * Holds the data and callbacks for the mission tally popup. The constructor captures the level,
 * unlock state, streak crown and three actions. The view reads these values and calls back through
 * GotoCollection, GotoNextLevel and HandleShareButtonClick.
 */
using System;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class MissionTallyPopupViewModel : BaseViewModel, IMissionTallyPopupViewModel {
        private int m_levelNumberCompleted = -1;
        private bool m_isMivilinUnlocked;
        private int? m_dailyGiveActive;
        
        private Sprite m_streakCrownSprite;

        private IconDatabase m_iconDatabase;

        /// <summary>
        /// The streak crown is looked up only for a positive streak level. A level of 0 leaves it
        /// null, and the view treats null as no crown. The icon database is kept for GetIconForId.
        /// </summary>
        public MissionTallyPopupViewModel(int _levelCompleted, bool _isMivilinUnlocked, int streakLevel, int? _dailyGiftActive, IconDatabase _iconDatabase, Action _gotoCollectionAction, Action _shareAction, Action _playButtonAction) {
            m_levelNumberCompleted = _levelCompleted;
            m_isMivilinUnlocked = _isMivilinUnlocked;
            m_iconDatabase = _iconDatabase;
            DailyGiveActive = _dailyGiftActive;
            GoToCollectionEvent = _gotoCollectionAction;
            ShareClickedEvent = _shareAction;
            PlayButtonClickedEvent = _playButtonAction;
            
            if (streakLevel > 0) {
                m_streakCrownSprite = _iconDatabase.GetIconForStreak(streakLevel);
            }
        }

        public Sprite GetStreakCrown() {
            return m_streakCrownSprite;
        }

        #region IMissionTallyPopupViewModel implementation

        public bool IsMivilinUnlocked {
            get {
                return m_isMivilinUnlocked;
            }
        }

        public int LevelNumberCompleted {
            get {
                return m_levelNumberCompleted;
            }
        }

        /// <summary>
        /// Stored as given, including null; nothing in this class reads it.
        /// </summary>
        public int? DailyGiveActive {
            get {
                return m_dailyGiveActive;
            }
            set {
                m_dailyGiveActive = value;
            }
        }

        /// <summary>
        /// Each action is optional: a null callback makes the matching click do nothing.
        /// </summary>
        public void GotoCollection() {
            if(GoToCollectionEvent != null) {
                GoToCollectionEvent();
            }
        }

        public void GotoNextLevel() {
            if (PlayButtonClickedEvent != null) {
                PlayButtonClickedEvent();
            }
        }

        public void HandleShareButtonClick() {
            if(ShareClickedEvent != null) {
                ShareClickedEvent();
            }
        }

        public Sprite GetIconForId(string iconId) {
            return m_iconDatabase.GetIcon(iconId);
        }

        #endregion

        /// <summary>
        /// These private events are assigned only in the constructor, so each holds just the one
        /// action passed in.
        /// </summary>
        private event Action GoToCollectionEvent;

        private event Action ShareClickedEvent;

        private event Action PlayButtonClickedEvent;
    }
}
