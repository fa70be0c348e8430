/*
 * Lazily created singleton that fetches an encrypted level-testing CSV through the priority
 * download manager. The file is decrypted and parsed row by row into a per-level map from cohort
 * column name to bubble count. GetBubbles reads that map with the cohort taken from game
 * constants. Until a download has been parsed, GetBubbles returns null for every level.
 */
using QuameVio.ServerService;
using System.Collections.Generic;
using System.IO;

namespace QuameVio.Lannodex
{
	public class ABTesting
	{
		//==========
		// constants
		//==========

		private const string CSV_FILENAME = "LevelTesting.csv";

		//==========
		// static data
		//==========

		private static ABTesting s_instance;

		//==========
		// member data
		//==========

		private List<string> m_header;
		/// <summary>
		/// Outer key is the level number; the inner map goes from a header column name to that
		/// row's non-empty cell text.
		/// </summary>
		private Dictionary<int, Dictionary<string, string>> m_levels = new Dictionary<int, Dictionary<string, string>>();

		//==========
		// constructors
		//==========

		#region constructors

		public ABTesting() { }

		#endregion

		//==========
		// public static methods
		//==========

		#region static methods

		public static ABTesting Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new ABTesting();

					if (s_instance == null)
					{
						LogIt.Error("ABTesting", "null s_instance");
					}
				}

				return s_instance;
			}
		}

		#endregion

		//==========
		// public methods
		//==========

		#region public methods

		public void CheckCdnForUpdatedBubbleCounts()
		{
			IPriorityDownloadManager downloadManager = PriorityDownloadManager.Instance;
			// The result arrives later in HandleDownloadCallback.
			downloadManager.GetLocalPathAsync(new DownloadRequest(CSV_FILENAME, HandleDownloadCallback));
		}

		// if we don't find a specific bubble for the chosen group, return the control group number
		// otherwise, return null
		public int? GetBubbles(int levelNumber)
		{
			Dictionary<string, string> line;
			if (!m_levels.TryGetValue(levelNumber, out line)) { return null; }

			string bubbles;
			// Example: header "Level,CONTROL,B" and row "12,30,25" give 25 for group "B". Group
			// "C" gives 30 from CONTROL, and a non-numeric cell gives null.
			if (!line.TryGetValue(group, out bubbles) && !line.TryGetValue(DefaultCohort, out bubbles)) { return null; }

			int bubbleCount;
			if (!int.TryParse(bubbles, out bubbleCount)) { return null; }

			return bubbleCount;
		}

		#endregion

		//==========
		// private properties
		//==========

		#region private properties

		private string group
		{
			get
			{
				string value = null;

				// The group is read on every GetBubbles call; if the constant is missing, an error
				// is logged and the CONTROL cohort is used.
				if(GameConstants.TryGetString("LEVEL_DATA_GROUP", out value)) { return value; }

				LogIt.Error("ABTesting", "Failed to get group.");
				return DefaultCohort;
			}
		}

		#endregion


		//==========
		// private methods
		//==========

		#region private methods

		private void HandleDownloadCallback(CdnResult cdnResult)
		{
			if (cdnResult.Success)
			{
				if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
				{
					try
					{
						LoadCSV(cdnResult.LocalPath);
					}
					catch (System.Exception e)
					{
						LogIt.Error("ABTesting", e.Message);
					}
				}
				else
				{
					LogIt.Error("ABTesting", "The file does not exist on the path.");
				}
			}
			else
			{
				LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
			}
		}

		private void LoadCSV(string localPath)
		{
			string csvText = null;

			if (File.Exists(localPath))
			{
				try
				{
					csvText = File.ReadAllText(localPath);
					// Read or decrypt errors are logged, not thrown.
					csvText = Encryption.Decrypt(csvText);
				}
				catch (System.Exception e)
				{
					LogIt.Error("ABTesting", e.Message);
				}
			}
			else
			{
				LogIt.Error("AbTesting", "The file does not exist on the path.");
			}

			// Empty or null text leaves previously loaded level data untouched.
			if (!string.IsNullOrEmpty(csvText))
			{
				fgCSVReader.LoadFromString(csvText, ReadCSV);
			}
		}

		private void ReadCSV(int lineIndex, List<string> line)
		{
			// The reader's row 0 is the header, which must arrive before any data row, since
			// ParseLine indexes m_header.
			if (lineIndex == 0)
			{
				ParseHeader(line);
			}
			else
			{
				ParseLine(line);
			}
		}

		private void ParseHeader(List<string> line)
		{
			m_header = new List<string>(line);
		}

		private void ParseLine(List<string> line)
		{
			int level;

			// Column 0 holds the level number; rows where it isn't an int, such as blank lines,
			// are skipped with a warning.
			if (!int.TryParse(line[0], out level))
			{
				LogIt.WarnFormat("ABTesting", "Cannot parse {0} into level number (int)", line[0]);
				return;
			}

			Dictionary<string, string> levelData = new Dictionary<string, string>(line.Count - 1);

			// Both counts bound the loop, so short rows are tolerated and cells past the last
			// header are ignored.
			for (int i = 1; i < m_header.Count && i < line.Count; ++i)
			{
				string score = line[i];

				if (!string.IsNullOrEmpty(score) && !string.IsNullOrEmpty(m_header[i]))
				{
					levelData[m_header[i]] = score;
				}
			}

			// A level number seen again replaces its earlier entry. Levels missing from a new file
			// keep their old data, since the map is never cleared.
			m_levels[level] = levelData;
		}

		#endregion
		private const string DefaultCohort = "CONTROL";
	}
}
