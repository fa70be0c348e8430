using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A reward a chest can give: its lines, the pool (chest) it is in, its weight in the draw, and
/// the level the player must reach for it.
/// </summary>
[Serializable]
public class RewardData
{
    public string id;
    public int pool;
    public float weight = 1f;
    public int requiredLevel;
    public List<BoosterTouple> boosters = new List<BoosterTouple>();

    public RewardData()
    {
    }

    public RewardData(RewardData other)
    {
        id = other.id;
        pool = other.pool;
        weight = other.weight;
        requiredLevel = other.requiredLevel;
        boosters = other.boosters.Select(b => new BoosterTouple(b)).ToList();
    }

    public int GetRequiredLevel()
    {
        return requiredLevel;
    }

    /// <summary>Draws the quantity of each random line.</summary>
    public void Roll()
    {
        foreach (BoosterTouple booster in boosters)
        {
            booster.Roll();
        }
    }
}
