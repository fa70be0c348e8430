using System;

/// <summary>
/// One line of a reward: a booster (or coins, hearts, a character) and how many, either fixed or
/// rolled between a least and a most.
/// </summary>
[Serializable]
public class BoosterTouple
{
    public BoosterType booster;
    public int quantity;
    public bool isQuantityRandom;
    public int minQuantity;
    public int maxQuantity;
    public string NPCID;

    private int? m_rolledQuantity;

    public BoosterTouple()
    {
    }

    public BoosterTouple(BoosterType booster, int quantity, string npcId)
    {
        this.booster = booster;
        this.quantity = quantity;
        NPCID = npcId;
    }

    public BoosterTouple(BoosterTouple other) : this(other.booster, other.quantity, other.NPCID)
    {
        isQuantityRandom = other.isQuantityRandom;
        minQuantity = other.minQuantity;
        maxQuantity = other.maxQuantity;
    }

    /// <summary>The quantity: for a random one, drawn once and kept.</summary>
    public int GetRolledQuantity()
    {
        if (!isQuantityRandom)
        {
            return quantity;
        }
        if (!m_rolledQuantity.HasValue)
        {
            m_rolledQuantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);
        }
        return m_rolledQuantity.Value;
    }

    /// <summary>Draws the quantity again.</summary>
    public void Roll()
    {
        m_rolledQuantity = null;
        GetRolledQuantity();
    }

    public override string ToString()
    {
        return booster + " x" + (isQuantityRandom ? minQuantity + "-" + maxQuantity : quantity.ToString()) +
               (string.IsNullOrEmpty(NPCID) ? string.Empty : " " + NPCID);
    }
}
