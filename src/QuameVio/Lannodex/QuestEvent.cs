namespace QuameVio.Lannodex
{
    /// <summary>Quest events that the popups publish, by their number on the bus.</summary>
    public enum QuestEvent
    {
        RewardSequencePopupClosed = 3000
    }
}
