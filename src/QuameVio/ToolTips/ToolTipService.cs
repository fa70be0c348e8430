/*
 * Keeps one instance of each tooltip prefab, loaded by name from Resources under ToolTips/ and
 * parented to the popup service's attach point. GetToolTip creates the instance on first request,
 * hides it and caches it by name, so later requests reuse it. OpenAt hides every cached tooltip,
 * then moves the chosen one, brings it to the front and starts a coroutine that hides it after its
 * own seconds. The service itself is created as a persistent object on first access to instance.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.ToolTips
{
    /// <summary>Builds each tooltip once from Resources/ToolTips and shows one at a time over the popups.</summary>
    public class ToolTipService : MonoBehaviour
    {
        private static ToolTipService s_instance;

        private readonly Dictionary<string, ToolTipBase> m_toolTips = new Dictionary<string, ToolTipBase>();

        public static ToolTipService instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = PersistentObject.Create<ToolTipService>("ToolTipService");
                }
                return s_instance;
            }
        }

        public T GetToolTip<T>(string toolTipName) where T : ToolTipBase
        {
            ToolTipBase toolTip;
            if (!m_toolTips.TryGetValue(toolTipName, out toolTip))
            {
                // The prefab is loaded and instantiated only when the name is not cached yet, so
                // each name costs one load for the service's lifetime.
                toolTip = Instantiate(Resources.Load<T>("ToolTips/" + toolTipName), NewPopupService.Instance.attachPoint);
                toolTip.name = toolTipName;
                toolTip.gameObject.SetActive(false);
                m_toolTips[toolTipName] = toolTip;
            }
            // The as cast gives null when the cached tooltip under this name is not a T, for
            // example if it was first requested with another type.
            return toolTip as T;
        }

        /// <summary>Opens the tooltip where it is.</summary>
        public void Open(ToolTipBase toolTip)
        {
            OpenAt(toolTip, toolTip.transform.position);
        }

        public void OpenAt(ToolTipBase toolTip, Vector3 position)
        {
            // Stopping every coroutine cancels the pending hide of the previous opening, so
            // reopening the same tooltip does not get it hidden early by the older timer.
            StopAllCoroutines();
            foreach (ToolTipBase other in m_toolTips.Values)
            {
                other.gameObject.SetActive(false);
            }
            toolTip.transform.position = position;
            // Being the last sibling draws it above the other children of the attach point.
            toolTip.transform.SetAsLastSibling();
            toolTip.gameObject.SetActive(true);
            StartCoroutine(HideRoutine(toolTip));
        }

        private static IEnumerator HideRoutine(ToolTipBase toolTip)
        {
            yield return new WaitForSeconds(toolTip.seconds);
            toolTip.gameObject.SetActive(false);
        }
    }
}
