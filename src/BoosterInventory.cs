using System;
using System.Collections.Generic;

/// <summary>
/// How many of each booster the player holds.
/// </summary>
[Serializable]
public class BoosterInventory
{
    public Dictionary<BoosterType, int> quantities = new Dictionary<BoosterType, int>();

    public void Add(BoosterType type, int amount)
    {
        quantities[type] = GetQuantity(type) + amount;
    }

    public int GetQuantity(BoosterType type)
    {
        int quantity;
        return quantities.TryGetValue(type, out quantity) ? quantity : 0;
    }
}
