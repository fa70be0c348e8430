/*
 * Drives one shot at a time from the queue to the grid. While no shot is in flight, Update waits
 * for a release above the launch point, and Throw takes the queue's bubble and tells the shooter.
 * On each later frame, Fly moves the shot in small steps, mirrors it off the side walls and calls
 * FindLandingCell after every step. Once a cell is found, the shot goes to the shooter's Land and
 * the launcher is free again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Aims at the pointer while it is held and shoots the queue's bubble where it is released.
    /// The shot flies straight, bounces off the side walls, and sticks where it meets a bubble or the top.
    /// </summary>
    public class BubbleLauncher : MonoBehaviour
    {
        /// <summary>
        /// Fly checks for contact every 0.05 units, so a fast shot cannot pass between bubbles
        /// within one frame.
        /// </summary>
        private const float Step = 0.05f;
        /// <summary>
        /// Centres closer than this count as touching; neighbouring cells in a row are 1 unit
        /// apart.
        /// </summary>
        private const float ContactDistance = 0.85f;

        [SerializeField] private float m_speed = 20f;

        private BubbleShooter m_shooter;
        private ColoredBubble m_flyingBubble;
        private Vector3 m_direction;

        public event Action<IBubble> BubbleThrownEvent;

        public bool shootingEnabled { get; set; } = true;

        public IBubble lastBubbleShot { get; private set; }

        public bool isFlying
        {
            get { return m_flyingBubble != null; }
        }

        /// <summary>Where shots start: under the middle of the board.</summary>
        public Vector3 LaunchPosition
        {
            get { return new Vector3(m_shooter.Board.columns / 2f, 0f, 0f); }
        }

        public void Init(BubbleShooter shooter)
        {
            m_shooter = shooter;
            lastBubbleShot = null;
            m_flyingBubble = null;
        }

        private void Update()
        {
            // While a shot flies no new aim is read, so only one bubble is in flight.
            if (m_flyingBubble != null)
            {
                Fly(m_speed * Time.deltaTime);
                return;
            }
            if (m_shooter == null || !shootingEnabled || !m_shooter.CanShoot)
            {
                return;
            }
            Vector3 aim = Input.mousePosition - LaunchPosition;
            // Only a release that points upward from the launch point shoots.
            if (Input.GetMouseButtonUp(0) && aim.y > 0.1f)
            {
                Throw(aim.normalized);
            }
        }

        private void Throw(Vector3 direction)
        {
            m_flyingBubble = m_shooter.BubbleQueue.Take();
            m_flyingBubble.name = "flyingBubble " + m_flyingBubble.bubbleColorMask;
            m_flyingBubble.transform.position = LaunchPosition;
            m_direction = direction;
            lastBubbleShot = m_flyingBubble;
            m_shooter.ShotThrown();
            BubbleThrownEvent?.Invoke(m_flyingBubble);
        }

        private void Fly(float distance)
        {
            Board board = m_shooter.Board;
            // The list is read once per frame; the grid does not change until the shot lands.
            List<IBubble> bubbles = board.bubbles;
            Vector3 position = m_flyingBubble.transform.position;
            // At speed 20 and a 0.016 s frame the shot covers 0.32 units, i.e. seven steps of
            // 0.05.
            for (float flown = 0f; flown < distance; flown += Step)
            {
                position += m_direction * Step;
                if (position.x < 0.5f || position.x > board.columns - 0.5f)
                {
                    // Mirrors about the centres of the outer columns and flips the x direction:
                    // with 10 columns, x = 9.6 becomes 9.4 and x = 0.3 becomes 0.7.
                    position.x = position.x < 0.5f ? 1f - position.x : 2f * board.columns - 1f - position.x;
                    m_direction.x = -m_direction.x;
                }
                VectorHex? cell = FindLandingCell(board, bubbles, position);
                if (cell.HasValue)
                {
                    ColoredBubble shot = m_flyingBubble;
                    // Cleared before Land, so isFlying is already false while Land runs.
                    m_flyingBubble = null;
                    m_shooter.Land(shot, cell.Value);
                    return;
                }
            }
            m_flyingBubble.transform.position = position;
        }

        /// <summary>
        /// The free cell the shot sticks to once it touches a bubble or the top: the touched cell
        /// itself when only its upper layer is taken, else the free neighbour nearest the shot.
        /// </summary>
        private static VectorHex? FindLandingCell(Board board, List<IBubble> bubbles, Vector3 position)
        {
            // At or above row 0's height the shot sticks to the free top-row cell nearest it.
            if (position.y >= board.GetPosition(new VectorHex(0, 0)).y)
            {
                return Nearest(board, position, col => new VectorHex(col, 0), board.columns);
            }
            var neighbors = new VectorHex[6];
            foreach (IBubble bubble in bubbles)
            {
                if (Vector3.Distance(board.GetPosition(bubble.Position), position) >= ContactDistance)
                {
                    continue;
                }
                // A touched bubble whose cell has an empty layer 0 gives its own cell, since only
                // layer 1 is taken there.
                if (board.GetCell(bubble.Position, 0) == null)
                {
                    return bubble.Position;
                }
                bubble.Position.GetNeighborsNonAlloc(neighbors);
                // Otherwise the shot takes the nearest free neighbour; if all six are taken or off
                // the grid, the next touching bubble is tried.
                VectorHex? free = Nearest(board, position, i => neighbors[i], neighbors.Length);
                if (free.HasValue)
                {
                    return free;
                }
            }
            return null;
        }

        private static VectorHex? Nearest(Board board, Vector3 position, Func<int, VectorHex> candidate, int count)
        {
            VectorHex? nearest = null;
            float best = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                VectorHex cell = candidate(i);
                // Taken or off-grid cells score float.MaxValue, which never beats best, so Nearest
                // returns null when no cell is free; on a tie the first candidate stays.
                float distance = board.IsValidGridPosition(cell) && board.GetCell(cell, 0) == null
                    ? Vector3.Distance(board.GetPosition(cell), position)
                    : float.MaxValue;
                if (distance < best)
                {
                    best = distance;
                    nearest = cell;
                }
            }
            return nearest;
        }
    }
}
