using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>An item of the placemat that a drag can move to another tile.</summary>
    public interface IPlacematRepositionable
    {
        Transform transform { get; }
    }
}
