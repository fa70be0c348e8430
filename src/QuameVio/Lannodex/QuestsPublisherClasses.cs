namespace QuameVio.Lannodex
{
    /// <summary>What publishes a quest event.</summary>
    public enum QuestsPublisherClasses
    {
        DecorationsMover
    }

    /// <summary>What part of it.</summary>
    public enum QuestsSubSections
    {
        Movement
    }
}
