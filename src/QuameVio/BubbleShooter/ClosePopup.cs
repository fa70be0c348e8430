using System;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A popup with a close button. Closing only raises CloseEvent; whoever opened the popup closes it.
    /// The back key does the same while this is the active popup.
    /// </summary>
    public class ClosePopup : AnimatorPopup
    {
        [SerializeField] private Button m_closeButton;

        public event Action CloseEvent;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_closeButton.onClick.AddListener(OnCloseClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected override void Update()
        {
            base.Update();
            if (isOn && Input.GetKeyUp(KeyCode.Escape) && NewPopupService.Instance.activePopup == this)
            {
                OnBackButton();
            }
        }

        protected virtual void OnBackButton()
        {
            OnCloseClicked();
        }

        protected virtual void OnCloseClicked()
        {
            DispatchCloseEvent();
        }

        protected void DispatchCloseEvent()
        {
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }

        /// <summary>Drops every CloseEvent handler.</summary>
        public virtual void ClearListeners()
        {
            CloseEvent = null;
        }
    }
}
