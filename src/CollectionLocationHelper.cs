/*
 * Starts a timed sale for one location by writing its id and an end time, stored as DateTime
 * ticks, into the save service's player data. It does nothing if a sale recorded there is still
 * running. A new sale needs GameConstants to be loaded and LOCATION_SALE_TIME to be positive, and
 * it lasts that many hours from the current server time.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;

public static class CollectionLocationHelper
{
    public static void StartLocationSaleIfNoneRunning(string newLocationIdForSale, LannodexSaveService saveService)
    {
        if (string.IsNullOrEmpty(newLocationIdForSale))
        {
            LogIt.Error("CollectionLocationHelper", "Cannot start a new location sale for a missing newLocationIdForSale");
            return;
        }

        if (saveService == null || saveService.playerData == null)
        {
            LogIt.Error("CollectionLocationHelper", "Cannot start a new location sale with missing playerData");
            return;
        }

        // A sale counts as active only when an id is stored and the server time has not passed the
        // stored end. A stored end of 0 ticks becomes DateTime.MinValue, so such a sale always
        // counts as expired.
        bool isCurrentLocationSaleRunning = !string.IsNullOrEmpty(saveService.playerData.NewLocationIdForSale);
        var currentLocationSaleEndTime = new DateTime(saveService.playerData.NewLocationSaleEndTime);
        var currentServerTime = ServerTime.GetCurrentServerDateTime();
        bool currentServerTimeIsPastLocationSaleEndTime = currentServerTime > currentLocationSaleEndTime;
        bool currentLocationSaleIsActive = isCurrentLocationSaleRunning && !currentServerTimeIsPastLocationSaleEndTime;

        if (currentLocationSaleIsActive)
        {
            // Ignore the request, we already have an active that has not expired yet
            return;
        }

        if (!GameConstants.ConstantsLoaded)
        {
            // No GameConstants no start!
            return;
        }

        int locationSaleTime;
        bool saleTimeWasLoaded = GameConstants.TryGetInt("LOCATION_SALE_TIME", out locationSaleTime);
        if (!saleTimeWasLoaded)
        {
            // No sale time found in the GameConstants
            return;
        }

        // The constant is read as whole hours: a value of 24 gives a TimeSpan of one day.
        var newSaleDuration = new TimeSpan(locationSaleTime, 0, 0);
        if (newSaleDuration <= TimeSpan.Zero)
        {
            // CAnnot start a sale with a negative or 0 time
            return;
        }

        // Start the location sale
        saveService.playerData.NewLocationIdForSale = newLocationIdForSale;
        // With a server time of 10:00 and a value of 24, the end becomes 10:00 the next day, and
        // its Ticks are what gets stored.
        currentLocationSaleEndTime = currentServerTime + newSaleDuration;
        saveService.playerData.NewLocationSaleEndTime = currentLocationSaleEndTime.Ticks;

        LogIt.Garth("CollectionLocationHelper", "Set new location sale for " + newLocationIdForSale + " to end at " + currentLocationSaleEndTime);
    }

}
