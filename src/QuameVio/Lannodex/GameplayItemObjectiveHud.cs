/*
 * Shows the current level's collect objectives in slots. Awake makes sure there are at least two
 * slot components, creating any missing ones from the prefab. Setup reads the level's collect
 * objectives, fills the first slots in order and hides the rest. UpdateProgress finds an objective
 * by its string id and sets that slot's completed count.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The level's items to collect, a slot each (two slots); unused slots are hidden.</summary>
    public class GameplayItemObjectiveHud : MonoBehaviour
    {
        public SingleItemObjectiveHud[] m_objectiveHuds;

        [SerializeField] private SingleItemObjectiveHud m_objectiveHudPrefab;

        private ItemProgress[] m_objectives = new ItemProgress[0];

        private void Awake()
        {
            // Only tops the slots up to two; if more than two are assigned, they are kept and not
            // renamed.
            if (m_objectiveHuds.Length < 2)
            {
                var huds = new List<SingleItemObjectiveHud>(m_objectiveHuds);
                while (huds.Count < 2)
                {
                    huds.Add(Instantiate(m_objectiveHudPrefab, transform));
                }
                m_objectiveHuds = huds.ToArray();
                for (int i = 0; i < m_objectiveHuds.Length; i++)
                {
                    m_objectiveHuds[i].name = "objective" + (i + 1);
                }
            }
        }

        public void Setup(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            var lannodexShooter = bubbleShooter as LannodexBubbleShooter;
            // A shooter of another type passes null level data. A null result becomes an empty
            // array, so every slot is hidden.
            m_objectives = LannodexLevelData.GetLevelCollectObjectives(lannodexShooter == null ? null : lannodexShooter.levelData) ?? new ItemProgress[0];
            for (int i = 0; i < m_objectiveHuds.Length; i++)
            {
                // Objectives beyond the number of slots get no slot. Example: one objective shows
                // slot 1 at 0 of its total and hides slot 2.
                m_objectiveHuds[i].gameObject.SetActive(i < m_objectives.Length);
                if (i < m_objectives.Length)
                {
                    m_objectiveHuds[i].itemId = m_objectives[i].stringId;
                    m_objectiveHuds[i].requiredQuantity = m_objectives[i].totalQuantity;
                    m_objectiveHuds[i].completedQuantity = 0;
                }
            }
        }

        public void UpdateProgress(ItemProgress itemProgress)
        {
            // An id that is not among the objectives gives -1 and is ignored. The current quantity
            // replaces the shown count rather than being added to it.
            int index = m_objectives.ToList().FindIndex(o => o.stringId == itemProgress.stringId);
            if (index >= 0 && index < m_objectiveHuds.Length)
            {
                m_objectiveHuds[index].completedQuantity = itemProgress.currentQuantity;
            }
        }
    }
}
