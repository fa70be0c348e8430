namespace QuameVio.BubbleShooter
{
    /// <summary>A coloured bubble that takes another of the level's colours at each turn's start.</summary>
    public class MorphBubble : ColoredBubble, IHandleTurnStart
    {
        public void OnTurnStart()
        {
            var colors = new System.Collections.Generic.List<BubbleColorMask>(board.levelBubbleColors.GetEnumerable());
            colors.Remove(bubbleColorMask);
            if (colors.Count > 0)
            {
                bubbleColorMask = colors[UnityEngine.Random.Range(0, colors.Count)];
            }
        }
    }
}
