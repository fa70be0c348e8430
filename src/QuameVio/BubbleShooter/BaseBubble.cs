/*
 * Holds one bubble's state on the board and takes it through its two ends, popping or dropping.
 * The board's SetCell calls Place to give it a cell, and each change of cell, colour or layer
 * rebuilds the GameObject's name. SchedulePop starts a coroutine that calls Pop after the delay.
 * Pop marks the bubble, lets the Board clear its cell and tell the other bubbles, and sets off
 * Activate when the schedule asked for a chain; a frame later it reports the pop's end and
 * destroys the object. Drop is the other exit, used by the board for bubbles cut loose, and only
 * the item id is saved and loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble of the board: its cell and layer, its pop state, its art, and its saved data.
    /// Its name tells what it is and where, as the board draws it.
    /// </summary>
    public class BaseBubble : MonoBehaviour, IBubble
    {
        /// <summary>
        /// Key under which GetSaveData writes the item id and Load reads it back.
        /// </summary>
        private const string ItemIdKey = "itemId";

        [SerializeField] protected ArtPlacement artPlacement;
        [SerializeField] private bool m_isPoppable = true;
        [SerializeField] private bool m_isChainable;

        /// <summary>
        /// Set by callers through wasPoppedBy; OnSpawn resets it to None.
        /// </summary>
        protected PopCondition m_wasPoppedBy;
        protected float m_schedulePopDelay;

        private BubbleColorMask m_bubbleColorMask;
        private int m_layer;
        /// <summary>
        /// Set only by SchedulePop; Pop calls Activate only when it is true.
        /// </summary>
        private bool m_chainPop;

        public IBoard board { get; private set; }
        public int col { get; private set; }
        public int row { get; private set; }

        public VectorHex Position
        {
            get { return new VectorHex(col, row); }
        }

        /// <summary>The objective item this bubble holds, collected when it pops or drops.</summary>
        public string itemId { get; set; }

        public GameObject bubbleArt { get; private set; }

        public virtual BubbleColorMask bubbleColorMask
        {
            get { return m_bubbleColorMask; }
            set
            {
                m_bubbleColorMask = value;
                Rename();
            }
        }

        public virtual int layer
        {
            get { return m_layer; }
            protected set
            {
                m_layer = value;
                Rename();
            }
        }

        public virtual int bubbleType
        {
            get { return (int)BubbleType.Special; }
        }

        public bool isPoppable
        {
            get { return m_isPoppable; }
        }

        public bool isChainable
        {
            get { return m_isChainable; }
        }

        /// <summary>
        /// These flags are cleared only by OnSpawn; while either of the first two is set,
        /// SchedulePop and Pop return at once.
        /// </summary>
        public bool isPopped { get; private set; }
        public bool isDropped { get; private set; }
        public bool isScheduledToPop { get; private set; }

        public PopCondition wasPoppedBy
        {
            get { return m_wasPoppedBy; }
            set { m_wasPoppedBy = value; }
        }

        /// <summary>The board puts the bubble in a cell.</summary>
        internal void Place(IBoard board, int col, int row)
        {
            this.board = board;
            this.col = col;
            this.row = row;
            Rename();
        }

        public void SetArt(GameObject artPrefab, ArtPlacement placement)
        {
            // With Over the earlier art stays as a child and the new one is drawn in addition;
            // bubbleArt then points only at the newest.
            if (placement == ArtPlacement.Replace && bubbleArt != null)
            {
                Destroy(bubbleArt);
            }
            bubbleArt = Instantiate(artPrefab, transform);
            bubbleArt.name = "art";
        }

        /// <summary>A fresh start each time the bubble is put in the game.</summary>
        public virtual void OnSpawn()
        {
            isPopped = false;
            isDropped = false;
            isScheduledToPop = false;
            m_wasPoppedBy = PopCondition.None;
        }

        /// <summary>What the bubble does when it is set off: nothing for a plain one.</summary>
        public virtual void Activate()
        {
        }

        public virtual void SchedulePop(float delay, bool chain)
        {
            // A bubble already popped, dropped or waiting ignores further requests, so the first
            // delay and chain flag win.
            if (isPopped || isDropped || isScheduledToPop)
            {
                return;
            }
            isScheduledToPop = true;
            m_schedulePopDelay = delay;
            m_chainPop = chain;
            StartCoroutine(PopAfterRoutine(delay));
        }

        private IEnumerator PopAfterRoutine(float delay)
        {
            // A zero or negative delay waits one frame instead of a timer, so Pop never runs
            // inside the SchedulePop call itself.
            yield return delay > 0f ? new WaitForSeconds(delay) : null;
            Pop();
        }

        public virtual void Pop()
        {
            // This guard makes a second Pop, for example from the coroutine after a direct call,
            // do nothing.
            if (isPopped || isDropped)
            {
                return;
            }
            isPopped = true;
            isScheduledToPop = false;
            // Only a concrete Board is told; with another IBoard the cell is not cleared here.
            var ownBoard = board as Board;
            if (ownBoard != null)
            {
                ownBoard.Popped(this);
            }
            if (m_chainPop)
            {
                Activate();
            }
            StartCoroutine(PopSequenceRoutine());
        }

        protected virtual IEnumerator PopSequenceRoutine()
        {
            // The one-frame wait sends OnBubblePopEnded a frame after OnBubblePopped; the object
            // is destroyed right after it.
            yield return null;
            var ownBoard = board as Board;
            if (ownBoard != null)
            {
                ownBoard.PopEnded(this);
            }
            Destroy(gameObject);
        }

        /// <summary>The board lets go of a bubble no longer joined to the top.</summary>
        internal void Drop()
        {
            // Board.DropLooseBubbles calls this after clearing the cell; the object lasts 0.3
            // seconds more before it is destroyed.
            isDropped = true;
            isScheduledToPop = false;
            Destroy(gameObject, 0.3f);
        }

        public virtual void Load(Dictionary<string, object> saveData)
        {
            object item;
            // Without the key the current itemId is kept; a value that is not a string sets it to
            // null.
            if (saveData.TryGetValue(ItemIdKey, out item))
            {
                itemId = item as string;
            }
        }

        public virtual Dictionary<string, object> GetSaveData()
        {
            var saveData = new Dictionary<string, object>();
            // A null or empty id is left out, so loading that data keeps whatever id the bubble
            // already had.
            if (!string.IsNullOrEmpty(itemId))
            {
                saveData[ItemIdKey] = itemId;
            }
            return saveData;
        }

        private void Rename()
        {
            // A flag enum's ToString joins several colours with ", ", which becomes "+" here, e.g.
            // "BaseBubble red+blue".
            string description = GetType().Name + " " + m_bubbleColorMask.ToString().Replace(", ", "+");
            if (board != null)
            {
                // Adds the cell and world position with two decimals in invariant culture, e.g. "
                // cell 3,1 at 4.00 10.53" on a board of 12 rows.
                Vector3 position = ((Board)board).GetPosition(Position);
                description += " cell " + col + "," + row + " at " + position.x.ToString("0.00", CultureInfo.InvariantCulture) +
                               " " + position.y.ToString("0.00", CultureInfo.InvariantCulture);
            }
            if (layer != 0)
            {
                description += " layer " + layer;
            }
            if (!string.IsNullOrEmpty(itemId))
            {
                description += " item " + itemId;
            }
            name = description;
        }
    }
}
