using System.Collections.Generic;
using UnityEngine;

namespace QuameVio
{
    /// <summary>An icon database kept as an asset: the ids that have an icon under Resources/Icons.</summary>
    public class ScriptableObjectIconDatabase : ScriptableObject, IIconDatabase
    {
        [SerializeField] private List<string> m_iconIds = new List<string>();

        public Sprite GetIcon(string iconId)
        {
            return m_iconIds.Contains(iconId) ? Resources.Load<Sprite>("Icons/" + iconId) : null;
        }
    }
}
