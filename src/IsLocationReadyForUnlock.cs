/*
 * Decides whether any collection location other than the first can be unlocked: it checks every
 * location from the database against the player's progress and sends yesEvent or noEvent. During
 * the scan it also adds the first location to the unlocked list in player data if it is missing.
 */
using System;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;

public class IsLocationReadyForUnlock : CollectionAction
{
    public FsmEvent yesEvent;
    public FsmEvent noEvent;
    private const string FirstLocationId = "villageLocation";

    public override void OnEnter()
    {
        // The level number is one past the highest completed index. For example, index 4 gives
        // level 5, so a location requiring 5 passes and one requiring 6 is skipped.
        var levelOfUser = saveService.playerData.highestLevelCompletedIndex + 1;
        var unlockedCollectionLocationIds = saveService.playerData.UnlockedCollectionLocations;
        CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance.GetAllLocations();

        int? minLevelNumber = null;
        string locationWithMinLevelNumber = null;

        for (int i = 0; i < allLocations.Length; i++)
        {
            var locationId = allLocations[i].Id;
            if (locationId == FirstLocationId)
            {
                if (!unlockedCollectionLocationIds.Contains(locationId))
                    unlockedCollectionLocationIds.Add(locationId);
                continue;
            }

            if (allLocations[i].RequiredLevelNumber > levelOfUser || unlockedCollectionLocationIds.Contains(locationId))
                continue;

            // Among unlocked-free locations within reach, the lowest required level is kept. Only
            // whether one was found decides the event.
            if (minLevelNumber == null || allLocations[i].RequiredLevelNumber < minLevelNumber.Value)
            {
                minLevelNumber = allLocations[i].RequiredLevelNumber;
                locationWithMinLevelNumber = allLocations[i].Id;
            }
        }

        var fsmEvent = !string.IsNullOrEmpty(locationWithMinLevelNumber) ? yesEvent : noEvent;
        Fsm.Event(fsmEvent);
    }
}
