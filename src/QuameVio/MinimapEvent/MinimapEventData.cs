/*
 * Serializable configuration record for one minimap event. It holds text ids, a minimum app
 * version, a required level, a reward id, start and end times kept as strings, level file names,
 * files to download, and files to preload per scene. The start and end strings are parsed on
 * demand into UTC DateTimes and cached after the first successful parse. The copy constructor
 * builds new arrays, dictionaries and lists, so editing a copy's collections leaves the source
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuameVio.MinimapEvent {
    [Serializable]
    public class MinimapEventData {
        public MinimapEventData() {
        }
        /// <summary>
        /// The source's levelsFileList, filesToDownload and loadFilesBeforeSceneLoad must be
        /// non-null, as each is read directly. The cached parsed times are not copied and are
        /// parsed again on first read.
        /// </summary>
        public MinimapEventData(MinimapEventData toDeepCopy) {
            ID = toDeepCopy.ID;
            minVersion = toDeepCopy.minVersion;
            drawer = toDeepCopy.drawer;
            requiredLevel = toDeepCopy.requiredLevel;
            header_id = toDeepCopy.header_id;
            eventFtueBlurb_id = toDeepCopy.eventFtueBlurb_id;
            eventPreLevelBlurb_id = toDeepCopy.eventPreLevelBlurb_id;
            eventTimeRunningOutBlurb_id = toDeepCopy.eventTimeRunningOutBlurb_id;
            facebookWinShare_id = toDeepCopy.facebookWinShare_id;
            facebookWinImage_id = toDeepCopy.facebookWinImage_id;
            rewardDataId = toDeepCopy.rewardDataId;
            startDateTime = toDeepCopy.startDateTime;
            endDateTime = toDeepCopy.endDateTime;
            // The copy's array takes the source's length, so it holds as many levels.
            levelsFileList = new string[toDeepCopy.levelsFileList.Length];
            toDeepCopy.levelsFileList.CopyTo(levelsFileList, 0);
            hoursBeforeComingSoon = toDeepCopy.hoursBeforeComingSoon;

            // String keys and values are immutable, so a new dictionary with the same pairs is
            // enough to keep edits apart.
            filesToDownload = new Dictionary<string, string>(toDeepCopy.filesToDownload);
            loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();
            // Each scene's list is copied too, so adding a file to the copy's list leaves the
            // source's list unchanged.
            foreach (string scene in toDeepCopy.loadFilesBeforeSceneLoad.Keys) {
                loadFilesBeforeSceneLoad.Add(scene, new List<string>(toDeepCopy.loadFilesBeforeSceneLoad[scene]));
            }
        }

        public string ID; // recommended: Use auto numerical value like 1,2,3...

        public string header_id = string.Empty; //Title String ID

        public string eventFtueBlurb_id = string.Empty; //Event FTUE window contents

        public string eventPreLevelBlurb_id = string.Empty; //First time text before play

        public string eventTimeRunningOutBlurb_id = string.Empty;

        public string facebookWinShare_id = string.Empty; //FB winning share description

        public string facebookWinImage_id = string.Empty; //FB winning share image

        /// <summary>
        /// Null or empty means no minimum; a value System.Version cannot parse makes
        /// MinimapEventDatabase exclude the event.
        /// </summary>
        public string minVersion = null;
        public bool drawer = false;
        /// <summary>
        /// The event is offered only when this is at most the model's highest main-game level
        /// completed: 10 needs level 10 completed.
        /// </summary>
        public int requiredLevel = 0;

        /// <summary>
        /// GetMinimapEventData may return a copy with this replaced by MinimapDefaultReward for
        /// players below a booster's required level.
        /// </summary>
        public string rewardDataId;

        /// <summary>
        /// Month first, as configured: parsed with DateTime.TryParse in the invariant culture
        /// whatever the device's, then converted to UTC; the placeholder never parses, leaving the
        /// event skipped.
        /// </summary>
        public string startDateTime = "mm/dd/yyyy hh:mm:ss";
        /// <summary>
        /// Exclusive end: FindCurrentEvent requires server time to be strictly before it.
        /// </summary>
        public string endDateTime = "mm/dd/yyyy hh:mm:ss";

        private DateTime? m_parsedStartTime = null;
        /// <summary>
        /// Only a successful parse is cached, so while the string fails, each read calls TryParse
        /// again and returns null; once cached, later edits to startDateTime are not seen. A string
        /// without a zone parses as Unspecified, which ToUniversalTime treats as device-local time.
        /// </summary>
        public DateTime? parsedStartTime {
            get {
                if (!m_parsedStartTime.HasValue) {
                    DateTime dt;
                    if (DateTime.TryParse(startDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) {
                        m_parsedStartTime = dt.ToUniversalTime();
                    }
                }
                return m_parsedStartTime;
            }
        }

        private DateTime? m_parsedEndTime = null;
        /// <summary>
        /// Same caching and local-time reading as parsedStartTime, applied to endDateTime.
        /// </summary>
        public DateTime? parsedEndTime {
            get {
                if (!m_parsedEndTime.HasValue) {
                    DateTime dt;
                    if (DateTime.TryParse(endDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) {
                        m_parsedEndTime = dt.ToUniversalTime();
                    }
                }
                return m_parsedEndTime;
            }
        }

        /// <summary>
        /// Its length is the level count reported by numberOfLevels, five slots by default. Each
        /// entry is a file requested from the CDN and checked for a local copy before the event is
        /// shown.
        /// </summary>
        public string[] levelsFileList = new string[5];

        /// <summary>
        /// Subtracted from the parsed start: a start of 12:00 with 6 makes the event findable and
        /// coming soon from 06:00.
        /// </summary>
        public int hoursBeforeComingSoon; // The earliest you are allowed to see the event.

        /// <summary>
        /// Only the values are used here: each is requested from the CDN and must have a local path
        /// before the event is shown.
        /// </summary>
        public Dictionary<string, string> filesToDownload = new Dictionary<string, string>();

		public Dictionary<string, List<string>> loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();


		/// <summary>
		/// Debug text with one line per field; reading parsedStartTime and parsedEndTime here can
		/// fill their caches.
		/// </summary>
		public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(Dump("Minimap Event ID:", ID));
            sb.Append(Dump("parsedStartTime:", parsedStartTime));
            sb.Append(Dump("parsedEndTime:", parsedEndTime));
			sb.Append(Dump("requiredLevel:", requiredLevel));

            return sb.ToString();
        }

        private string Dump(string name, object value) {
            return $"{name}: {value}\n";
        }
    }
}
