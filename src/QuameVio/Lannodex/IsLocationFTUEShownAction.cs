/*
 * Reports whether the initial location tutorial should be skipped. It sends yesEvent when the
 * tutorial is recorded as completed or the player is below the threshold, and noEvent otherwise.
 * On the noEvent path, if the winter location is not yet unlocked, it unlocks it, starts its sale
 * if none is running, and saves.
 */
using HutongGames.PlayMaker;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class IsLocationFTUEShownAction : CollectionAction
    {
        /// <summary>
        /// The same key that LocationFTUEShownAction adds to completed tutorials.
        /// </summary>
        public const string INITIAL_LOCATION_FTUE = "INITIAL_LOCATION_FTUE";
        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        public override void OnEnter()
        {
            base.OnEnter();
            var shown = saveService.playerData.completedFtues.Contains(INITIAL_LOCATION_FTUE);
            if (shown)
            {
                Fsm.Event(yesEvent);
            }
            else
            {
                if (saveService.playerData.highestLevelCompletedIndex >= 34) //Level 35 (Completed level 34)
                {
                    if (!saveService.playerData.UnlockedCollectionLocations.Contains("winterLocation"))
                    {
                        saveService.playerData.UnlockedCollectionLocations.Add("winterLocation");
                        CollectionLocationHelper.StartLocationSaleIfNoneRunning("winterLocation", saveService);
                        saveService.Save();
                    }
                    Fsm.Event(noEvent);
                }
                else
                {
                    Fsm.Event(yesEvent);
                }
            }
        }
    }
}
