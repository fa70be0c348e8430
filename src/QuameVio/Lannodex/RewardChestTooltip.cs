/*
 * Writes a chest's possible contents as one line of text. Coin and booster ranges are always
 * listed; unlimited hearts and a character are added only when the rewards include them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>What a chest may hold: coins, boosters, unlimited hearts and a character.</summary>
    public class RewardChestTooltip : MonoBehaviour
    {
        [SerializeField] private Text m_contentText;

        public void SetContent(PossibleRewards possibleRewards)
        {
            // For example, coins 50 to 100, boosters 1 to 2, no hearts and a character give
            // "50-100 coins, 1-2 boosters, a character".
            m_contentText.text = possibleRewards.minCoins + "-" + possibleRewards.maxCoins + " coins, " +
                                 possibleRewards.minAnyBooster + "-" + possibleRewards.maxAnyBooster + " boosters" +
                                 (possibleRewards.maxUnlimitedHearts > 0 ? ", unlimited hearts" : string.Empty) +
                                 (possibleRewards.hasNpc ? ", a character" : string.Empty);
        }
    }
}
