/*
 * Serializable definition of one seasonal event: its mission type and filters, goal amount, level
 * gate, pay-to-win base cost, start and end times as both text and parsed DateTime, and the
 * downloads it needs. ToString builds a multi-line summary through Dump.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [Serializable]
    public class SeasonalEventData
    {
        public string ID;
        public string headerLocID;
        public string objectiveIcon;
        public string blurbID;
        public EventMissionType missionType;
        /// <summary>
        /// Names of accepted supers; an empty list means any. WinLevel also matches against this
        /// list.
        /// </summary>
        public List<string> superType = new List<string>();
        /// <summary>
        /// Colors that count for PopBubbles missions; an empty list means every colored bubble
        /// counts.
        /// </summary>
        public List<BubbleColorMask> color = new List<BubbleColorMask>();
        public int requiredLevel;
        public int amount;
        public int basePayToWinCost;
        public string startDateTime = "mm/dd/yyyy hh:mm:ss";
        public string endDateTime = "mm/dd/yyyy hh:mm:ss";
        public DateTime parsedStartTime = DateTime.MinValue;
        /// <summary>
        /// Stays DateTime.MinValue until assigned; timeRemaining subtracts server time from it.
        /// </summary>
        public DateTime parsedEndTime = DateTime.MinValue;
        public List<string> filesToDownload = new List<string>();
        public string assetBundleName = string.Empty;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append( Dump( "Seasonal Event ID:", ID ) );
            // ToLongTimeString prints only the time of day, so the dates of start and end are not
            // shown.
            sb.Append( Dump( "parsedStartTime:", parsedStartTime.ToLongTimeString() ) );
            sb.Append( Dump( "parsedEndTime:", parsedEndTime.ToLongTimeString() ) );
            sb.Append( Dump( "amount:", amount ) );
            sb.Append( Dump( "requiredLevel:", requiredLevel ) );

            return sb.ToString();
        }

        private string Dump( string name, object value )
        {
            return string.Format( "{0}: {1}\n", name, value );
        }
    }
}
