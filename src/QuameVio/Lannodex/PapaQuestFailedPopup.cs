/*
 * Wraps a close popup with an extend button. Clicks are passed on as Extend while the popup is
 * enabled, and Init shows the current quest's extension price.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The timed quest ran out of time: extend it for its price in coins, or give it up.</summary>
    public class PapaQuestFailedPopup : ClosePopup
    {
        [SerializeField] private Button m_extendButton;
        [SerializeField] private Text m_extendCostText;

        public Transform movementTarget;

        public event Action Extend;

        /// <summary>
        /// The listener is added on enable and removed on disable, so opening the popup again
        /// doesn't stack handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_extendButton.onClick.AddListener(HandleExtendClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_extendButton.onClick.RemoveListener(HandleExtendClicked);
        }

        public void Init()
        {
            // Reads the price from the current quest state through PapaQuestService, so Init must
            // be called after that state exists and again if the price changes.
            m_extendCostText.text = Localization.ConvertInt(PapaQuestService.instance.GetCurrentQuestState().ExtentionCost());
        }

        private void HandleExtendClicked()
        {
            if (Extend != null)
            {
                Extend();
            }
        }
    }
}
