/*
 * Tracks one player's progress in a seasonal event and turns gameplay calls into progress counts.
 * One static SeasonalEventData describes the current event for every instance. BubblePopped,
 * SuperActivated and WinLevel each add to progress only when the event's missionType matches,
 * filtered by its color or superType lists; while that data is null they log an error and do
 * nothing. GetProgressRatio divides progress by the event's amount and feeds PayToWinCost, while
 * timeRemaining and TimeRemainingText compare the event's parsed end time against server time.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ActiveSeasonalEvent
    {
        private static LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        public string                    seasonalEventId;
        /// <summary>
        /// Static, so every instance reads the same event definition; assigning it changes the
        /// goal, filters and end time for all of them at once.
        /// </summary>
        public static SeasonalEventData  seasonalEventData;
        public string seasonCohort = "CONTROL";

        /// <summary>
        /// Copies the id, cohort, progress, seen flag and paid flag, which together are the whole
        /// per-instance state; the static event data is shared, not copied.
        /// </summary>
        public ActiveSeasonalEvent( ActiveSeasonalEvent original )
        {
            seasonalEventId    = original.seasonalEventId;
            seasonCohort        = original.seasonCohort;
            progress            = original.progress;
            playerHasSeen       = original.playerHasSeen;
            paidToWin           = original.paidToWin;
        }

        /// <summary>
        /// Starts with zero progress and both flags false, the property defaults.
        /// </summary>
        public ActiveSeasonalEvent( string seasonId, string cohort )
        {
            seasonalEventId    = seasonId;
            seasonCohort        = cohort;
        }

        public ActiveSeasonalEvent( string seasonId, string cohort, int aProgress, bool playerAccepted, bool aPaidToWin )
        {
            seasonalEventId = seasonId;
            seasonCohort = cohort;
            progress = aProgress;
            playerHasSeen = playerAccepted;
            paidToWin = aPaidToWin;
        }

        public int      progress            { get; set; }
        public bool     playerHasSeen       { get; set; }
        public bool     paidToWin           { get; set; }

        /// <summary>
        /// Recomputed on each read from the current server time; null until server time is fetched
        /// or while no event is set, and negative once the end time has passed.
        /// </summary>
        public static TimeSpan? timeRemaining
        {
            get
            {
                if ( seasonalEventData == null || !ServerTime.isServerTimeFetched )
                {
                    return null;
                }

                return seasonalEventData.parsedEndTime - ServerTime.GetCurrentServerDateTime();
            }
        }

        public void BubblePopped( IBubble bubble )
        {
            if ( seasonalEventData == null )
            {
                LogIt.Error( this, "null seasonalEventData" );
                return;
            }

            // Only colored bubbles count; other IBubble kinds are ignored. An empty color list
            // counts every colored bubble, otherwise the bubble adds one per listed color it
            // matches, so a bubble matching two listed colors adds two.
            if ( seasonalEventData.missionType == EventMissionType.PopBubbles )
            {
                ColoredBubbleBase aBaseBubble = bubble as ColoredBubbleBase;
                if ( aBaseBubble != null )
                {
                    if ( seasonalEventData.color.Count == 0 )
                    {
                        progress += 1;
                    } 
                    else
                    {
                        for ( int i = 0; i < seasonalEventData.color.Count; ++i)
                        {
                            if ( BubbleColorMaskExtensions.IsColor( seasonalEventData.color[i], aBaseBubble.bubbleColorMask) )
                            {
                                progress += 1;
                            }
                        }
                    }
                }
            }
        }

        public void SuperActivated( string super )
        {
            if ( seasonalEventData == null )
            {
                LogIt.Error( this, "null seasonalEventData" );
                return;
            }

            if( seasonalEventData.missionType == EventMissionType.UseSuper )
            {
                Debug.Log( "Care about Super" );

                // An empty superType list accepts any super; otherwise each entry equal to the
                // given name adds one.
                if( seasonalEventData.superType.Count == 0 )
                {
                    Debug.Log( "Any Super Active" );
                    progress += 1;
                }
                else
                {
                    for( int i = 0; i < seasonalEventData.superType.Count; ++i)
                    {
                        Debug.Log( "Looking for '" + seasonalEventData.superType[ i ] + "' found '" + super + "'" );
                        if( seasonalEventData.superType[ i ] == super )
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }

        public void WinLevel( string super )
        {
            if ( seasonalEventData == null )
            {
                LogIt.Error( this, "null seasonalEventData" );
                return;
            }

            // Win missions reuse the superType list as their filter, compared with the string
            // passed in, so an empty list counts every win.
            if ( seasonalEventData.missionType == EventMissionType.WinLevels )
            {
                Debug.Log( "Care about Win" );
                
                if( seasonalEventData.superType.Count == 0 )
                {
                    Debug.Log( "Any Win" );
                    progress += 1;
                }
                else
                {
                    for ( int i = 0; i < seasonalEventData.superType.Count; ++i )
                    {
                        Debug.Log( "Looking for '" + seasonalEventData.superType[ i ] + "' found '" + super + "'" );
                        if ( seasonalEventData.superType[ i ] == super )
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            string toReturn = string.Empty;
            toReturn = toReturn + "seasonalEventId '" + seasonalEventId + "'";
            toReturn = toReturn + ", progress '" + progress + "'";
            toReturn = toReturn + ", playerHasSeen '" + playerHasSeen + "'";
            toReturn = toReturn + ", seasonCohort '" + seasonCohort + "'";

            return toReturn;
        }

        /// <summary>
        /// Worked example: amount 20 and progress 5 give 0.25. The result is not clamped, so
        /// progress 30 against 20 gives 1.5.
        /// </summary>
        public float GetProgressRatio()
        {
            float totalProgress = 0f;

            if ( seasonalEventData == null )
            {
                LogIt.Error( this, "GetProgressRatio has a null seasonal event" );
                return 0;
            }

            totalProgress = seasonalEventData.amount;

            // With a goal of zero the divisor becomes progress itself, so the ratio is 1 once any
            // progress exists and 0 before that, instead of a division by zero.
            if (totalProgress == 0f)
            {
                LogIt.Error( this, "GetProgressRatio divide by zero" );
                totalProgress = ( progress != 0 ) ? progress : 1;
            }

            return progress / totalProgress;
        }

        public string TimeRemainingText()
        {
            string reportString = string.Empty;

            // Days are folded into the hour field, so 1 day 2 h 3 min 4 s prints "26:03:04"; a
            // missing or non-positive remaining time prints "00:00:00". Each read of timeRemaining
            // asks server time again.
            if ( timeRemaining != null && timeRemaining.Value.TotalSeconds > 0 )
            {
                reportString = string.Format(
                    "{0:00}:{1:00}:{2:00}",
                    timeRemaining.Value.Hours + timeRemaining.Value.Days * 24,
                    timeRemaining.Value.Minutes,
                    timeRemaining.Value.Seconds
                );
            }
            else
            {
                reportString = "00:00:00";
            }

            return reportString;
        }
        public int PayToWinCost()
        {
            // Progress takes off up to half the cost: with 50 of 100 done, the factor is 1 -
            // 0.5*0.5 = 0.75. The ratio handles a goal of zero.
            float fPartialProgress = 1 - GetProgressRatio() *.5f;
            fPartialProgress *= seasonalEventData.basePayToWinCost;

            // Truncates down to a multiple of 10: a base of 250 at half progress gives 187.5,
            // minus 7.5, so 180.
            return (int)( fPartialProgress - ( fPartialProgress % 10 ) );
        }

        public TimeSpan TimeSpent()
        {
            if ( seasonalEventData == null )
            {
                LogIt.Error( this, "TimeSpent has a null quest" );
                return new TimeSpan();
            }

            // The start comes from saved player data while the end is the device's UTC clock, not
            // server time, so the span follows the local clock.
            DateTime startTime = SaveService.playerData.activeSeasonalEventPlayerStartTime;
            DateTime endTime = DateTime.UtcNow;

            return endTime - startTime;
        }
    }
}
