/*
 * Shows a finished, rewarded minimap event. Taps on its share button are passed through ShareEvent
 * to any subscriber, and the popup does no sharing of its own.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The minimap event done and rewarded; Share tells friends.</summary>
    public class LannodexMinimapEventCompletedPopup : ClosePopup
    {
        [SerializeField] private Button m_shareButton;

        public event Action ShareEvent;

        protected override void OnEnable()
        {
            base.OnEnable();
            // This is paired with the removal in OnDisable, so showing the popup again never adds
            // a second listener, and one tap raises ShareEvent once.
            m_shareButton.onClick.AddListener(HandleShareClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_shareButton.onClick.RemoveListener(HandleShareClicked);
        }

        private void HandleShareClicked()
        {
            // With no subscriber the tap is ignored instead of invoking a null delegate.
            if (ShareEvent != null)
            {
                ShareEvent();
            }
        }
    }
}
