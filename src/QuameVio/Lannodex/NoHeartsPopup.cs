/*
 * Runs the out-of-hearts popup. When the intro starts, it picks between a layout that offers the
 * Facebook incentive and the regular layout, shows the friend heart-request button only when the
 * Facebook service reports a login, and writes the player's coin count. While the popup is active,
 * Update rewrites the heart timer text every frame from a delegate that the caller supplies. The
 * regular buy button goes through the base confirm path. The Facebook button raises
 * FacebookButtonClickedEvent for the caller to handle.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class NoHeartsPopup : BubbleShooter.ConfirmCancelPopup
    {
        public delegate string PrettyHeartTimerStringDelegate();

        [SerializeField] private Text m_playerCoinText;
        [SerializeField] private Text m_heartTimerText;
        [SerializeField] private Button m_heartRequestButton;
        [SerializeField] private Button m_facebookButton;
        [SerializeField] private GameObject m_neverFacebookObject;
        [SerializeField] private GameObject m_regularObject;

        public Transform attachPoint;
        /// <summary>
        /// While this is null, Update leaves the timer text as it is.
        /// </summary>
        public PrettyHeartTimerStringDelegate prettyHeartTimerDelegate;

        public event Action FacebookButtonClickedEvent;

        public bool EarnedFacebookIncent { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_facebookButton)
            {
                // The listener is added on enable and removed on disable, so re-enabling the popup
                // never registers the handler twice.
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
            }
        }

        protected override void OnIntroStart()
        {
            // The regular layout is used once the incentive has been earned or when the player is
            // flagged as a minor. Otherwise the Facebook offer layout is shown.
            if (EarnedFacebookIncent || CoppaCompliance.IsMinor)
            {
                m_neverFacebookObject.SetActive(false);
                m_regularObject.SetActive(true);
            }
            else
            {
                m_neverFacebookObject.SetActive(true);
                m_regularObject.SetActive(false);

            }

            if (FbService.instance.IsLoggedIn)
            {
                m_heartRequestButton.gameObject.SetActive(true);

            }
            else
            {
                m_heartRequestButton.gameObject.SetActive(false);
            }
            m_playerCoinText.text = LannodexSaveService.Instance.playerData.GetCoins().ConvertInt();

            // The layout and the texts are set before the base intro runs.
            base.OnIntroStart();
        }

        protected override void Update()
        {
            base.Update();

            if (prettyHeartTimerDelegate != null)
            {
                // The delegate is called once per frame, so it should be cheap.
                m_heartTimerText.text = prettyHeartTimerDelegate.Invoke();
            }

        }

        public void HandleRegularBuyButtonClick()
        {
            // Sends the regular purchase through the same handling as the base popup's confirm
            // button.
            OnConfirmClicked();
        }

        public void HandleHeartRequestClickEvent()
        {
            FbService.instance.AskFriendsForHearts();
        }

        private void HandleFacebookButtonClick()
        {
            // When nothing has subscribed, clicking the Facebook button does nothing.
            if (FacebookButtonClickedEvent != null)
            {
                FacebookButtonClickedEvent();
            }
        }
    }
}
