/*
 * Logs in through FbService, subscribing to its success, failure and cancel events for the
 * attempt. On success it stores the user ID, starts a player-data sync, marks the login successful
 * and publishes a quest event. The sync result then decides between ending and showing a one-time
 * coin reward popup. Confirming that popup grants the coins, records the reward as earned, saves
 * and ends. Every path finishes in EndFlow, which clears isActive and raises FinishEvent with this
 * controller.
 */
using System;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public class FacebookLoginFlowController
    {
        /// <summary>
        /// Permissions passed to FbService.Login.
        /// </summary>
        string[] mivilinDesiredPermissions =
        {
            "public_profile",
            "email",
            "user_friends",
        };

        /// <summary>
        /// Read once after a successful sync, so the popup's displayed quantity and the coins
        /// granted on confirm are the same number.
        /// </summary>
        private int m_facebookLoginRewardAmount;

        private LannodexSaveService SaveService{
            get 
            {
                return LannodexSaveService.Instance;
            }
        }
	
        private IPopupService PopupService
        {
            get
            {
                return NewPopupService.Instance;
            }
        }

        public event Action<FacebookLoginFlowController> FinishEvent;

        public bool isActive { get; private set; }
        public bool isFacebookLoginSuccessful { get; private set; }

        public void StartFlow()
        {
            isActive = true;
            StartFacebookLoginFlow();
        }

        void EndFlow()
        {
            isActive = false;
            if (FinishEvent != null)
                FinishEvent(this);
        }

        void StartFacebookLoginFlow()
        {
            FbService.instance.LoginSuccessEvent += OnFacebookLoginSuccess;
            FbService.instance.LoginFailedEvent += OnFacebookLoginFailed;
            FbService.instance.LoginCancelledEvent += OnFacebookLoginCanceled;
            FbService.instance.Login(mivilinDesiredPermissions);
        }

        void OnFacebookLoginSuccess()
        {
            SaveService.SetFacebookUser(FbService.instance.UserID);
            SaveService.SyncPlayerData(OnSyncPlayerDataResult);
            // Stays true even if the following sync fails; only failure or cancel of the login
            // sets it false.
            isFacebookLoginSuccessful = true;
            // try publishing facebook login quest
            QuestEventBus.Publish(QuestEventBus.EventType.SOCIAL_FACEBOOK_CONNECT_QUEST_SUCCESSFUL, 1, null);
        }

        void OnSyncPlayerDataResult(bool isSuccessful)
        {
            // The login handlers stay subscribed until the sync reports back, and they are removed
            // whatever the result.
            EndFacebookLoginFlow();

            if (isSuccessful)
            {
                m_facebookLoginRewardAmount = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
                // No popup if the reward was already earned or the configured amount is zero or
                // negative. For example, a constant of 0 ends the flow directly.
                if (SaveService.playerData.earnedFacebookIncent || m_facebookLoginRewardAmount <= 0)
                {
                    EndFlow();
                }
                else
                {
                    OpenFacebookLoginIncentivePopup();
                }
            }
            else
            {
                Debug.LogWarning("Syncing Failed.");
                EndFlow();
            }
        }

        /// <summary>
        /// Failure and cancel take the same path: unsubscribe, then finish with
        /// isFacebookLoginSuccessful false.
        /// </summary>
        void OnFacebookLoginFailed(string errorMessage)
        {
            isFacebookLoginSuccessful = false;
            EndFacebookLoginFlow();
            EndFlow();
        }

        void OnFacebookLoginCanceled()
        {
            isFacebookLoginSuccessful = false;
            EndFacebookLoginFlow();
            EndFlow();
        }

        void EndFacebookLoginFlow()
        {
            FbService.instance.LoginSuccessEvent -= OnFacebookLoginSuccess;
            FbService.instance.LoginFailedEvent -= OnFacebookLoginFailed;
            FbService.instance.LoginCancelledEvent -= OnFacebookLoginCanceled;
        }

        void OpenFacebookLoginIncentivePopup()
        {
            PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
            popup.CloseEvent += OnFacebokLoginIncentivePopupConfirmClicked;
            popup.quantity = m_facebookLoginRewardAmount;

            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        void OnFacebokLoginIncentivePopupConfirmClicked()
        {
            // Set before saving, so the persisted data carries it and a later flow skips the popup
            // through the check in OnSyncPlayerDataResult.
            SaveService.playerData.earnedFacebookIncent = true;
            MivilinInventory.AddCoins(m_facebookLoginRewardAmount, CoinEffector.GIFTFBCONNECT);
            SaveService.Save(true);

            // The popup is closed and unsubscribed before FinishEvent fires, so listeners see no
            // reward popup still hooked up.
            CloseFacebookLoginIncentivePopup();
            EndFlow();
        }

        void CloseFacebookLoginIncentivePopup()
        {
            PurchaseSuccessPopup popup = PopupService.GetPopup<PurchaseSuccessPopup>("FacebookLoginRewardPopup");
            popup.CloseEvent -= OnFacebokLoginIncentivePopupConfirmClicked;
            PopupService.ClosePopup(popup);
        }
    }
}
