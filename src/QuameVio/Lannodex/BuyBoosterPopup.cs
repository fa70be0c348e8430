using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>Offers one booster for coins: its icon, its price and the player's coins; confirm buys.</summary>
    public class BuyBoosterPopup : ConfirmCancelPopup
    {
        [SerializeField] private Image m_boosterImage;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Text m_coinsText;
        [SerializeField] private Transform m_attachPoint;
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        [SerializeField] private IconDatabase m_iconDatabase;

        /// <summary>Where a video offer for the booster is shown.</summary>
        public Transform attachPoint
        {
            get { return m_attachPoint; }
        }

        public void DisplayBooster(BoosterType booster, MivilinInventory inventory)
        {
            m_boosterImage.sprite = m_iconDatabase.GetIcon(booster);
            m_priceText.text = m_boosterDatabase.GetCoinCost(booster).ToString();
            m_coinsText.text = inventory.coinCount.ToString();
        }
    }
}
