/*
 * Holds bundle entries grouped by cohort and answers which bundle, if any, applies to a SKU for a
 * given cohort and the running app version. The list comes from the asset, from UpdateData, or
 * from an encrypted JSON file read by LoadFromJsonFile. SaveToJson writes the same encrypted form
 * with ".json" appended to the given name. A lookup filters by cohort, then bundle id, then
 * MeetsVersionRequirement, and stops at the first entry that passes.
 */
namespace QuameVio.Lannodex
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using FullInspector;
	using UnityEngine;

	[CreateAssetMenu]
	public class IAPBundleDatabase : ScriptableObject
	{
		[SerializeField]
		private string m_spreadSheetId;

		[SerializeField]
		private string m_tableNameInSheet;

		[SerializeField]
		private List<IAPBundleCohortDataPair> m_cohortDataList;

		private bool m_stopLogSpam;

		/// <summary>
		/// Returns the first bundle whose id matches and whose minimum version this app meets,
		/// within the matching cohorts; null when the list is missing or nothing matches.
		/// </summary>
		public IAPBundleData? GetIapBundleDataById(string iapId, string cohortGroup)
		{
			if (m_cohortDataList == null)
			{
				return null;
			}
			for (int i = 0; i < m_cohortDataList.Count; i++)
			{
				IAPBundleCohortDataPair iapBundleCohortDataPair = m_cohortDataList[i];
				// Cohort names use exact ordinal string equality, so case must match.
				if (iapBundleCohortDataPair.cohort != cohortGroup)
				{
					continue;
				}
				for (int j = 0; j < m_cohortDataList[i].iapbundles.Count; j++)
				{
				
					IAPBundleCohortDataPair iapBundleCohortDataPair1 = m_cohortDataList[i];
					IAPBundleData cohortBundleDataList = iapBundleCohortDataPair1.iapbundles[j];
					// Entries for the same id that fail the version check are skipped, so a later
					// entry with a lower minimum can still match.
					if (cohortBundleDataList.BundleId == iapId && MeetsVersionRequirement(cohortBundleDataList))
					{
						return cohortBundleDataList;
					}
				}
			}
			return null;
		}

		public void RetrieveDataFromGoogleSheet()
		{
		}

		public void UpdateData(List<IAPBundleCohortDataPair> _cohortDataList)
		{
			m_cohortDataList = _cohortDataList;
		}

		public void SaveToJson(string filename)
		{
			var encodedJsonData = SerializationHelpers.SerializeToContent<List<IAPBundleCohortDataPair>, JsonNetSerializer>(m_cohortDataList);

			encodedJsonData = Encryption.Encrypt(encodedJsonData);
			// The ".json" suffix is added here, so callers pass the name without an extension,
			// while LoadFromJsonFile expects the full path.
			File.WriteAllText(filename + ".json", encodedJsonData);
		}

		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string rawJsonText = File.ReadAllText(pathToJsonFileWithExtension);
			LoadFromJsonString(rawJsonText);
		}

		private void LoadFromJsonString(string json)
		{
			// The content must be in the encrypted form that SaveToJson writes; decryption comes
			// before parsing.
			json = Encryption.Decrypt(json);
			List<IAPBundleCohortDataPair> iapBundleCohortDataPairs = null;
			try
			{
				iapBundleCohortDataPairs = SerializationHelpers.DeserializeFromContent<List<IAPBundleCohortDataPair>, JsonNetSerializer>(json);
			}
			catch (Exception)
			{
				iapBundleCohortDataPairs = null;
				throw;
			}
			finally
			{
				// On a parse failure the variable is null, so the current list is kept and the
				// exception still reaches the caller.
				if (iapBundleCohortDataPairs != null)
				{
					m_cohortDataList = iapBundleCohortDataPairs;
				}
			}
		}

		/// <summary>
		/// Returns true when the bundle has no minimum, false when the minimum cannot be parsed,
		/// and otherwise compares versions part by part, e.g. app 2.10.0 meets minimum 2.9.5.
		/// Missing parts compare lower, so app 1.2 does not meet minimum 1.2.0. An empty or
		/// unparseable app version becomes 0.0.0, which fails any minimum above that.
		/// </summary>
		bool MeetsVersionRequirement(IAPBundleData iapBundleData)
		{
			var appVersionString = Application.version.Trim();
			if (string.IsNullOrEmpty(appVersionString))
			{
				LogIt.Error(nameof(IAPBundleDatabase), "Unexpected appVersionString " + appVersionString);
				appVersionString = "0.0.0";
			}
			Version appVersion;
			try
			{
				appVersion = new Version(appVersionString);
			}
			catch (Exception exception)
			{
				LogIt.Error(nameof(IAPBundleDatabase), $"Unable to parse appVersionString {appVersionString}. Received {exception}: {exception.Message}");
				appVersion = new Version(0, 0, 0);
			}
			var minimapMinVersionString = iapBundleData.MinVersion;
			if (string.IsNullOrEmpty(minimapMinVersionString))
			{
				return true;
			}
			Version minimapMinVersion;
			try
			{
				minimapMinVersion = new Version(minimapMinVersionString);
			}
			catch (Exception exception)
			{
				LogIt.Error(nameof(IAPBundleDatabase), $"Unable to parse minimapMinVersionString. Received {exception}: {exception.Message}");
				return false;
			}
			return appVersion >= minimapMinVersion;
		}
	}
}
