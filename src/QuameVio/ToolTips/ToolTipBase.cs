using UnityEngine;

namespace QuameVio.ToolTips
{
    /// <summary>A tooltip: opened at a point, it hides again after a few seconds.</summary>
    public class ToolTipBase : MonoBehaviour
    {
        [SerializeField] private float m_seconds = 2f;

        public float seconds
        {
            get { return m_seconds; }
        }
    }
}
