using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// This game's bubble shooter: its kinds of bubble, the items a level asks for, the super
    /// meter filled by pops, and the boosters loaded and used in the level.
    /// </summary>
    public class LannodexBubbleShooter : QuameVio.BubbleShooter.BubbleShooter, ICollectionBubbleShooter, ISuperBubbleShooter
    {
        [SerializeField] private RainbowRockBubble m_rainbowRockBubblePrefab;
        [SerializeField] private LannodexGlassBubble m_glassBubblePrefab;
        [SerializeField] private LannodexDuplicatorBubble m_duplicatorBubblePrefab;
        [SerializeField] private PopEffectPool m_popEffectPool;
        [SerializeField] private Transform m_collectTarget;
        [SerializeField] private float m_superFillPerBubble = 0.05f;
        [SerializeField] private float m_bonusFireworksSeconds = 2f;

        private readonly Dictionary<BoosterType, int> m_usedBoosters = new Dictionary<BoosterType, int>();
        private readonly HashSet<IBubble> m_streakBoosters = new HashSet<IBubble>();
        private ItemProgress[] m_objectives;
        private BoosterType? m_activeBooster;
        private bool m_isSuperActive;
        private int m_bubblesPoppedSinceQuest;

        public event Action<ItemProgress> CollectionCountUpdated;
        public event Action IncreasedSuperFillActivationEvent;
        public event Action BonusFireworksStartedEvent;
        public event Action ActionEvent;

        public SuperCharge super { get; } = new SuperCharge();

        public HashSet<BoosterType> prelevelBoosters { get; set; }

        public Animator starShowerAnimator { get; set; }

        /// <summary>Whether winning this level gives the rainbow chest of a mission level.</summary>
        public bool hasRainbowChest { get; private set; }

        public Dictionary<BoosterType, int> UsedBoosters
        {
            get { return m_usedBoosters; }
        }

        public bool IsSuperActive
        {
            get { return m_isSuperActive; }
        }

        public bool BoosterOrSuperIsActiveInLauncher
        {
            get { return m_isSuperActive || m_activeBooster.HasValue; }
        }

        public override void Load(ILevelData levelData, int levelIndex, bool isEditing)
        {
            base.Load(levelData, levelIndex, isEditing);
            m_usedBoosters.Clear();
            m_activeBooster = null;
            m_isSuperActive = false;
            super.value = 0f;
            hasRainbowChest = LevelMetaDatabase.IsMissionLevel(levelIndex);
        }

        protected override BaseBubble GetBubblePrefab(string kind)
        {
            switch (kind)
            {
                case "RainbowRock":
                    return m_rainbowRockBubblePrefab;
                case "Glass":
                    return m_glassBubblePrefab;
                case "Duplicator":
                    return m_duplicatorBubblePrefab;
                default:
                    return base.GetBubblePrefab(kind);
            }
        }

        /// <summary>Sets up what the level's mode asks for: the items to collect, none collected yet.</summary>
        public virtual void SetupDataForModes()
        {
            m_objectives = LannodexLevelData.GetLevelCollectObjectives(levelData) ?? new ItemProgress[0];
            foreach (ItemProgress objective in m_objectives)
            {
                CollectionCountUpdated?.Invoke(objective);
            }
        }

        /// <summary>Collect levels are won when every item is in; the others when the board is clear.</summary>
        protected override bool AreGoalsMet()
        {
            if (levelData.GameMode == GameMode.PopBubbles.ToString())
            {
                return base.AreGoalsMet();
            }
            return m_objectives != null && m_objectives.All(o => o.currentQuantity >= o.totalQuantity);
        }

        protected override void OnBubblePopped(IBubble bubble)
        {
            Collect(bubble);
            m_bubblesPoppedSinceQuest++;
            if (super.supersAreEnabled && !super.isFull)
            {
                super.value += m_superFillPerBubble;
            }
        }

        protected override void OnBubbleDropped(IBubble bubble)
        {
            Collect(bubble);
        }

        private void Collect(IBubble bubble)
        {
            var held = bubble as BaseBubble;
            ItemProgress objective = m_objectives == null || held == null
                ? null
                : m_objectives.FirstOrDefault(o => o.stringId == held.itemId && o.currentQuantity < o.totalQuantity);
            if (objective != null)
            {
                m_popEffectPool.Spawn(held.transform.position, m_collectTarget);
                objective.currentQuantity++;
                CollectionCountUpdated?.Invoke(objective);
            }
        }

        protected override IEnumerator WinBonusRoutine()
        {
            if (BubbleQueue.bubbleCount > 0)
            {
                BonusFireworksStartedEvent?.Invoke();
                yield return new WaitForSeconds(m_bonusFireworksSeconds);
            }
        }

        /// <summary>Tells the daily quests how many bubbles popped since it last did.</summary>
        public void TriggerNewBubblesPoppedQuest()
        {
            if (m_bubblesPoppedSinceQuest > 0)
            {
                QuestEventBus.Publish(QuestEventBus.EventType.GAMEPLAY_BUBBLES_POPPED, m_bubblesPoppedSinceQuest, null);
                m_bubblesPoppedSinceQuest = 0;
            }
        }

        public void IncrementUsedBooster(BoosterType type)
        {
            int used;
            m_usedBoosters.TryGetValue(type, out used);
            m_usedBoosters[type] = used + 1;
            if (type == BoosterType.SuperFill && IncreasedSuperFillActivationEvent != null)
            {
                IncreasedSuperFillActivationEvent();
            }
        }

        public void DecrementUsedBooster(BoosterType type)
        {
            int used;
            if (m_usedBoosters.TryGetValue(type, out used))
            {
                if (used <= 1)
                {
                    m_usedBoosters.Remove(type);
                }
                else
                {
                    m_usedBoosters[type] = used - 1;
                }
            }
        }

        public bool IsAnyBoosterActive()
        {
            return m_activeBooster.HasValue;
        }

        public bool IsBoosterActive(BoosterType type)
        {
            return m_activeBooster == type;
        }

        /// <summary>Whether the bubble is a booster a streak gave for this shot only.</summary>
        public bool IsStreakBooster(IBubble bubble)
        {
            return bubble != null && m_streakBoosters.Contains(bubble);
        }

        public void ActivateRainbowBubble()
        {
            m_activeBooster = BoosterType.RainbowBubble;
        }

        public void DeactivateRainbowBubble()
        {
            m_activeBooster = null;
        }

        public void ActivateVerticalZap()
        {
            m_activeBooster = BoosterType.VerticalZap;
        }

        public void DeactivateVerticalZap()
        {
            m_activeBooster = null;
        }

        public void ActivateHorizontalZap()
        {
            m_activeBooster = BoosterType.HorizontalZap;
        }

        public void DeactivateHorizontalZap()
        {
            m_activeBooster = null;
        }

        public void ActivateColorClearBoosterBubble()
        {
            m_activeBooster = BoosterType.ColorClear;
        }

        public void DeactivateColorClearBoosterBubble()
        {
            m_activeBooster = null;
        }

        public void ActivateSuper()
        {
            if (super.isFull && !BoosterOrSuperIsActiveInLauncher)
            {
                m_isSuperActive = true;
            }
        }

        /// <summary>Tells those who follow the launcher that what it holds has changed.</summary>
        public void DispatchActionEvent()
        {
            ActionEvent?.Invoke();
        }
    }
}
