/*
 * Builds the item list first, then, only when told to, runs a single reveal pass. The pass walks
 * the database in order and acts on the first location that passes its filter, changing the save
 * and queueing a popup. The reveal writes the save itself, while the item list only reads from it.
 */
using System;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.Popups;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The locations tab: a tile for each location of the database. On the opening that the
    /// location tutorial asks for, the first location unlocked by level and not yet shown joins the
    /// unlocked ones, its sale starts and the new-location popup opens.
    /// </summary>
    public class LocationsPaneViewModel : BaseViewModel
    {
        public LocationsPaneViewModel(PlayMakerFSM collectionFsm, bool shouldShowLocationFtue, Action onLocationClicked)
        {
            Items = new List<ILocationItemViewModel>();
            foreach (CollectionLocationData location in CollectionLocationDatabase.Instance.GetAllLocations())
            {
                var item = new LocationItemViewModel(location, collectionFsm, false);
                // The same callback is attached to every item and takes no arguments, so it cannot
                // tell which location was clicked.
                item.LocationClickedEvent += onLocationClicked;
                Items.Add(item);
            }
            if (shouldShowLocationFtue)
            {
                ShowNewLocation();
            }
        }

        public List<ILocationItemViewModel> Items { get; private set; }

        private static void ShowNewLocation()
        {
            LannodexSaveService saveService = LannodexSaveService.Instance;
            LannodexPlayerData playerData = saveService.playerData;
            foreach (CollectionLocationData location in CollectionLocationDatabase.Instance.GetAllLocations())
            {
                // Skips the default location, locations this player has not reached, and locations
                // already listed as seen for the first time.
                if (location.Id == CollectionLocationDatabase.DEFAULTLOCATION || !CollectionLocationDatabase.IsUnlocked(location, playerData) ||
                    playerData.locationsSeenFirstTimeInventory.Contains(location.Id))
                {
                    continue;
                }
                // This guard keeps the unlocked list free of duplicates when the location is
                // already unlocked.
                if (!playerData.UnlockedCollectionLocations.Contains(location.Id))
                {
                    playerData.UnlockedCollectionLocations.Add(location.Id);
                }
                CollectionLocationHelper.StartLocationSaleIfNoneRunning(location.Id, saveService);
                // Saved before the popup opens, so the unlock and the sale are kept whatever
                // happens to the popup.
                saveService.Save(false);
                NewLocationPopupView popup = NewPopupService.Instance.GetPopup<NewLocationPopupView>("NewLocationPopup");
                popup.ViewModel = new NewLocationPopupViewModel(location);
                // The popup closes itself through the service when it raises its close event.
                popup.CloseEvent += () => NewPopupService.Instance.ClosePopup(popup);
                NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
                // Returns after the first match, so at most one location is revealed per call.
                // With no match, nothing is saved and no popup opens.
                return;
            }
        }
    }
}
