/*
 * Draws the locations tab. On a full refresh, and also on any single property change, it destroys
 * every location tile it made and instantiates a fresh tile under the grid parent for each item
 * view model. A view that has no view model by Start deactivates its own object.
 */
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The locations tab: one tile for each location.</summary>
    public class LocationsPaneView : BaseView<LocationsPaneViewModel>
    {
        [SerializeField] private LocationItemView m_locationItemPrefab;
        [SerializeField] private Transform m_gridParent;

        private readonly List<LocationItemView> m_items = new List<LocationItemView>();

        private void Start()
        {
            if (ViewModel == null)
            {
                // Start runs once, so a view model assigned after this point does not reactivate
                // the object.
                gameObject.SetActive(false);
            }
        }

        public void HidePane()
        {
            foreach (LocationItemView item in m_items)
            {
                // Unity defers Destroy to the end of the frame, so the old tiles remain alongside
                // the new ones for the rest of this frame.
                Destroy(item.gameObject);
            }
            m_items.Clear();
        }

        protected override void RefreshView()
        {
            HidePane();
            foreach (ILocationItemViewModel itemViewModel in ViewModel.Items)
            {
                LocationItemView item = Instantiate(m_locationItemPrefab, m_gridParent);
                // Tiles are named by their localization id in the scene hierarchy.
                item.name = itemViewModel.LocationNameLocalizationId;
                item.ViewModel = itemViewModel;
                m_items.Add(item);
            }
        }

        protected override void RefreshProperty(string key)
        {
            // Any property change rebuilds every tile instead of updating one.
            RefreshView();
        }
    }
}
