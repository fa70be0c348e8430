/*
 * Two dictionaries are kept in step, key to value and value to key, so no value can sit under two
 * keys.
 */
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>A dictionary whose values are unique too, so each value knows its key.</summary>
    public class OneToOneDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_values = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> m_keys = new Dictionary<TValue, TKey>();

        public IEnumerable<TValue> Values
        {
            get { return m_values.Values; }
        }

        public void Add(TKey key, TValue value)
        {
            // Each Add throws on a duplicate, the first for a repeated key and the second for a
            // repeated value.
            m_values.Add(key, value);
            m_keys.Add(value, key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return m_values.TryGetValue(key, out value);
        }

        /// <summary>
        /// A key that isn't present is ignored. Otherwise both directions are removed together.
        /// </summary>
        public void Remove(TKey key)
        {
            TValue value;
            if (m_values.TryGetValue(key, out value))
            {
                m_values.Remove(key);
                m_keys.Remove(value);
            }
        }

        public void Clear()
        {
            m_values.Clear();
            m_keys.Clear();
        }
    }
}
