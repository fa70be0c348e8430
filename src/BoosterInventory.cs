using System;
using System.Collections.Generic;

/// <summary>
/// How many of each booster the player holds.
/// </summary>
[Serializable]
public class BoosterInventory
{
    public Dictionary<BoosterType, int> quantities = new Dictionary<BoosterType, int>();

    /// <summary>Called after every change.</summary>
    [NonSerialized]
    public Action onInventoryUpdated;

    public void Add(BoosterType type, int amount)
    {
        quantities[type] = GetQuantity(type) + amount;
        onInventoryUpdated?.Invoke();
    }

    /// <summary>Takes boosters away; the count does not go below zero.</summary>
    public void Remove(BoosterType type, int amount)
    {
        quantities[type] = Math.Max(0, GetQuantity(type) - amount);
        onInventoryUpdated?.Invoke();
    }

    public int GetQuantity(BoosterType type)
    {
        int quantity;
        return quantities.TryGetValue(type, out quantity) ? quantity : 0;
    }
}
