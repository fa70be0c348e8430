using System.Collections.Generic;

namespace QuameVio.MinimapEvent
{
    /// <summary>The player's side of the minimap events, as the manager reads it.</summary>
    public interface IMinimapModel
    {
        string Cohort { get; }

        string ActiveEventId { get; set; }

        List<string> CompletedEventIds { get; }

        int HighestMainGameLevelNumberCompleted { get; }

        int LevelNumberCompleted { get; }

        bool RewardsGivenForActiveEvent { get; }
    }
}
