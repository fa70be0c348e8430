/*
 * Shows the minimap event badge only if the manager reports an active event when Init runs. It
 * refreshes the time-left text from the manager every frame and loads the minimap scene by name
 * when tapped.
 */
using System;
using QuameVio.MinimapEvent;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>The minimap event's badge on the collection HUD: its time left; a tap opens the minimap.</summary>
    public class MinimapEventHUD : MonoBehaviour
    {
        private const string MinimapSceneName = "LannodexMiniMap";

        [SerializeField] private Text m_timerText;
        [SerializeField] private Button m_button;

        private void Awake()
        {
            // Added in Awake, so the listener is attached once for the object's life.
            m_button.onClick.AddListener(HandleButtonClicked);
        }

        public void Init(Action onInitComplete)
        {
            // isActive is read only here. If the event ends later, the badge stays visible until
            // HideHUD or the next Init.
            gameObject.SetActive(MinimapEventManager.isActive);
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public void HideHUD()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            m_timerText.text = MinimapEventManager.TimeRemainingText;
        }

        private void HandleButtonClicked()
        {
            // LoadScene defaults to single mode, replacing the current scene; the scene name must
            // be in the build settings.
            SceneManager.LoadScene(MinimapSceneName);
        }
    }
}
