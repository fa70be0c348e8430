/*
 * Component with inspector-set buttons to disable during sync, a delete counter starting at zero,
 * and a lock key string; it declares no methods.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public class ClearPlayerDataOnClick : MonoBehaviour
    {
        //=============================================================
        // member data
        //=============================================================

        #pragma warning disable 0649

        [SerializeField]
        private Button[] m_buttonsToDisableDuringSync;

        #pragma warning restore 0649

        private int m_deleteCounter = 0;
        private const string lockKey = "ClearPlayerDataOnClick";
    }
}
