/*
 * Groups the seasonal event definitions that belong to one named cohort, which defaults to
 * "CONTROL". GetSeasonalEventInfo looks an event up by ID, and Sort reorders the list in place so
 * events with higher required levels come first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [Serializable]
    public class SeasonalEventCohort
    {
        public string                   name     = "CONTROL";
        public List<SeasonalEventData>  seasonalEvents = new List<SeasonalEventData>();

        /// <summary>
        /// Linear search returning the first entry whose ID equals the argument; it returns null,
        /// after logging, for an empty id, an empty or null list, or an id not present.
        /// </summary>
        public SeasonalEventData GetSeasonalEventInfo( string seasonalEventId )
        {
            if ( string.IsNullOrEmpty(seasonalEventId) )
            {
                LogIt.Error( this, "Cannot GetSeasonalEventInfo a missing or null seasonalEventId" );
                return null;
            }

            if ( seasonalEvents == null || seasonalEvents.Count <= 0 )
            {
                string toLog = "seasonalEvents doesn't seem to have any SeasonalEventData for " + name + ". seasonalEvents.Count: ";
                toLog = toLog +
                        ( seasonalEvents != null ? seasonalEvents.Count.ToString() : "null" );
                LogIt.Error( this, toLog );
                return null;
            }

            for ( int i = 0; i < seasonalEvents.Count; ++i )
            {
                if ( seasonalEvents[i].ID == seasonalEventId )
                {
                    return seasonalEvents[i];
                }
            }

            Debug.LogWarning( "Cannot find Seasonal event info for " + seasonalEventId );
            return null;
        }

        /// <summary>
        /// Two bubble-sort passes in place: the first orders by ID in descending ordinal order, the
        /// second by requiredLevel descending. The second pass only swaps strictly larger levels,
        /// so equal levels keep their descending ID order: levels 5 "b", 5 "a", 3 "c" end up
        /// exactly so.
        /// </summary>
        public void Sort()
        {
            //sort by id
            bool isChanged = true;
            while ( isChanged )
            {
                isChanged = false;
                for ( int i = 1; i < seasonalEvents.Count; i++ )
                {
                    // Swaps when the later ID is greater, which moves larger IDs toward the front.
                    if ( string.CompareOrdinal( seasonalEvents[i].ID, seasonalEvents[i - 1].ID ) > 0 )
                    {
                        SeasonalEventData temp = seasonalEvents[i - 1];
                        seasonalEvents[i - 1] = seasonalEvents[i];
                        seasonalEvents[i] = temp;
                        isChanged = true;
                    }
                }
            }

            //then sort by level
            isChanged = true;
            while ( isChanged )
            {
                isChanged = false;
                for ( int i = 1; i < seasonalEvents.Count; i++ )
                {
                    if ( seasonalEvents[i].requiredLevel > seasonalEvents[i - 1].requiredLevel )
                    {
                        SeasonalEventData temp = seasonalEvents[i - 1];
                        seasonalEvents[i - 1] = seasonalEvents[i];
                        seasonalEvents[i] = temp;
                        isChanged = true;
                    }
                }
            }
        }
    }
}
