/*
 * Adds a cancel button to the confirm popup, raising CancelEvent while the popup is enabled; the
 * listener is added in OnEnable and removed in OnDisable, after the base popups' own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A popup with confirm and cancel buttons, raising ConfirmEvent and CancelEvent.
    /// </summary>
    public class ConfirmCancelPopup : ConfirmPopup
    {
        [SerializeField] private Button m_cancelButton;

        public event Action CancelEvent;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_cancelButton.onClick.AddListener(OnCancelClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_cancelButton.onClick.RemoveListener(OnCancelClicked);
        }

        protected virtual void OnCancelClicked()
        {
            if (CancelEvent != null)
            {
                CancelEvent();
            }
        }

        /// <summary>
        /// CancelEvent is cleared first, then the base class clears ConfirmEvent and, after it,
        /// CloseEvent.
        /// </summary>
        public override void ClearListeners()
        {
            CancelEvent = null;
            base.ClearListeners();
        }
    }
}
