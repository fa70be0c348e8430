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
    /// meter filled by pops, and the boosters. Those taken in before the level act as it begins
    /// (more bubbles, a full super meter, a star shower that pops bubbles); one used in the level,
    /// or the super, is a shot loaded in the launcher that does its work where it lands.
    /// </summary>
    public class LannodexBubbleShooter : QuameVio.BubbleShooter.BubbleShooter, ICollectionBubbleShooter, ISuperBubbleShooter
    {
        [SerializeField] private RainbowRockBubble m_rainbowRockBubblePrefab;
        [SerializeField] private LannodexGlassBubble m_glassBubblePrefab;
        [SerializeField] private LannodexDuplicatorBubble m_duplicatorBubblePrefab;
        [SerializeField] private PopEffectPool m_popEffectPool;
        [SerializeField] private Transform m_collectTarget;
        /// <summary>
        /// Added to the meter per pop, only while supers are enabled and the meter isn't full.
        /// </summary>
        [SerializeField] private float m_superFillPerBubble = 0.05f;
        /// <summary>
        /// Delay between fireworks: 10 bubbles left take about 2 s.
        /// </summary>
        [SerializeField] private float m_bonusSecondsPerBubble = 0.2f;
        [SerializeField] private int m_moreBubblesCount = 5;
        [SerializeField] private int m_starShowerCount = 5;
        /// <summary>
        /// Distance in board world units around the landing spot.
        /// </summary>
        [SerializeField] private float m_superRadius = 2.1f;

        /// <summary>
        /// Uses per booster for this level; emptied on every Load.
        /// </summary>
        private readonly Dictionary<BoosterType, int> m_usedBoosters = new Dictionary<BoosterType, int>();
        private ItemProgress[] m_objectives;
        private BoosterType? m_activeBooster;
        private bool m_isSuperActive;
        /// <summary>
        /// The booster or super bubble in the launcher, matched by reference when a bubble is
        /// thrown.
        /// </summary>
        private ColoredBubble m_loadedShot;
        private BoosterType? m_thrownBooster;
        /// <summary>
        /// Kept from the throw until ActivateShot sees that same bubble land.
        /// </summary>
        private ColoredBubble m_thrownShot;
        /// <summary>
        /// Pops not yet reported to the daily quests.
        /// </summary>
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
            // Removed before being added, so loading again never subscribes twice.
            BubbleLauncher.BubbleThrownEvent -= HandleBubbleThrown;
            BubbleLauncher.BubbleThrownEvent += HandleBubbleThrown;
            GameWonEvent -= HandleGameWon;
            GameWonEvent += HandleGameWon;
            // The meter starts empty each level.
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

        /// <summary>The boosters taken in act, then the first turn starts.</summary>
        public override void Begin()
        {
            StartCoroutine(BeginRoutine());
        }

        private IEnumerator BeginRoutine()
        {
            // A null set means no boosters were taken in.
            HashSet<BoosterType> boosters = prelevelBoosters ?? new HashSet<BoosterType>();
            if (boosters.Contains(BoosterType.MoreBubbles))
            {
                BubbleQueue.AddBubbles(m_moreBubblesCount);
            }
            if (boosters.Contains(BoosterType.SuperFill))
            {
                super.Fill();
                IncreasedSuperFillActivationEvent?.Invoke();
            }
            if (boosters.Contains(BoosterType.StarShower))
            {
                if (starShowerAnimator != null)
                {
                    starShowerAnimator.SetTrigger("StarShower");
                }
                List<IBubble> targets = Board.bubbles.Where(b => b is ColoredBubbleBase && b.isPoppable).ToList();
                // Stops after m_starShowerCount pops or when no candidate is left; each is picked
                // once. Five targets pop at 0, 0.1, 0.2, 0.3 and 0.4 s.
                for (int i = 0; i < m_starShowerCount && targets.Count > 0; i++)
                {
                    IBubble target = targets[UnityEngine.Random.Range(0, targets.Count)];
                    targets.Remove(target);
                    target.SchedulePop(0.1f * i, false);
                }
                // The board settles before the first turn starts.
                yield return StartCoroutine(SettleRoutine());
            }
            base.Begin();
        }

        /// <summary>Collect levels are won when every item is in; the others when the board is clear.</summary>
        protected override bool AreGoalsMet()
        {
            // GameMode is stored as text and compared with the enum's name.
            if (levelData.GameMode == GameMode.PopBubbles.ToString())
            {
                return base.AreGoalsMet();
            }
            // With no objectives array this is never met; with an empty array All is true, so it
            // is met at once.
            return m_objectives != null && m_objectives.All(o => o.currentQuantity >= o.totalQuantity);
        }

        protected override void OnBubblePopped(IBubble bubble)
        {
            Collect(bubble);
            m_bubblesPoppedSinceQuest++;
            SeasonalEventManager.RecordBubblePopped(bubble);
            if (super.supersAreEnabled && !super.isFull)
            {
                super.value += m_superFillPerBubble;
            }
        }

        /// <summary>The daily quests hear the bubbles popped as the level plays.</summary>
        protected override void OnTurnEnd()
        {
            TriggerNewBubblesPoppedQuest();
        }

        protected override void OnBubbleDropped(IBubble bubble)
        {
            Collect(bubble);
        }

        private void Collect(IBubble bubble)
        {
            var held = bubble as BaseBubble;
            // An item counts toward the first objective of its id that is not yet complete; items
            // past the total are ignored.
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

        /// <summary>The bubbles left go up as fireworks, one after the other, under the star shower; a press skips them.</summary>
        protected override IEnumerator WinBonusRoutine()
        {
            // The event and animation start only if bubbles are left.
            if (BubbleQueue.bubbleCount > 0)
            {
                BonusFireworksStartedEvent?.Invoke();
                if (starShowerAnimator != null)
                {
                    starShowerAnimator.SetTrigger("Bonus");
                }
            }
            // One bubble per step; a skip stops the loop and leaves the rest in the queue.
            while (BubbleQueue.bubbleCount > 0 && !isWinSequenceSkipped)
            {
                Destroy(BubbleQueue.Take().gameObject);
                yield return new WaitForSeconds(m_bonusSecondsPerBubble);
            }
        }

        /// <summary>Tells the daily quests how many bubbles popped since it last did.</summary>
        public void TriggerNewBubblesPoppedQuest()
        {
            // Zero reports nothing; the counter is reset only after publishing.
            if (m_bubblesPoppedSinceQuest > 0)
            {
                QuestEventBus.Publish(QuestEventBus.EventType.GAMEPLAY_BUBBLES_POPPED, m_bubblesPoppedSinceQuest, null);
                m_bubblesPoppedSinceQuest = 0;
            }
        }

        public void IncrementUsedBooster(BoosterType type)
        {
            int used;
            // A missing key leaves 0, so the first use stores 1.
            m_usedBoosters.TryGetValue(type, out used);
            m_usedBoosters[type] = used + 1;
        }

        public void DecrementUsedBooster(BoosterType type)
        {
            int used;
            if (m_usedBoosters.TryGetValue(type, out used))
            {
                // Removed at the last use, so UsedBoosters holds only boosters used at least once;
                // an absent type is ignored.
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

        /// <summary>Whether the bubble is a booster a streak gave for this shot only: nothing in the game gives one.</summary>
        public bool IsStreakBooster(IBubble bubble)
        {
            return false;
        }

        public void ActivateRainbowBubble()
        {
            LoadBooster(BoosterType.RainbowBubble);
        }

        public void DeactivateRainbowBubble()
        {
            UnloadBooster();
        }

        public void ActivateVerticalZap()
        {
            LoadBooster(BoosterType.VerticalZap);
        }

        public void DeactivateVerticalZap()
        {
            UnloadBooster();
        }

        public void ActivateHorizontalZap()
        {
            LoadBooster(BoosterType.HorizontalZap);
        }

        public void DeactivateHorizontalZap()
        {
            UnloadBooster();
        }

        public void ActivateColorClearBoosterBubble()
        {
            LoadBooster(BoosterType.ColorClear);
        }

        public void DeactivateColorClearBoosterBubble()
        {
            UnloadBooster();
        }

        private void HandleGameWon()
        {
            SeasonalEventManager.RecordLevelWon(LannodexLevelData.GetSuperMivilinId(levelData));
        }

        /// <summary>A full meter loads the super in the launcher.</summary>
        public void ActivateSuper()
        {
            // Does nothing while a booster or the super is already loaded.
            if (super.isFull && !BoosterOrSuperIsActiveInLauncher)
            {
                m_isSuperActive = true;
                SeasonalEventManager.RecordSuperActivated(LannodexLevelData.GetSuperMivilinId(levelData));
                m_loadedShot = CreateShot(BubbleColorMask.colorless);
                BubbleQueue.Load(m_loadedShot, "super");
            }
        }

        private void LoadBooster(BoosterType type)
        {
            m_activeBooster = type;
            // The rainbow bubble takes the super's colour; every other booster is colourless.
            m_loadedShot = CreateShot(type == BoosterType.RainbowBubble ? super.superColor : BubbleColorMask.colorless);
            BubbleQueue.Load(m_loadedShot, type.ToString());
        }

        private void UnloadBooster()
        {
            m_activeBooster = null;
            m_loadedShot = null;
            BubbleQueue.Unload();
        }

        /// <summary>A booster or the super leaves the launcher: it counts as used unless a video gave it.</summary>
        private void HandleBubbleThrown(IBubble bubble)
        {
            // Only the loaded bubble, by reference, is a booster shot; any other throw clears the
            // thrown state.
            m_thrownShot = bubble == m_loadedShot ? m_loadedShot : null;
            m_thrownBooster = m_thrownShot == null ? null : m_activeBooster;
            // Throwing the super empties the meter and never adds to totalBoostersUsed.
            if (m_thrownShot != null && m_isSuperActive)
            {
                super.value = 0f;
            }
            else if (m_thrownBooster.HasValue && !RewardedBoosterHelper.ShouldBlockIncrement(m_thrownBooster.Value))
            {
                LannodexSaveService.Instance.playerData.totalBoostersUsed++;
            }
            m_loadedShot = null;
            m_activeBooster = null;
            // The super stays loaded if some other bubble was thrown.
            m_isSuperActive = m_isSuperActive && m_thrownShot == null;
        }

        /// <summary>
        /// A booster shot does its work: the rainbow bubble matches every colour, a zap pops its
        /// column or its row, the colour clear pops every bubble of the colour it touches, and the
        /// super pops all around it.
        /// </summary>
        protected override void ActivateShot(ColoredBubble shot)
        {
            // Ordinary shots behave as in the base shooter.
            if (shot != m_thrownShot)
            {
                base.ActivateShot(shot);
                return;
            }
            BoosterType? booster = m_thrownBooster;
            // Cleared before the work is done, so a shot acts only once.
            m_thrownShot = null;
            m_thrownBooster = null;
            if (booster == BoosterType.RainbowBubble)
            {
                base.ActivateShot(shot);
                return;
            }
            Vector3 landed = Board.GetPosition(shot.Position);
            // The colour clear takes the colour of the first coloured neighbour of the landing
            // cell.
            BubbleColorMask cleared = booster == BoosterType.ColorClear ? TouchedColor(shot) : BubbleColorMask.colorless;
            List<IBubble> hit = Board.bubbles.Where(b =>
            {
                Vector3 position = Board.GetPosition(b.Position);
                switch (booster)
                {
                    case BoosterType.VerticalZap:
                        // Within 0.6 world units on either side of where the shot landed.
                        return Mathf.Abs(position.x - landed.x) < 0.6f;
                    case BoosterType.HorizontalZap:
                        // Same grid row as the shot.
                        return b.Position.row == shot.row;
                    case BoosterType.ColorClear:
                        return b == shot || b.bubbleColorMask.IsColor(cleared);
                    default:
                        // The super has no booster, so it takes this case.
                        return Vector3.Distance(position, landed) <= m_superRadius;
                }
            }).OrderBy(b => Vector3.Distance(Board.GetPosition(b.Position), landed)).ToList();
            for (int i = 0; i < hit.Count; i++)
            {
                hit[i].SchedulePop(0.03f * i, false);
            }
        }

        private BubbleColorMask TouchedColor(ColoredBubble shot)
        {
            // A hex cell has six neighbours; those off the grid are skipped, and with no coloured
            // neighbour the result is colourless.
            var neighbors = new VectorHex[6];
            shot.Position.GetNeighborsNonAlloc(neighbors);
            foreach (VectorHex neighbor in neighbors)
            {
                IBubble touched = Board.IsValidGridPosition(neighbor) ? Board.GetCells(neighbor).FirstOrDefault(b => b.bubbleColorMask.HasColor()) : null;
                if (touched != null)
                {
                    return touched.bubbleColorMask.GetEnumerable().First();
                }
            }
            return BubbleColorMask.colorless;
        }

        /// <summary>Tells those who follow the launcher that what it holds has changed.</summary>
        public void DispatchActionEvent()
        {
            ActionEvent?.Invoke();
        }
    }
}
