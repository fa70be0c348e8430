using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>A bubble on the board, in the launcher or in flight.</summary>
    public interface IBubble
    {
        GameObject gameObject { get; }

        VectorHex Position { get; }

        /// <summary>The board layer it sits on: 0 for the bubbles shots land among, 1 over them.</summary>
        int layer { get; }

        /// <summary>A BubbleType value.</summary>
        int bubbleType { get; }

        BubbleColorMask bubbleColorMask { get; }

        bool isPoppable { get; }

        bool isPopped { get; }

        bool isDropped { get; }

        bool isScheduledToPop { get; }

        PopCondition wasPoppedBy { get; set; }

        void SchedulePop(float delay, bool chain);

        void Pop();
    }
}
