using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The booster and super tutorials of the levels: each plays on the level right after the
    /// one that unlocks it, until the player has shot with the booster.
    /// </summary>
    public class FtueManager
    {
        private static readonly BoosterType[] s_tutorialBoosters =
        {
            BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles, BoosterType.RainbowBubble,
            BoosterType.VerticalZap, BoosterType.HorizontalZap, BoosterType.ColorClear, BoosterType.SuperFillInLevel
        };

        private static FtueManager s_instance;

        private LannodexBubbleShooter m_bubbleShooter;

        public static FtueManager Instance
        {
            get { return s_instance ?? (s_instance = new FtueManager()); }
        }

        /// <summary>Whether the level being played teaches a booster.</summary>
        public bool isBoosterFtue { get; private set; }

        public bool hasShotBooster { get; private set; }

        public bool IsSuperOrBoosterFtueAtLevelNumber(BoosterDatabase boosterDatabase, int levelIndex)
        {
            foreach (BoosterType booster in s_tutorialBoosters)
            {
                int required = boosterDatabase.GetRequiredLevelToComplete(booster);
                if (required != -1 && required == levelIndex)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetBubbleShooter(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.BubbleLauncher.BubbleThrownEvent -= HandleBubbleThrown;
            }
            m_bubbleShooter = bubbleShooter as LannodexBubbleShooter;
            isBoosterFtue = m_bubbleShooter != null &&
                            IsSuperOrBoosterFtueAtLevelNumber(Resources.Load<BoosterDatabase>(nameof(BoosterDatabase)), m_bubbleShooter.levelIndex);
            hasShotBooster = false;
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.BubbleLauncher.BubbleThrownEvent += HandleBubbleThrown;
            }
        }

        private void HandleBubbleThrown(IBubble bubble)
        {
            if (m_bubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                hasShotBooster = true;
            }
        }
    }
}
