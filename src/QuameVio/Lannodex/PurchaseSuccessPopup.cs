/*
 * Shows a single-item purchase confirmation with a product icon and a quantity label, and plays a
 * purchase sound when the intro starts. A second close button is wired to the same close handler
 * while the popup is enabled.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PurchaseSuccessPopup : ClosePopup
    {
        [SerializeField] private Button m_extraCloseButton;
        [SerializeField] private Text m_coinQuantityText;
        [SerializeField] private Image m_itemImage;

        [SerializeField] private AudioClip m_purchaseSFX;
        private int m_coinQuantity;

        /// <summary>
        /// Setting the quantity also rewrites and toggles the label. A value of 1 or less hides the
        /// label, and a value of 5 shows "x5".
        /// </summary>
        public int quantity
        {
            get { return m_coinQuantity; }
            set
            {
                m_coinQuantity = value;
                m_coinQuantityText.text = "x" + m_coinQuantity.ConvertInt();
                m_coinQuantityText.gameObject.SetActive(m_coinQuantity > 1);
            }
        }

        public Sprite productIcon
        {
            get { return m_itemImage.sprite; }
            set { m_itemImage.sprite = value; }
        }

        protected override void OnEnable()
        {
            // The extra close button is wired before the base enable runs and unwired after the
            // base disable runs, so it mirrors the base popup's close behaviour for as long as the
            // popup is enabled.
            m_extraCloseButton.onClick.AddListener(OnCloseClicked);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // The sound plays after the base intro starts, and is skipped when no clip is
            // assigned.
            PlaySFX();
        }

        private void PlaySFX()
        {
            if (m_purchaseSFX != null)
            {
                AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
            }
        }
    }
}
