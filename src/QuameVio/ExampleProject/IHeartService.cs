using System;

namespace QuameVio.ExampleProject
{
    /// <summary>The player's hearts: one is spent on a lost level, and they refill over time.</summary>
    public interface IHeartService
    {
        bool isUnlimitedHeartsActive { get; }

        int heartsRemaining { get; }

        /// <summary>Null when the hearts are full.</summary>
        TimeSpan? timeUntilNextHeart { get; }

        bool RemoveHeart();

        void AddHeart();

        void FillHearts();
    }
}
