/*
 * Exposes its own transform through IPlacematRepositionable; a click on it only logs the frame
 * number.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
    public class BasePlacematRepositionable : MonoBehaviour, IPlacematRepositionable, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            LogIt.Log(Time.frameCount + " BasePlacematRepositionable.OnPointerClick");

        }

        Transform IPlacematRepositionable.transform => this.transform;
    }
}
