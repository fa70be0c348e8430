/*
 * Adds a confirm button to the close popup: it raises ConfirmEvent while the popup is enabled, and
 * the button listener is added in OnEnable and removed in OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A popup with a confirm button that raises ConfirmEvent.
    /// </summary>
    public class ConfirmPopup : ClosePopup
    {
        [SerializeField] private Button m_confirmButton;

        public event Action ConfirmEvent;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_confirmButton.onClick.AddListener(OnConfirmClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_confirmButton.onClick.RemoveListener(OnConfirmClicked);
        }

        protected virtual void OnConfirmClicked()
        {
            if (ConfirmEvent != null)
            {
                ConfirmEvent();
            }
        }

        /// <summary>
        /// Clears ConfirmEvent, then lets ClosePopup clear CloseEvent.
        /// </summary>
        public override void ClearListeners()
        {
            ConfirmEvent = null;
            base.ClearListeners();
        }
    }
}
