/*
 * Runs two kinds of tutorial. For levels, SetBubbleShooter is called with each new shooter. It
 * checks whether the shooter's level index equals the required level of one of the listed
 * boosters, and if so opens that booster's popup at the front of the queue. It also watches
 * launches and sets hasShotBooster once a booster or super leaves the launcher. For the
 * collection, OpenCollectionFtue reads a JSON tutorial from Resources, narrows InputLocker to that
 * tutorial's inputs and opens its popup, resetting input when it closes.
 */
using System;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The tutorials. In the levels, each booster and the super is taught on the level right after
    /// the one that unlocks it, which opens with the new booster's popup, until the player has
    /// shot with it. In the collection, a tutorial (Resources/Ftues/name) opens its popup and
    /// allows only its inputs until it is tapped away.
    /// </summary>
    public class FtueManager
    {
        /// <summary>
        /// Checked in this order, so if two boosters share a required level, only the first one
        /// listed is taught there.
        /// </summary>
        private static readonly BoosterType[] s_tutorialBoosters =
        {
            BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles, BoosterType.RainbowBubble,
            BoosterType.VerticalZap, BoosterType.HorizontalZap, BoosterType.ColorClear, BoosterType.SuperFillInLevel
        };

        private static FtueManager s_instance;

        /// <summary>
        /// Kept so the launch handler can be removed from this shooter when the next one is set.
        /// </summary>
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
            return UnlockedAt(boosterDatabase, levelIndex).HasValue;
        }

        /// <summary>The booster whose tutorial plays at the level, if any.</summary>
        private static BoosterType? UnlockedAt(BoosterDatabase boosterDatabase, int levelIndex)
        {
            foreach (BoosterType booster in s_tutorialBoosters)
            {
                int required = boosterDatabase.GetRequiredLevelToComplete(booster);
                // A value of -1 from the database means the booster has no required level, so it
                // is never taught.
                if (required != -1 && required == levelIndex)
                {
                    return booster;
                }
            }
            return null;
        }

        public void SetBubbleShooter(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            // The previous shooter is unhooked first, so launches from an old level cannot set the
            // flag.
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.BubbleLauncher.BubbleThrownEvent -= HandleBubbleThrown;
            }
            // A shooter that is null or not a LannodexBubbleShooter gets no tutorial and no launch
            // handler.
            m_bubbleShooter = bubbleShooter as LannodexBubbleShooter;
            var boosterDatabase = Resources.Load<BoosterDatabase>(nameof(BoosterDatabase));
            BoosterType? unlocked = m_bubbleShooter == null ? null : UnlockedAt(boosterDatabase, m_bubbleShooter.levelIndex);
            isBoosterFtue = unlocked.HasValue;
            // Reset for each shooter, so the flag reflects only launches in the current level.
            hasShotBooster = false;
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.BubbleLauncher.BubbleThrownEvent += HandleBubbleThrown;
            }
            if (unlocked.HasValue)
            {
                OpenNewBoosterUnlockedPopup(unlocked.Value, boosterDatabase);
            }
        }

        private static void OpenNewBoosterUnlockedPopup(BoosterType booster, BoosterDatabase boosterDatabase)
        {
            NewBoosterUnlockedPopup popup = NewPopupService.Instance.GetPopup<NewBoosterUnlockedPopup>("NewBoosterUnlockedPopup");
            popup.UpdateInfo(booster, boosterDatabase.GetLocalizedName(booster), Localization.GetText("Booster_" + booster + "_Description"),
                Resources.Load<IconDatabase>(nameof(IconDatabase)).GetIcon(booster));
            // Declared as null first so the lambda can refer to itself and unsubscribe from both
            // events; confirm and close each end the popup once.
            Action close = null;
            close = () =>
            {
                popup.ConfirmEvent -= close;
                popup.CloseEvent -= close;
                NewPopupService.Instance.ClosePopup(popup);
            };
            popup.ConfirmEvent += close;
            popup.CloseEvent += close;
            // Placed at the front of the popup queue, ahead of any popups already waiting.
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }

        public void OpenCollectionFtue(string ftueName)
        {
            Ftue ftue = JsonConvert.DeserializeObject<Ftue>(Resources.Load<TextAsset>("Ftues/" + ftueName).text);
            // An empty allowedInputs list leaves InputLocker as it is instead of blocking every
            // input.
            if (ftue.allowedInputs.Length > 0)
            {
                // Starts from NONE and ORs in each listed flag, so only the listed inputs remain
                // allowed.
                InputLocker.allowedInputs = InputLocker.Inputs.NONE;
                foreach (InputLocker.Inputs input in ftue.allowedInputs)
                {
                    InputLocker.allowedInputs |= input;
                }
            }
            ClosePopup popup = NewPopupService.Instance.GetPopup<ClosePopup>(ftue.prefabName);
            // The popup prefab must carry an FtueInitializer, which receives the whole tutorial
            // data.
            popup.GetComponent<FtueInitializer>().Initialize(ftue);
            Action close = null;
            close = () =>
            {
                popup.CloseEvent -= close;
                NewPopupService.Instance.ClosePopup(popup);
                InputLocker.Reset();
            };
            // Without TAP among the close conditions, the close handler is not hooked here, so
            // neither the popup nor the input lock is released by this method.
            if (Array.IndexOf(ftue.closeConditions, Ftue.CloseCondition.TAP) >= 0)
            {
                popup.CloseEvent += close;
            }
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleBubbleThrown(IBubble bubble)
        {
            // The check happens at launch, so a booster that is loaded but never fired does not
            // count.
            if (m_bubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                hasShotBooster = true;
            }
        }
    }
}
