using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>The hex grid of bubbles, in layers.</summary>
    public interface IBoard
    {
        /// <summary>Every cell of every layer; null where empty.</summary>
        IBubble[] cells { get; }

        /// <summary>The colours the level was made with.</summary>
        BubbleColorMask levelBubbleColors { get; }

        bool IsValidGridPosition(VectorHex position);

        /// <summary>The bubbles in a cell, over all its layers.</summary>
        List<IBubble> GetCells(VectorHex position);

        IBubble GetCell(int col, int row, int layer);

        IBubble GetCell(VectorHex position, int layer);

        void SetCell(int col, int row, IBubble bubble, int layer);

        void SetCell(VectorHex position, IBubble bubble, int layer);

        void RemoveCell(int col, int row, int layer);

        void RemoveCell(VectorHex position, int layer);
    }
}
