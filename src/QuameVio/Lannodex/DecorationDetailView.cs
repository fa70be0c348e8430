/*
 * Shows one decoration's name and price from its DecorationDetailViewModel and hides itself when
 * either button is pressed. Buy compares the saved coin count with the model's Price. If there are
 * too few coins, it calls the coin-shop action and the panel stays open. Otherwise it hides and
 * then calls the buy action. Cancel hides and then calls the cancel action, and any property
 * change redraws both texts.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The decoration's purchase panel: its name and price; Buy pays when the coins suffice and
    /// asks for the coin shop when they don't.
    /// </summary>
    public class DecorationDetailView : BaseView<DecorationDetailViewModel>
    {
        [SerializeField] private Text m_nameText;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Button m_buyButton;
        [SerializeField] private Button m_cancelButton;

        /// <summary>
        /// If no model has been set by the first frame, the panel hides itself, since both button
        /// handlers and RefreshView read ViewModel.
        /// </summary>
        private void Start()
        {
            if (ViewModel == null)
            {
                HideView();
            }
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable, so each time the panel is shown it
        /// has one pair registered.
        /// </summary>
        private void OnEnable()
        {
            m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            m_cancelButton.onClick.AddListener(HandleCancelButtonClick);
        }

        private void OnDisable()
        {
            m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            m_cancelButton.onClick.RemoveListener(HandleCancelButtonClick);
        }

        public void HideView()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the label changes: the model's Price is untouched, so the buy check still uses the
        /// model's number, and the next RefreshView writes the real price back.
        /// </summary>
        public void ForcePriceForFTUE(string priceText)
        {
            m_priceText.text = priceText;
        }

        private void HandleBuyButtonClick()
        {
            // The check is strictly less-than. Example: 40 coins against a price of 50 opens the
            // coin shop; 50 coins against 50 goes on to buy.
            if (LannodexSaveService.Instance.playerData.GetCoins() < ViewModel.Price)
            {
                ViewModel.OpenCoinShopAction();
                return;
            }
            // The panel is already inactive when the buy callback runs.
            HideView();
            ViewModel.BuyAction();
        }

        private void HandleCancelButtonClick()
        {
            HideView();
            ViewModel.CancelAction();
        }

        protected override void RefreshView()
        {
            m_nameText.text = Localization.GetText(ViewModel.DecorationData.nameLocalizationId);
            m_priceText.text = ViewModel.Price.ConvertInt();
        }

        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }
    }
}
