using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The plain bubble the launcher shoots. Set off, it pops with its touching bubbles of a shared
    /// colour when they are three or more, rippling out from it; a bubble of several colours does
    /// so for each of its colours.
    /// </summary>
    public class ColoredBubble : ColoredBubbleBase
    {
        public const int MatchCount = 3;
        private const float TimePerBubble = 0.05f;

        public override int bubbleType
        {
            get { return (int)BubbleType.Colored; }
        }

        public override void Activate()
        {
            var groups = new List<List<BubbleDistance>>();
            foreach (BubbleColorMask color in bubbleColorMask.GetEnumerable())
            {
                groups.Add(GetMatches(color));
            }
            foreach (List<BubbleDistance> matches in groups)
            {
                if (matches.Count >= MatchCount)
                {
                    foreach (BubbleDistance match in matches)
                    {
                        match.bubble.wasPoppedBy = PopCondition.Match;
                        match.bubble.SchedulePop(TimePerBubble * match.distance, false);
                    }
                }
            }
            base.Activate();
        }

        /// <summary>This bubble and every poppable one joined to it through bubbles of the colour.</summary>
        private List<BubbleDistance> GetMatches(BubbleColorMask color)
        {
            var matches = new List<BubbleDistance>();
            if (board == null)
            {
                return matches;
            }
            var reached = new HashSet<IBubble> { this };
            var neighbors = new VectorHex[6];
            matches.Add(new BubbleDistance(this, 0));
            for (int i = 0; i < matches.Count; i++)
            {
                BubbleDistance current = matches[i];
                current.bubble.Position.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex neighbor in neighbors)
                {
                    if (!board.IsValidGridPosition(neighbor))
                    {
                        continue;
                    }
                    foreach (IBubble bubble in board.GetCells(neighbor))
                    {
                        if (bubble.isPoppable && !bubble.isPopped && !bubble.isScheduledToPop &&
                            bubble.bubbleColorMask.IsColor(color) && reached.Add(bubble))
                        {
                            matches.Add(new BubbleDistance(bubble, current.distance + 1));
                        }
                    }
                }
            }
            return matches;
        }
    }
}
