/*
 * Lists the friends who can currently receive a life as toggle rows, tracks the chosen ids, and
 * sends lives to them when the button is pressed. OnIntroStart builds fresh lists and rows each
 * time the popup opens. OnOutroEnd destroys those rows and removes the select-all listeners, so
 * each opening is paired with a cleanup. Row toggles and the select-all toggle both update
 * m_sendHeartsToFriendsList and then the send button state. The popup closes itself when the send
 * request's callback returns.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using UnityEngine.UI;
using Facebook.Unity;


namespace QuameVio.Lannodex
{
    public class SendLivesPopup : ClosePopup
    {
        [SerializeField] private Transform m_sendLivesParent;
        [SerializeField] private SendLivesItem m_sendLivesItemPrefab;
        [SerializeField] private GridLayoutGroup m_sendLivesGrid;
        [SerializeField] private Transform m_noFriendsParent;
        [SerializeField] private Toggle m_selectAllToggle;
        [SerializeField] private Button m_sendLivesButton;
        [SerializeField] private GameObject m_sendLivesGraphic_enabled;
        [SerializeField] private GameObject m_sendLivesGraphic_disabled;

        [SerializeField] private AudioClip m_sendSfx;

        /// <summary>
        /// Rows created for the current opening; OnOutroEnd destroys them.
        /// </summary>
        private List<SendLivesItem> createdItems;

        private List<string> m_facebookIds;
        /// <summary>
        /// Ids chosen to receive a life. HandleToggleEvent keeps each id in the list at most once.
        /// </summary>
        private List<string> m_sendHeartsToFriendsList;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // New lists on every opening, so selections from a previous showing never carry over.
            m_sendHeartsToFriendsList = new List<string>();
            createdItems = new List<SendLivesItem>();

            // Keys are friend ids and values are display names, matching how CreateSendLifeItem is
            // called below.
            Dictionary<string, string> facebookInfo = FbService.instance.Friends;
            if (m_selectAllToggle)
            {
                // Reset before the listener is attached below, so this change does not run the
                // select-all handler.
                m_selectAllToggle.isOn = false;
            }
            // The button and select-all are enabled whenever any friend exists, even if none
            // passes CanSendLifeToFriend and no row is created. With nothing selected, a button
            // press does nothing.
            if (facebookInfo.Count > 0)
            {
                m_noFriendsParent.gameObject.SetActive(false);
                m_sendLivesButton.interactable= true;
                m_selectAllToggle.interactable = true;

                m_selectAllToggle.onValueChanged.AddListener(HandleSelectAllToggleEvent);
                foreach (KeyValuePair<string, string> kvp in facebookInfo)
                {
                    // Only friends who can currently receive a life get a row.
                    if (FbService.instance.CanSendLifeToFriend(kvp.Key))
                    {
                        CreateSendLifeItem(kvp.Key, kvp.Value);
                    }
                }
            }
            else
            {
                m_noFriendsParent.gameObject.SetActive(true);
                m_selectAllToggle.interactable = false;
                m_sendLivesButton.interactable = false;
            }
        }


        protected override void OnOutroEnd()
        {
            if (m_selectAllToggle == null)
            {
                LogIt.Error(this, "null m_selectAllToggle on the SendLivesPopup");
            }
            else if (m_selectAllToggle.onValueChanged == null)
            {
                LogIt.Error(this, "Unexpected null onValueChanged");
            }
            else
            {
                // Removes the select-all listener added in OnIntroStart, so the next opening adds
                // it exactly once.
                m_selectAllToggle.onValueChanged.RemoveAllListeners();
            }
            if (createdItems == null)
            {
                LogIt.Error(this, "null createdItems");
            }
            else
            {
                // Entries that were already destroyed are skipped.
                for (int i = 0; i < createdItems.Count; i++)
                {
                    if (createdItems[i] != null && createdItems[i].gameObject != null)
                    {
                        Destroy(createdItems[i].gameObject);
                    }
                }
            }
            base.OnOutroEnd();
        }

        #region Handler Methods

        public void HandleSendLivesButtonClick()
        {
            if (m_sendHeartsToFriendsList == null)
            {
                LogIt.Error(this, "null m_sendHeartsToFriendsList");
                return;
            }
            // With an empty selection the click does nothing.
            if (m_sendHeartsToFriendsList.Count > 0)
            {
                if (AudioManager.instance == null)
                {
                    LogIt.Error(this, "null AudioManager");
                }
                else
                {
                    AudioManager.instance.PlaySoundEffect(m_sendSfx);
                }
                
                if (FbService.instance == null)
                {
                    LogIt.Error(this, "null FbService");
                }
                else
                {
                    // The callback closes the popup once the send request returns.
                    FbService.instance.SendHeartsToListOfFriends(m_sendHeartsToFriendsList, HandleHeartsSendToFriends);
                }
                if (TransactionalManager.instance == null)
                {
                    LogIt.Error(this, "null TransactionalManager");
                }
                else
                {
                    // The notifications are requested right after the send request, without
                    // waiting for its result.
                    TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent, m_sendHeartsToFriendsList);
                }
            }
        }

        /// <summary>
        /// creates a send life item
        /// </summary>
        /// <param name="fbId">facebook id of the player</param>
        /// <param name="fbName">facebook name of the player</param>
        private void CreateSendLifeItem(string fbId, string fbName)
        {
            // Rows are parented to the grid so its layout positions them. Scale and local position
            // are reset after instantiation.
            SendLivesItem item = Instantiate(m_sendLivesItemPrefab, m_sendLivesGrid.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            // Each row reports its toggle changes to HandleToggleEvent together with the row's id.
            item.ToggleEvent += HandleToggleEvent;
            item.UpdatePlayerInfo(fbId, fbName);

            createdItems.Add(item);
        }

        /// <summary>
        /// Handles the toggle on the item being triggered
        /// </summary>
        /// <param name="isActive">bool if it is active or not</param>
        /// <param name="fbId">the facebook id of the player</param>
        private void HandleToggleEvent(bool isActive, string fbId)
        {
            if (isActive)
            {
                // The item may fire its event twice; the id is listed once, so one untick removes it.
                if (!m_sendHeartsToFriendsList.Contains(fbId))
                    m_sendHeartsToFriendsList.Add(fbId);
            }
            else
            {
                // List.Remove does nothing when the id is absent, so clearing a row that was never
                // selected is harmless.
                m_sendHeartsToFriendsList.Remove(fbId);
            }

            ToggleSendButtonState();
        }

        /// <summary>
        /// handles the select all event for the player
        /// </summary>
        /// <param name="isActive"></param>
        private void HandleSelectAllToggleEvent(bool isActive)
        {
            if (isActive)
            {
                // If rows forward their toggle changes through ToggleEvent, the selection list is
                // updated row by row inside these loops. The button state is then refreshed once
                // more at the end.
                for (int i = 0; i < createdItems.Count; i++)
                {
                    createdItems[i].ActivateItem();
                }
            }
            else
            {
                for (int i = 0; i < createdItems.Count; i++)
                {
                    createdItems[i].DisableItem();
                }
            }

            ToggleSendButtonState();
        }

        private void ToggleSendButtonState()
        {
            // if there is at least 1 friend to send hearts to, enable the button. Otherwise, disable it.
            if(m_sendHeartsToFriendsList.Count > 0)
            {
                // Each reference is checked separately, so one missing graphic does not stop the
                // others from updating.
                if(m_sendLivesButton)
                {
                    m_sendLivesButton.interactable = true;
                }
                if (m_sendLivesGraphic_enabled)
                {
                    m_sendLivesGraphic_enabled.SetActive(true);
                }
                if (m_sendLivesGraphic_disabled)
                {
                    m_sendLivesGraphic_disabled.SetActive(false);
                }
            }
            else
            {
                if (m_sendLivesButton)
                {
                    m_sendLivesButton.interactable = false;
                }
                if (m_sendLivesGraphic_enabled)
                {
                    m_sendLivesGraphic_enabled.SetActive(false);
                }
                if (m_sendLivesGraphic_disabled)
                {
                    m_sendLivesGraphic_disabled.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Closes the popup once the hearts have been sent to the friends
        /// </summary>
        /// <param name="result"></param>
        private void HandleHeartsSendToFriends(IAppRequestResult result)
        {
            // The send result is not inspected; the popup closes whatever the result contains.
            DispatchCloseEvent();
        }

        #endregion

    }
}
