/*
 * Shows progress of the essential file download in a popup. After the intro starts, LateUpdate
 * copies the download ratio into the fill meter each frame and, until all files are in, rotates
 * random messages every m_messageWaitTime seconds. The OK button is hidden at intro unless
 * isDismissableBeforeFinishing is set; it appears once all files are downloaded, and clicking it
 * closes the popup.
 */
#region Usings
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
#endregion
#region Class

namespace QuameVio.Lannodex
{
	public class LoadingBarPopup : ClosePopup
	{
		#region inspector fields
		[SerializeField] private UnityEngine.UI.Button m_okButton;
		[SerializeField] private ImageFillMeter m_loadingBarMeter;

		[SerializeField] private UITextLocalizer m_messageLocalizer;
		[SerializeField] private string[] m_messageTextKeys;
		[SerializeField] private float m_messageWaitTime;
		#endregion
		#region locals
		private List<string> m_usableMessageKeys;
		private float m_messageTimer;
		/// <summary>
		/// Starts as true so that LateUpdate does nothing until OnIntroStart clears it.
		/// </summary>
		private bool m_areFilesDownloaded = true;
		public bool isDismissableBeforeFinishing = false; //flag to enable/disable ok button at the start
		#endregion
		#region overrides
		protected override void OnEnable()
		{
			base.OnEnable();
			m_messageTimer = m_messageWaitTime;
			// Works on a copy, so removing shown keys never changes the serialized array;
			// RandomizeMessageText needs at least one key in it.
			m_usableMessageKeys = new List<string>(m_messageTextKeys);

			RandomizeMessageText();

			if(m_okButton)
			{
				m_okButton.onClick.AddListener(HandleOkButtonClick);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(m_okButton)
			{
				m_okButton.onClick.RemoveListener(HandleOkButtonClick);
			}
		}
		#endregion
		#region base.OnIntroStart
		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			if(m_okButton)
			{
				m_okButton.gameObject.SetActive(isDismissableBeforeFinishing);
			}

			m_areFilesDownloaded = false;
		}
		#endregion
		#region MonoBehaviour
		// Update is called once per frame
		void LateUpdate()
		{
			if (m_areFilesDownloaded)
			{
				return;
			}

			m_loadingBarMeter.fillAmount = EssentialCDNFilesManager.DownloadRatio;

			if (EssentialCDNFilesManager.AreAllFilesDownloaded)
			{
				if(m_okButton)
				{
					m_okButton.gameObject.SetActive(true);
				}
			}
			else
			{
				// The countdown only runs while downloads are incomplete; with a 3-second wait
				// time, a new message appears about every 3 seconds.
				m_messageTimer -= Time.deltaTime;
				if (m_messageTimer <= 0f)
				{
					m_messageTimer = m_messageWaitTime;
					RandomizeMessageText();
				}
			}
		}
		#endregion
		#region random message logic
		void RandomizeMessageText()
		{
			// Keys are drawn without replacement, so each key is shown once before any key
			// repeats.
			string currentKey = m_usableMessageKeys[UnityEngine.Random.Range(0, m_usableMessageKeys.Count)];
			m_usableMessageKeys.Remove(currentKey);

			m_messageLocalizer.id = currentKey;

			if(m_usableMessageKeys.Count == 0)
			{
				// The refill drops the key just shown so it does not appear twice in a row, unless
				// it is the only key. Example: with keys A, B, C shown in the order A, B, C, the
				// pool refills as A, B.
				m_usableMessageKeys = new List<string>(m_messageTextKeys);
				if(m_usableMessageKeys.Count > 1)
				{
					m_usableMessageKeys.Remove(currentKey);
				}
			}
		}
		#endregion

		#region listener methods
		private void HandleOkButtonClick()
		{
			OnCloseClicked();
		}
		#endregion
	}
}
#endregion
