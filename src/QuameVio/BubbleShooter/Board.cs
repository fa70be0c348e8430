/*
 * Stores every bubble of a level in one flat array of cells, two layers per cell, and is where
 * bubbles enter and leave the grid. SetCell places a bubble and moves its transform; RemoveCell
 * and the private Remove clear slots, and each of these raises the matching event. Popping bubbles
 * call Popped and PopEnded, which pass the news through Notify to bubbles that implement
 * IHandleBubblePop. DropLooseBubbles walks the grid from the top row, then removes and drops
 * everything it cannot reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The hex grid of a level in two layers. Row 0 is the top; even rows hold one cell more than
    /// odd ones, which sit half a bubble to the right. A cell's centre, in screen units, is
    /// x = col + 0.5 (+0.5 on odd rows), y = 1 + (rows - row) * RowHeight.
    /// </summary>
    public class Board : IBoard
    {
        public const int LayerCount = 2;
        public const float RowHeight = 0.866f;

        /// <summary>
        /// Index gives the slot of a cell and layer; odd rows use one column fewer, so their last
        /// slots stay empty.
        /// </summary>
        private readonly IBubble[] m_cells;

        public Board(int columns, int rows, BubbleColorMask levelBubbleColors)
        {
            this.columns = columns;
            this.rows = rows;
            this.levelBubbleColors = levelBubbleColors;
            m_cells = new IBubble[columns * rows * LayerCount];
        }

        public event Action<IBubble> BubbleAddedEvent;
        public event Action<IBubble> BubbleRemovedEvent;
        public event Action<IBubble> BubblePoppedEvent;
        public event Action<IBubble> BubbleDroppedEvent;

        public int columns { get; private set; }
        public int rows { get; private set; }

        public IBubble[] cells
        {
            get { return m_cells; }
        }

        public BubbleColorMask levelBubbleColors { get; private set; }

        /// <summary>Every bubble on the board, each once.</summary>
        public List<IBubble> bubbles
        {
            // Builds a new list on each read, so callers can change the board while they iterate
            // it.
            get { return m_cells.Where(b => b != null).Distinct().ToList(); }
        }

        public bool IsValidGridPosition(VectorHex position)
        {
            // Odd rows allow one column fewer: with 10 columns, row 1 takes col 0 to 8.
            return position.row >= 0 && position.row < rows && position.col >= 0 &&
                   position.col < columns - position.row % 2;
        }

        public Vector3 GetPosition(VectorHex position)
        {
            // With 12 rows, cell (3,1) is at x = 3 + 0.5 + 0.5 = 4.0 and y = 1 + 11 * 0.866 =
            // 10.526.
            return new Vector3(position.col + 0.5f + position.row % 2 * 0.5f, 1f + (rows - position.row) * RowHeight, 0f);
        }

        public List<IBubble> GetCells(VectorHex position)
        {
            var found = new List<IBubble>();
            for (int layer = 0; layer < LayerCount; layer++)
            {
                IBubble bubble = GetCell(position, layer);
                if (bubble != null)
                {
                    found.Add(bubble);
                }
            }
            return found;
        }

        public IBubble GetCell(int col, int row, int layer)
        {
            return GetCell(new VectorHex(col, row), layer);
        }

        public IBubble GetCell(VectorHex position, int layer)
        {
            // Off-grid positions read as empty instead of indexing outside the array.
            return IsValidGridPosition(position) ? m_cells[Index(position, layer)] : null;
        }

        public void SetCell(int col, int row, IBubble bubble, int layer)
        {
            SetCell(new VectorHex(col, row), bubble, layer);
        }

        public void SetCell(VectorHex position, IBubble bubble, int layer)
        {
            // The position is not checked, so callers pass only valid cells; an earlier occupant
            // is overwritten and raises no removed event.
            m_cells[Index(position, layer)] = bubble;
            var placed = bubble as BaseBubble;
            if (placed != null)
            {
                // Place records the cell and renames the bubble; the name's position text needs
                // the board set, which Place does first.
                placed.Place(this, position.col, position.row);
                placed.transform.position = GetPosition(position);
            }
            // Raised with whatever was passed, null included.
            BubbleAddedEvent?.Invoke(bubble);
        }

        public void RemoveCell(int col, int row, int layer)
        {
            RemoveCell(new VectorHex(col, row), layer);
        }

        public void RemoveCell(VectorHex position, int layer)
        {
            int index = Index(position, layer);
            IBubble bubble = m_cells[index];
            m_cells[index] = null;
            if (bubble != null)
            {
                BubbleRemovedEvent?.Invoke(bubble);
            }
        }

        /// <summary>Calls every bubble of the board that handles the call.</summary>
        public void Notify<T>(Action<T> call) where T : class
        {
            // Iterates a snapshot and skips bubbles that popped or dropped meanwhile, so handlers
            // may pop or remove others.
            foreach (IBubble bubble in bubbles)
            {
                T handler = bubble as T;
                if (handler != null && !bubble.isPopped && !bubble.isDropped)
                {
                    call(handler);
                }
            }
        }

        /// <summary>A bubble has popped: it leaves its cell and the others hear of it.</summary>
        internal void Popped(IBubble bubble)
        {
            // The cell is cleared before handlers run, so they see the board without the popped
            // bubble.
            Remove(bubble);
            BubblePoppedEvent?.Invoke(bubble);
            Notify<IHandleBubblePop>(handler => handler.OnBubblePopped(bubble));
        }

        internal void PopEnded(IBubble bubble)
        {
            Notify<IHandleBubblePop>(handler => handler.OnBubblePopEnded(bubble));
        }

        /// <summary>Drops every bubble no longer joined, through its neighbours, to the top row.</summary>
        public List<IBubble> DropLooseBubbles()
        {
            var joined = new HashSet<IBubble>();
            var open = new Queue<VectorHex>();
            // Seeds the search with every top-row cell that holds a bubble in either layer.
            for (int col = 0; col < columns; col++)
            {
                if (GetCells(new VectorHex(col, 0)).Count > 0)
                {
                    open.Enqueue(new VectorHex(col, 0));
                }
            }
            var neighbors = new VectorHex[6];
            // seen keeps each cell from being queued twice; the seeds are marked up front.
            var seen = new HashSet<VectorHex>(open);
            while (open.Count > 0)
            {
                VectorHex cell = open.Dequeue();
                // Bubbles in both layers of a reached cell count as joined.
                joined.UnionWith(GetCells(cell));
                cell.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex neighbor in neighbors)
                {
                    if (IsValidGridPosition(neighbor) && GetCells(neighbor).Count > 0 && seen.Add(neighbor))
                    {
                        open.Enqueue(neighbor);
                    }
                }
            }
            // Everything the walk did not reach falls, e.g. a group whose only link to row 0 has
            // just popped.
            List<IBubble> loose = bubbles.Where(b => !joined.Contains(b)).ToList();
            foreach (IBubble bubble in loose)
            {
                // Each loose bubble leaves the grid, starts its delayed destroy, and is then
                // announced.
                Remove(bubble);
                (bubble as BaseBubble)?.Drop();
                BubbleDroppedEvent?.Invoke(bubble);
            }
            return loose;
        }

        private void Remove(IBubble bubble)
        {
            // Finds the first slot holding the bubble; a bubble not on the board raises nothing.
            int index = Array.IndexOf(m_cells, bubble);
            if (index >= 0)
            {
                m_cells[index] = null;
                BubbleRemovedEvent?.Invoke(bubble);
            }
        }

        private int Index(VectorHex position, int layer)
        {
            // With 10 columns, cell (3,2) in layer 1 is slot (2 * 10 + 3) * 2 + 1 = 47.
            return (position.row * columns + position.col) * LayerCount + layer;
        }
    }
}
