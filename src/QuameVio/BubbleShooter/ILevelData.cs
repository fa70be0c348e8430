using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>A level as the board loads it.</summary>
    public interface ILevelData
    {
        /// <summary>A GameMode name.</summary>
        string GameMode { get; }

        int bubbleCount { get; }

        /// <summary>The plain bubbles, row by row from the top: a colour name a cell, empty where none.</summary>
        List<string[]> rows { get; }

        /// <summary>Every other bubble: its "col", "row" and "kind", with its saved data.</summary>
        List<Dictionary<string, object>> bubbles { get; }
    }
}
