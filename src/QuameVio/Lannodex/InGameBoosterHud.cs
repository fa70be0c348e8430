using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The boosters used during a level: a button each with how many the player has, locked until
    /// its level is completed. A tap asks for the booster.
    /// </summary>
    public class InGameBoosterHud : MonoBehaviour
    {
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        [SerializeField] private Button m_rainbowBubbleButton;
        [SerializeField] private Button m_verticalZapButton;
        [SerializeField] private Button m_horizontalZapButton;
        [SerializeField] private Button m_colorClearButton;
        [SerializeField] private Text m_rainbowBubbleCountText;
        [SerializeField] private Text m_verticalZapCountText;
        [SerializeField] private Text m_horizontalZapCountText;
        [SerializeField] private Text m_colorClearCountText;

        private bool m_isOn;

        public event Action RainbowBubbleRequested;
        public event Action VerticalZapRequested;
        public event Action HorizontalZapRequested;
        public event Action ColorClearRequested;

        public Button rainbowBubbleButton
        {
            get { return m_rainbowBubbleButton; }
        }

        public Button verticalZapButton
        {
            get { return m_verticalZapButton; }
        }

        public Button horizontalZapButton
        {
            get { return m_horizontalZapButton; }
        }

        public Button colorClearButton
        {
            get { return m_colorClearButton; }
        }

        private void Awake()
        {
            // Added once and never removed; each tap only raises the matching event.
            m_rainbowBubbleButton.onClick.AddListener(() => RainbowBubbleRequested?.Invoke());
            m_verticalZapButton.onClick.AddListener(() => VerticalZapRequested?.Invoke());
            m_horizontalZapButton.onClick.AddListener(() => HorizontalZapRequested?.Invoke());
            m_colorClearButton.onClick.AddListener(() => ColorClearRequested?.Invoke());
        }

        public void Setup()
        {
            Refresh();
        }

        public void Begin()
        {
            // The buttons work only between Begin and Finish; Setup alone shows the counts with
            // every button off.
            m_isOn = true;
            Refresh();
        }

        public void Finish()
        {
            m_isOn = false;
            Refresh();
        }

        private void Update()
        {
            // Refreshed every frame, so counts and locks follow the inventory without any event.
            Refresh();
        }

        /// <summary>Counts from the inventory; a button works while the HUD is on and the booster unlocked.</summary>
        private void Refresh()
        {
            LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
            // The index is zero-based, so +1 makes it a count: index 4 gives 5 levels completed.
            int levelsCompleted = playerData.highestLevelCompletedIndex + 1;
            Show(m_rainbowBubbleButton, m_rainbowBubbleCountText, BoosterType.RainbowBubble, playerData, levelsCompleted);
            Show(m_verticalZapButton, m_verticalZapCountText, BoosterType.VerticalZap, playerData, levelsCompleted);
            Show(m_horizontalZapButton, m_horizontalZapCountText, BoosterType.HorizontalZap, playerData, levelsCompleted);
            Show(m_colorClearButton, m_colorClearCountText, BoosterType.ColorClear, playerData, levelsCompleted);
        }

        private void Show(Button button, Text countText, BoosterType type, LannodexPlayerData playerData, int levelsCompleted)
        {
            bool locked = m_boosterDatabase.BoosterIsLocked(type, levelsCompleted);
            button.interactable = m_isOn && !locked;
            // A locked booster shows "locked" in place of its count.
            countText.text = locked ? "locked" : playerData.boosterInventory.GetQuantity(type).ToString();
        }
    }
}
