/*
 * One out-of-hearts dialog runs from StartFlow to Close. StartFlow stores the play continuation,
 * wires the popup's events, and attaches a rewarded video if one can be shown. Confirm and a
 * completed video add hearts through the shared m_heartService, save, close and then call the
 * continuation. Cancel only closes. The popup's timer also reads m_heartService, so the timer and
 * the grants use the same instance.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A Play with no heart left: the no-hearts popup offers a refill for coins (too few open the coin
    /// store) or a heart for a video, and once a heart is there Play goes on. Its Facebook offer signs
    /// in as the level's does, then reloads the scene from the synced save.
    /// </summary>
    public class NoHeartsFlowController
    {
        /// <summary>
        /// HasHeart below makes its own HeartService on each call instead of using this one.
        /// </summary>
        private readonly HeartService m_heartService = new HeartService();
        private NoHeartsPopup m_popup;
        private RewardedVideoAttachment m_videoAttachment;
        private CoinStoreFlowController m_coinStoreFlowController;
        private Action m_play;

        /// <summary>Whether a level may start: a heart left, or unlimited hearts.</summary>
        public static bool HasHeart()
        {
            var hearts = new HeartService();
            return hearts.heartsRemaining > 0 || hearts.isUnlimitedHeartsActive;
        }

        public void StartFlow(Action play)
        {
            m_play = play;
            m_popup = NewPopupService.Instance.GetPopup<NoHeartsPopup>("NoHeartsPopup");
            // Clearing first stops handlers left from an earlier flow from firing alongside these,
            // if the service returns the same popup instance.
            m_popup.ClearListeners();
            m_popup.ConfirmEvent += HandleConfirm;
            m_popup.CancelEvent += Close;
            m_popup.FacebookButtonClickedEvent += HandleFacebookClicked;
            // When there is no time until the next heart (null), the timer shows "MAX" instead of
            // a countdown.
            m_popup.prettyHeartTimerDelegate = () => m_heartService.timeUntilNextHeart.HasValue ? m_heartService.timeUntilNextHeart.Value.ToPrettyString() : "MAX";
            m_popup.EarnedFacebookIncent = LannodexSaveService.Instance.playerData.earnedFacebookIncent;
            NewPopupService.Instance.OpenAndCloseOthers(m_popup);

            m_videoAttachment = UnityEngine.Object.FindObjectOfType<RewardedVideoAttachment>();
            // The video is offered only when an attachment exists in the scene and the OUTOFHEARTS
            // placement is ready. Close still detaches any attachment it found.
            if (m_videoAttachment != null && Sony.Advertising.IsPlacementReady(Sony.AdLocation.OUTOFHEARTS))
            {
                m_videoAttachment.onVideoFinished += HandleVideoFinished;
                m_videoAttachment.Attach(m_popup.attachPoint, Sony.AdLocation.OUTOFHEARTS, "HEART");
            }
        }

        private void HandleConfirm()
        {
            int price = GameConstants.GetInt("HEART_COST");
            // With too few coins, the coin store opens and this popup stays up, so Confirm can be
            // pressed again after buying.
            if (LannodexSaveService.Instance.playerData.GetCoins() < price)
            {
                m_coinStoreFlowController = new CoinStoreFlowController();
                m_coinStoreFlowController.StartFlow(Resources.Load<IconDatabase>(nameof(IconDatabase)));
                return;
            }
            MivilinInventory.RemoveCoins(price, CoinEffector.BUYHEARTS, null);
            m_heartService.FillHearts();
            Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);
            Play();
        }

        private void HandleFacebookClicked()
        {
            // When already logged in, the button logs out and the popup stays open.
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
                return;
            }
            // The popup stays non-interactable until the login flow finishes, whatever the result.
            m_popup.interactable = false;
            var loginFlow = new FacebookLoginFlowController();
            loginFlow.FinishEvent += controller =>
            {
                m_popup.interactable = true;
                if (controller.isFacebookLoginSuccessful)
                {
                    Close();
                    LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                }
            };
            loginFlow.StartFlow();
        }

        private void HandleVideoFinished(bool didCompleteVideo)
        {
            // An unfinished video grants nothing and leaves the popup open.
            if (didCompleteVideo)
            {
                m_heartService.AddHeart();
                Sony.Analytics.Lives_Event(LifeEffector.VIDEO);
                Play();
            }
        }

        private void Play()
        {
            // Saving comes before closing and continuing, so the coin spend and the added hearts
            // are stored first.
            LannodexSaveService.Instance.Save();
            Close();
            m_play();
        }

        private void Close()
        {
            // Close does not remove the Confirm and Cancel handlers. StartFlow's ClearListeners
            // drops them the next time.
            m_popup.prettyHeartTimerDelegate = null;
            m_popup.FacebookButtonClickedEvent -= HandleFacebookClicked;
            if (m_videoAttachment != null)
            {
                m_videoAttachment.onVideoFinished -= HandleVideoFinished;
                m_videoAttachment.Detach();
            }
            NewPopupService.Instance.ClosePopup(m_popup);
        }
    }
}
