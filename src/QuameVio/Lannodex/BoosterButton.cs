using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A booster's toggle on the popup before a level: how many the player has, whether it is
    /// chosen, its lock until a level is completed, and the "free" banner of a video offer.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BoosterButton : MonoBehaviour
    {
        [SerializeField] private Text m_quantityText;
        [SerializeField] private GameObject m_activeIndicator;
        [SerializeField] private GameObject m_lockObject;
        [SerializeField] private Text m_lockText;
        [SerializeField] private GameObject m_freeBanner;

        private int m_quantity;

        public event Action Clicked;

        public bool isBoosterActive
        {
            get { return m_activeIndicator.activeSelf; }
            set { m_activeIndicator.SetActive(value); }
        }

        public int quantity
        {
            get { return m_quantity; }
            set
            {
                m_quantity = value;
                m_quantityText.text = value.ToString();
            }
        }

        public bool isLocked
        {
            set
            {
                m_lockObject.SetActive(value);
                m_button.interactable = !value;
            }
        }

        public int requiredLevelToBeatToUnlock
        {
            set { m_lockText.text = value.ToString(); }
        }

        private Button m_button
        {
            get { return GetComponent<Button>(); }
        }

        private void Awake()
        {
            m_button.onClick.AddListener(HandleClicked);
        }

        /// <summary>Chosen for the player, who cannot take it back.</summary>
        public void EnforceActive()
        {
            isBoosterActive = true;
            m_button.interactable = false;
        }

        public void ToggleFreeBanner(bool isOn)
        {
            m_freeBanner.SetActive(isOn);
        }

        private void HandleClicked()
        {
            Clicked?.Invoke();
        }
    }
}
