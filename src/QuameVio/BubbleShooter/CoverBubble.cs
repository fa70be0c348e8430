namespace QuameVio.BubbleShooter
{
    /// <summary>A colourless cover that breaks when a bubble next to it pops in a match.</summary>
    public class CoverBubble : BaseBubble, IHandleBubblePop
    {
        public void OnBubblePopped(IBubble bubble)
        {
            if (bubble.wasPoppedBy == PopCondition.Match && Position.IsNeighbor(bubble.Position))
            {
                SchedulePop(0f, isChainable);
            }
        }

        public void OnBubblePopEnded(IBubble bubble)
        {
        }
    }
}
