namespace QuameVio.BubbleShooter
{
    /// <summary>A bubble reached by a flood fill, and how many steps from its start.</summary>
    public class BubbleDistance
    {
        public BubbleDistance(IBubble bubble, int distance)
        {
            this.bubble = bubble;
            this.distance = distance;
        }

        public IBubble bubble;
        public int distance;
    }
}
