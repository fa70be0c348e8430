/*
 * Shows one selectable friend row in the send-lives list: a name, a profile picture fetched
 * asynchronously, and a toggle whose changes are reported with the stored id through ToggleEvent.
 * ActivateItem and DisableItem set the toggle and raise its change event themselves, so the
 * toggle's listeners also run when the whole list is selected or cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class SendLivesItem : MonoBehaviour
    {
        [SerializeField] private Text m_playerName;
        [SerializeField] private Image m_playerProfilePic;
        [SerializeField] private Toggle m_toggleItem;

        public System.Action<bool, string> ToggleEvent;

        private string m_facebookId;

        public void UpdatePlayerInfo(string fbId, string playerName)
        {
            m_facebookId = fbId;
            m_playerName.text = playerName;

            // The picture arrives later through the callback, which ignores a null texture or a
            // missing image component.
            FbService.instance.GetProfilePicture(m_facebookId, HandleGetPictureCallback);
        }

        public void HandleToggleClicked(bool value)
        {
            if (ToggleEvent != null)
            {
                // Reports the id stored by UpdatePlayerInfo, which is null if that has not been
                // called yet.
                ToggleEvent.Invoke(value, m_facebookId);
            }
        }

        private void HandleGetPictureCallback(string facebookID, Texture2D image)
        {
            if (image != null && m_playerProfilePic != null)
            {
                image.filterMode = FilterMode.Trilinear;
                // The sprite covers the whole texture with a centred pivot.
                m_playerProfilePic.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        public void ActivateItem()
        {
            m_toggleItem.isOn = true;
            // If the prefab also wires this event to HandleToggleClicked, the id is reported twice;
            // the popup lists it once.
            m_toggleItem.onValueChanged.Invoke(true);
        }

        public void DisableItem()
        {
            // Clears the toggle and raises its change event, the same way ActivateItem does for
            // selection.
            m_toggleItem.isOn = false;
            m_toggleItem.onValueChanged.Invoke(false);
        }
    }
}
