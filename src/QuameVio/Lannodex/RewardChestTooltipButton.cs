/*
 * Toggles a chest's tooltip from its button. The chest type is set beforehand through
 * SetChestType. Each click refreshes the tooltip's contents from RewardSystem for that type and
 * then flips its visibility.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>A quest's chest: a tap shows what the chest may hold.</summary>
    public class RewardChestTooltipButton : MonoBehaviour
    {
        [SerializeField] private Button m_button;
        [SerializeField] private RewardChestTooltip m_tooltip;

        private ChestType m_chestType;

        /// <summary>
        /// Adding the listener on enable and removing it on disable keeps each enable from stacking
        /// another click handler.
        /// </summary>
        private void OnEnable()
        {
            m_button.onClick.AddListener(HandleButtonClick);
        }

        private void OnDisable()
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }

        public void SetChestType(ChestType chestType)
        {
            m_chestType = chestType;
        }

        private void HandleButtonClick()
        {
            m_tooltip.SetContent(RewardSystem.GetPossibleRewardsForChestType(m_chestType));
            m_tooltip.gameObject.SetActive(!m_tooltip.gameObject.activeSelf);
        }
    }
}
