using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The bubbles ran out: more for coins (confirm), once for free with its tutorial, or for a
    /// video; cancel gives up. Later purchases also give the boosters unlocked.
    /// </summary>
    public class MivilinSecondChancePopup : ConfirmCancelPopup
    {
        [SerializeField] private Text m_costText;
        [SerializeField] private Button m_freebeeButton;
        [SerializeField] private GameObject m_ftueObject;
        [SerializeField] private Button m_ftueButton;
        [SerializeField] private Text m_ftueName;
        [SerializeField] private Text m_ftueText;
        [SerializeField] private Transform m_attachPoint;
        [SerializeField] private GameObject m_rainbowBubbleBonus;
        [SerializeField] private GameObject m_verticalZapBonus;
        [SerializeField] private GameObject m_horizontalZapBonus;

        public event Action FreebeeEvent;

        public Text FTUEName
        {
            get { return m_ftueName; }
        }

        public Text FTUEText
        {
            get { return m_ftueText; }
        }

        public Transform attachPoint
        {
            get { return m_attachPoint; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_freebeeButton.onClick.AddListener(HandleFreebeeClicked);
            m_ftueButton.onClick.AddListener(OnFTUEClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_freebeeButton.onClick.RemoveListener(HandleFreebeeClicked);
            m_ftueButton.onClick.RemoveListener(OnFTUEClicked);
        }

        /// <summary>The price of this purchase and the boosters it adds, as many as are bought already.</summary>
        public void Init(int cost, int bought, BoosterDatabase boosterDatabase, int levelIndex)
        {
            m_costText.text = cost.ToString();
            m_freebeeButton.gameObject.SetActive(true);
            m_ftueObject.SetActive(true);
            m_rainbowBubbleBonus.SetActive(bought >= 1);
            m_verticalZapBonus.SetActive(bought == 2);
            m_horizontalZapBonus.SetActive(bought >= 3);
        }

        /// <summary>The tutorial is dismissed.</summary>
        public void OnFTUEClicked()
        {
            m_ftueObject.SetActive(false);
        }

        public void HideFreebee()
        {
            m_freebeeButton.gameObject.SetActive(false);
        }

        private void HandleFreebeeClicked()
        {
            FreebeeEvent?.Invoke();
        }
    }
}
