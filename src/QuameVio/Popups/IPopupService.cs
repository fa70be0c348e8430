using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Popups
{
    /// <summary>
    /// Opens and closes the game's popups by name; the front popup is the active one.
    /// </summary>
    public interface IPopupService
    {
        AnimatorPopup activePopup { get; }

        bool isTransitioning { get; }

        Transform attachPoint { get; }

        T GetPopup<T>(string popupName) where T : AnimatorPopup;

        void OpenAndGoToFrontOfQueue(AnimatorPopup popup);

        void OpenAndCloseOthers(AnimatorPopup popup);

        void ClosePopup(AnimatorPopup popup);

        void CloseAllPopups();
    }
}
