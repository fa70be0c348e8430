namespace QuameVio.Lannodex
{
    /// <summary>What a daily quest asks for; a decoration quest names its decoration.</summary>
    public enum QuestType
    {
        popBubbles,
        connectFacebook,
        placeDecoration
    }
}
