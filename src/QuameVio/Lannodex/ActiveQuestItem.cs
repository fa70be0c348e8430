/*
 * Drives one active quest row in the UI. Init fills the title, description, progress text, reward
 * icons and fill meter from a Quest, then moves the row to its completed state either immediately
 * or after a short delay. The progress the player last saw is kept in PlayerPrefs per quest id.
 * This lets the meter animate from the old value to the current one, and lets a quest already seen
 * as complete skip straight to its finished state. Reset and collect clicks are forwarded as
 * events that carry this item, while outside callers drive the animator through the public trigger
 * methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class ActiveQuestItem : MonoBehaviour
    {
        [SerializeField] private Animator m_animator;
        [SerializeField] private Text m_titleText;
        [SerializeField] private Text m_descriptionText;
        [SerializeField] private Text m_progressText;
        [SerializeField] private UIImageFillMeter m_fillImage;
        [SerializeField] private Image m_rewardImage;
        [SerializeField] private Image m_rewardImageOpen;
        [SerializeField] private IconDatabase m_iconDatabase;
        [SerializeField] private Button m_resetButton;
        [SerializeField] private RewardChestTooltipButton m_toolTipButton;
        [SerializeField] private Button m_collectButton;

        [SerializeField]
        private AudioClip m_newQuestSfx;

        public Quest quest { get; private set; }
        public event Action<ActiveQuestItem> ResetEvent;
        public event Action<ActiveQuestItem> CollectEvent;

        /// <summary>
        /// Listeners are added here rather than in Init, so calling Init more than once on the same
        /// item does not stack duplicate listeners.
        /// </summary>
        void Start()
        {
            m_resetButton.onClick.AddListener(OnResetClicked);
            m_collectButton.onClick.AddListener(OnCollectClicked);
        }

        public void Init(Quest quest)
        {
            this.quest = quest;

            m_titleText.text = QuameVio.Frameworks.Localization.Localization.GetText(quest.questData.titleLocalizationId);

            // Only placeDecoration quests fill placeholders: [x] becomes the goal amount and
            // [itemName] the localized decoration name. If the decoration lookup fails, the
            // description text is left as it was.
            if (quest.questData.questType == QuestType.placeDecoration)
            {
                DecorationData data;
                if (MivilinDatabase.Instance.TryGetDecorationData(this.quest.questData.decorationId, out data))
                {
                    string decorationName = QuameVio.Frameworks.Localization.Localization.GetText(data.nameLocalizationId);
                    m_descriptionText.text = QuameVio.Frameworks.Localization.Localization.GetText(quest.questData.descriptionLocalizationId).Replace("[x]", this.quest.questData.goalAmount.ToString()).Replace("[itemName]", decorationName);
                }
            }
            else
            {
                m_descriptionText.text = QuameVio.Frameworks.Localization.Localization.GetText(quest.questData.descriptionLocalizationId);
            }

            // For example, progress 3 with goal 10 shows "3/10".
            m_progressText.text = string.Format("{0}/{1}", quest.progress, quest.questData.goalAmount);

            SetRewardIcon(quest.questData.rewardType);

            m_toolTipButton.SetChestType(quest.questData.rewardType);

            // The previously seen value is read before it is overwritten below. For example, last
            // seen 4, now 7, goal 10 makes the meter start at 0.4 and fill to 0.7.
            var lastSeenProgress = PlayerPrefs.GetInt("lastSeenProgress_" + quest.questData.id, 0);
            m_fillImage.SetInitialValue(lastSeenProgress / (float)quest.questData.goalAmount);
            m_fillImage.fillAmount = quest.progress / (float)quest.questData.goalAmount;

            // Stored now so that the next Init on this quest animates from the current progress.
            PlayerPrefs.SetInt("lastSeenProgress_" + quest.questData.id, quest.progress);

            // Collecting stays disabled until Complete or InstantComplete enables it.
            m_collectButton.interactable = false;

            // A quest already seen as complete jumps to its finished state. A quest that only now
            // reached its goal (for example last seen 8, now 10, goal 10) runs Complete after 0.5
            // seconds. Complete is called by name through Invoke, so renaming that method silently
            // breaks this path.
            if (lastSeenProgress >= quest.questData.goalAmount)
            {
                InstantComplete();
            }
            else if (quest.progress >= quest.questData.goalAmount)
            {
                Invoke("Complete", 0.5f);
            }
        }

        public void SetCanReset(bool canReset)
        {
            m_resetButton.gameObject.SetActive(canReset);
        }

        /// <summary>
        /// Jeweled uses the EventChest icon names. Any other chest type leaves both sprites
        /// unchanged.
        /// </summary>
        private void SetRewardIcon(ChestType chestType)
        {
            if (chestType == ChestType.Wood)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("WoodChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("WoodChest_Open");
            }
            else if (chestType == ChestType.Silver)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("SilverChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("SilverChest_Open");
            }
            else if (chestType == ChestType.Gold)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("GoldChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("GoldChest_Open");
            }
            else if (chestType == ChestType.Jeweled)
            {
                m_rewardImage.sprite = m_iconDatabase.GetIcon("EventChest");
                m_rewardImageOpen.sprite = m_iconDatabase.GetIcon("EventChest_Open");
            }
        }

        public void Close()
        {
            m_animator.SetTrigger("Close");
        }

        public void SetNewQuest(bool isNew)
        {
            m_animator.SetBool("NewQuest", isNew);

            if (isNew)
            {
                AudioManager.instance.PlaySoundEffect(m_newQuestSfx);
            }
        }

        public void ResetAnimation()
        {
            m_animator.SetTrigger("Reset");
        }

        /// <summary>
        /// Both completion paths enable the collect button and stop the closed reward image from
        /// taking raycasts; they differ only in the animator trigger.
        /// </summary>
        private void Complete()
        {
            m_animator.SetTrigger("Complete");
            m_collectButton.interactable = true;
            m_rewardImage.raycastTarget = false;
        }

        private void InstantComplete()
        {
            m_animator.SetTrigger("InstantComplete");
            m_collectButton.interactable = true;
            m_rewardImage.raycastTarget = false;
        }

        /// <summary>
        /// The null check keeps a click with no subscribers from throwing.
        /// </summary>
        private void OnResetClicked()
        {
            if (ResetEvent != null)
                ResetEvent(this);
        }

        private void OnCollectClicked()
        {
            if (CollectEvent != null)
                CollectEvent(this);
        }
    }
}
