using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The super meter in a level: how full it is, its button (fire when full, buy a fill
    /// otherwise), and its lock until a level is completed.
    /// </summary>
    public class SuperMeterHud : MonoBehaviour
    {
        [SerializeField] private Button m_superButton;
        [SerializeField] private Image m_fillImage;
        [SerializeField] private GameObject m_lockObject;
        [SerializeField] private Text m_lockText;
        [SerializeField] private Animator m_animator;

        private float m_superValue;
        private bool m_isLocked;

        public event Action Clicked;

        public float superValue
        {
            get { return m_superValue; }
            set
            {
                m_superValue = value;
                m_fillImage.fillAmount = value;
            }
        }

        public BubbleColorMask color { get; set; }

        public int requiredLevelToBeatToUnlock
        {
            set { m_lockText.text = value.ToString(); }
        }

        public bool isLocked
        {
            get { return m_isLocked; }
            set
            {
                m_isLocked = value;
                m_lockObject.SetActive(value);
                m_superButton.interactable = !value;
            }
        }

        public Transform SuperButtonTransform
        {
            get { return m_superButton.transform; }
        }

        private void Awake()
        {
            // The meter shows its value from the start; it is told only of later changes.
            m_fillImage.fillAmount = m_superValue;
            m_superButton.onClick.AddListener(HandleClicked);
        }

        /// <summary>Shows the super fill booster that started the level full.</summary>
        public void ActivateExtraSuperFill()
        {
            m_animator.SetTrigger("ExtraFill");
        }

        public void Begin()
        {
            m_superButton.interactable = !m_isLocked;
        }

        public void Finish()
        {
            m_superButton.interactable = false;
        }

        private void HandleClicked()
        {
            Clicked?.Invoke();
        }
    }
}
