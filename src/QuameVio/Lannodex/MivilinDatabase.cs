using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The characters and decorations of the collection, loaded from Resources.
    /// </summary>
    public class MivilinDatabase : ScriptableObject
    {
        private static MivilinDatabase s_instance;

        [SerializeField] private List<string> m_decorationIds = new List<string>();

        public static MivilinDatabase Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load<MivilinDatabase>(nameof(MivilinDatabase));
                }
                return s_instance;
            }
        }

        public bool HasDecorationData(string itemId)
        {
            return m_decorationIds.Contains(itemId);
        }

        public NpcType GetNpcType(string npcId)
        {
            return m_decorationIds.Contains(npcId) ? NpcType.DECORATION : NpcType.MIVILIN;
        }
    }
}
