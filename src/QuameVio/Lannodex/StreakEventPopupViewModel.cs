/*
 * Holds what the streak popup shows, read once when the popup is built: the start and end flags
 * passed in, the saved streak progress and its crown icon, along with the action that Continue
 * runs.
 */
using System;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The streak popup's data: the player's streak, its crown, and what Continue does.</summary>
    public class StreakEventPopupViewModel : BaseViewModel
    {
        private readonly Action m_continueAction;

        public StreakEventPopupViewModel(bool isStarting, bool isEnding, IconDatabase iconDatabase, Action continueAction)
        {
            this.isStarting = isStarting;
            this.isEnding = isEnding;
            m_continueAction = continueAction;
            streakProgress = LannodexSaveService.Instance.playerData.currentStreakProgress;
            // With no progress (zero or below) there is no crown, so the database is never asked
            // for a streak of 0.
            crown = streakProgress > 0 ? iconDatabase.GetIconForStreak(streakProgress) : null;
        }

        public bool isStarting { get; private set; }
        public bool isEnding { get; private set; }
        public int streakProgress { get; private set; }
        public Sprite crown { get; private set; }

        public void Continue()
        {
            m_continueAction?.Invoke();
        }
    }
}
