using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// An active daily quest: while begun, each published event of its kind (of its decoration, if it
    /// names one) adds to its progress, which is kept in the player's quest status.
    /// </summary>
    public class Quest
    {
        private readonly LannodexSaveService m_saveService;

        public Quest(QuestData questData, LannodexSaveService saveService)
        {
            this.questData = questData;
            m_saveService = saveService;
        }

        public QuestData questData { get; private set; }

        /// <summary>(quest, oldProgress, newProgress)</summary>
        public event Action<Quest, int, int> ProgressChangeEvent;

        private QuestStatus Status
        {
            get { return m_saveService.playerData.currentQuestStatusList.Find(s => s.id == questData.id); }
        }

        public int progress
        {
            get { return Status != null ? Status.progress : 0; }
        }

        public bool isCompleted
        {
            get { return progress >= questData.goalAmount; }
        }

        public void Begin()
        {
            QuestEventBus.EventPublished += OnEventPublished;
        }

        public void End()
        {
            QuestEventBus.EventPublished -= OnEventPublished;
        }

        private void OnEventPublished(QuestEventBus.EventType type, int amount, object data)
        {
            QuestStatus status = Status;
            // A quest that names its decoration counts that decoration's placements only.
            bool isOtherDecoration = !string.IsNullOrEmpty(questData.decorationId) && !Equals(data, questData.decorationId);
            if (type != questData.questEvent || isOtherDecoration || status == null || status.progress >= questData.goalAmount)
            {
                return;
            }
            int oldProgress = status.progress;
            status.progress = Math.Min(questData.goalAmount, oldProgress + amount);
            if (ProgressChangeEvent != null)
            {
                ProgressChangeEvent(this, oldProgress, status.progress);
            }
        }
    }
}
