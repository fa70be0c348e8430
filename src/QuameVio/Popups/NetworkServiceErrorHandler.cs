using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Popups
{
    /// <summary>Tells the player the game could not reach the network, with the no-internet popup.</summary>
    public static class NetworkServiceErrorHandler
    {
        /// <summary>Opens the popup; closing it calls onClose, when given.</summary>
        public static void CallGenericNoInternetEvent(Action onClose)
        {
            ClosePopup popup = NewPopupService.Instance.GetPopup<ClosePopup>("NoInternetPopup");
            Action handleClose = null;
            handleClose = () =>
            {
                popup.CloseEvent -= handleClose;
                NewPopupService.Instance.ClosePopup(popup);
                onClose?.Invoke();
            };
            popup.CloseEvent += handleClose;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }
}
