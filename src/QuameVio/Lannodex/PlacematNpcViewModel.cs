/*
 * Holds one placed item's tile, target and walk timing for the placemat AI. Tile changes are
 * written back to the placemat's data, and the state drives the model's "Walk" and "Wave" animator
 * parameters. Init must run first, because the TilePosition setter uses the placemat it stores.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// An item shown on the placemat: where it stands and walks to, and its model, which walks
    /// and waves as the AI tells it.
    /// </summary>
    public class PlacematNpcViewModel : MonoBehaviour, IPlacematNpcViewModel
    {
        private PlacematViewModel m_placemat;
        private CollectNpcAnimController m_model;
        private int2 m_tilePosition;
        private bool m_isWalking;
        private bool m_shouldWave;

        public string UniqueNpcId { get; private set; }
        public string NpcTypeId { get; private set; }
        public int2 TileSize { get; private set; }
        public Vector2 Direction { get; set; }
        public float EarliestWalkTime { get; set; }
        public int2 TargetTilePosition { get; set; }

        public void Init(PlacematViewModel placemat, NpcPlacematData npc, int2 tileSize, float earliestWalkTime)
        {
            m_placemat = placemat;
            UniqueNpcId = npc.uniqueNpcId;
            NpcTypeId = npc.npcId;
            TileSize = tileSize;
            EarliestWalkTime = earliestWalkTime;
            // The setter also renames the object and writes the tile into the placemat's data,
            // which needs m_placemat set just above.
            TilePosition = npc.tilePosition;
            TargetTilePosition = npc.tilePosition;
            // The centre of the covered tiles: tile (2,3) with size (2,1) gives ((2+1)*40,
            // (3+0.5)*40) = (120, 140).
            PlacematLocalPosition = placemat.GetLocalCenterPositionFromTilePosition(npc.tilePosition, tileSize);
        }

        public void SetModel(CollectNpcAnimController model)
        {
            m_model = model;
            if (model != null)
            {
                // Passing false keeps the model's local values, and a zero local position puts it
                // at the item's centre.
                model.transform.SetParent(transform, false);
                model.transform.localPosition = Vector3.zero;
            }
        }

        public int2 TilePosition
        {
            get { return m_tilePosition; }
            set
            {
                m_tilePosition = value;
                name = NpcTypeId + " tile " + value.x + "," + value.y;
                m_placemat.SetNpcTileInData(UniqueNpcId, value);
            }
        }

        public Vector2 PlacematLocalPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = value; }
        }

        public bool IsWalking
        {
            get { return m_isWalking; }
            set
            {
                // True only on a change from walking to standing, so there is one save per
                // finished walk, not one per tile.
                bool stopped = m_isWalking && !value;
                m_isWalking = value;
                if (m_model != null && m_model.Animator != null)
                {
                    m_model.Animator.SetBool("Walk", value);
                }
                if (stopped)
                {
                    // The tile the walk reached is kept.
                    LannodexSaveService.Instance.Save(false);
                }
            }
        }

        public bool ShouldWave
        {
            get { return m_shouldWave; }
            set
            {
                // The trigger fires only when the value goes from false to true, so setting true
                // again doesn't replay the wave.
                if (value && !m_shouldWave && m_model != null && m_model.Animator != null)
                {
                    m_model.Animator.SetTrigger("Wave");
                }
                m_shouldWave = value;
            }
        }

        /// <summary>True when the item stands on this tile.</summary>
        public bool Covers(int2 tile)
        {
            // The ranges are half-open: an item at (2,3) with size (2,1) covers tiles (2,3) and
            // (3,3) only.
            return tile.x >= m_tilePosition.x && tile.x < m_tilePosition.x + TileSize.x && tile.y >= m_tilePosition.y && tile.y < m_tilePosition.y + TileSize.y;
        }

        private void Update()
        {
            // A wave lasts until the idle time the AI gave it is over.
            if (m_shouldWave && Time.time >= EarliestWalkTime)
            {
                // The field is cleared directly, so no animator trigger is sent.
                m_shouldWave = false;
            }
        }
    }
}
