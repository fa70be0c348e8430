using System.Collections.Generic;

/// <summary>A draw where each entry's chance is its weight over the total.</summary>
public class Raffle<T>
{
    private readonly List<KeyValuePair<T, float>> m_entries = new List<KeyValuePair<T, float>>();

    public void SetWeight(T item, float weight)
    {
        m_entries.RemoveAll(e => EqualityComparer<T>.Default.Equals(e.Key, item));
        m_entries.Add(new KeyValuePair<T, float>(item, weight));
    }

    /// <summary>The winner, or the default when nothing has a weight.</summary>
    public T PickWinner()
    {
        float total = 0f;
        foreach (KeyValuePair<T, float> entry in m_entries)
        {
            total += entry.Value;
        }
        float ticket = UnityEngine.Random.Range(0f, total);
        foreach (KeyValuePair<T, float> entry in m_entries)
        {
            if (entry.Value > 0f && ticket <= entry.Value)
            {
                return entry.Key;
            }
            ticket -= entry.Value;
        }
        return default(T);
    }
}
