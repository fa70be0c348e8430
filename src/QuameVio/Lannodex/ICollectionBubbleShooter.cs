using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>A bubble shooter whose levels ask for items to collect.</summary>
    public interface ICollectionBubbleShooter
    {
        event Action<ItemProgress> CollectionCountUpdated;
    }
}
