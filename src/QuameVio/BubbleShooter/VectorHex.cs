/*
 * Names a grid cell by column and row and finds its six neighbours, using a different column
 * offset for even and odd rows; equality compares both fields, so IsNeighbor and other searches
 * can match cells.
 */
using System;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A cell of the hex grid by column and row. Row 0 is the top; odd rows sit half a bubble to
    /// the right of even ones.
    /// </summary>
    [Serializable]
    public struct VectorHex : IEquatable<VectorHex>
    {
        public int col;
        public int row;

        public VectorHex(int col, int row)
        {
            this.col = col;
            this.row = row;
        }

        public static VectorHex FromColumnRowCoordinates(int col, int row)
        {
            return new VectorHex(col, row);
        }

        /// <summary>Fills the six neighbours into the buffer: left, right, the two above, the two below.</summary>
        public static void GetNeighborsNonAlloc(VectorHex position, VectorHex[] neighbors)
        {
            // Even rows reach one column left for their diagonals and odd rows do not: (3,2) gets
            // (2,1),(3,1) above and (2,3),(3,3) below, while (3,1) gets (3,0),(4,0) above.
            int shift = position.row % 2 == 0 ? -1 : 0;
            // The buffer must hold at least six entries, and nothing here checks the board, so
            // some of these cells may lie off the grid.
            neighbors[0] = new VectorHex(position.col - 1, position.row);
            neighbors[1] = new VectorHex(position.col + 1, position.row);
            neighbors[2] = new VectorHex(position.col + shift, position.row - 1);
            neighbors[3] = new VectorHex(position.col + shift + 1, position.row - 1);
            neighbors[4] = new VectorHex(position.col + shift, position.row + 1);
            neighbors[5] = new VectorHex(position.col + shift + 1, position.row + 1);
        }

        public void GetNeighborsNonAlloc(VectorHex[] neighbors)
        {
            GetNeighborsNonAlloc(this, neighbors);
        }

        public bool IsNeighbor(VectorHex other)
        {
            // Allocates a new buffer on each call, unlike the NonAlloc methods.
            var neighbors = new VectorHex[6];
            GetNeighborsNonAlloc(neighbors);
            return Array.IndexOf(neighbors, other) >= 0;
        }

        public bool Equals(VectorHex other)
        {
            return col == other.col && row == other.row;
        }

        public override bool Equals(object obj)
        {
            return obj is VectorHex other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps (1,0) and (0,1) apart: 397 against 1.
            return col * 397 ^ row;
        }

        public static bool operator ==(VectorHex a, VectorHex b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(VectorHex a, VectorHex b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "(" + col + ", " + row + ")";
        }
    }
}
