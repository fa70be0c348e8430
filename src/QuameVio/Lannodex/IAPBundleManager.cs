/*
 * Loads the bundle database from Resources at startup, tries to replace its contents with a
 * downloaded encrypted JSON copy, and serves bundle lookups for the cohort named by the
 * IAP_BUNDLE_DATA_GROUP constant. Startup runs CreateInstance, then Init, then FetchRemoteData.
 * Download results arrive in HandleDownloadCallback, which repeats failed requests a limited
 * number of times. Until a download parses, lookups use the bundled asset.
 */
namespace QuameVio.Lannodex
{
	using System.IO;

	using UnityEngine;

	using QuameVio.ServerService;

	/// <summary>
	/// This class manages the IAP Bundle database and related operations
	/// </summary>
	public class IAPBundleManager : MonoBehaviour
	{
		/// <summary>
		/// Static state is shared by the one persistent instance, its download callbacks and the
		/// static lookup.
		/// </summary>
		private static IAPBundleManager s_instance;

		private static IAPBundleDatabase s_iapBundleDatabase;

		private const string jsonFileName = "IAPBundleDatabase.json";

		private const string databaseFilePath = "IAPBundleDatabase";
				
		const int fetchRemoteDataMaxRetries = 5;

		static int s_retryCount;

		static bool s_stoppedFetchingRemoteData;

		static bool s_hasFetchedRemoteData;

		public static IAPBundleData? GetIapBundleData(string iapId)
		{
			var iapBundleDataPair = string.Empty;
			iapBundleDataPair = GameConstants.GetString("IAP_BUNDLE_DATA_GROUP");
			// The cohort is read from GameConstants on every call, so a change to that constant
			// applies to the next lookup.
			return s_iapBundleDatabase.GetIapBundleDataById(iapId, iapBundleDataPair);
		}

		/// <summary>
		/// RuntimeInitializeOnLoadMethod with no argument runs after the first scene loads, and
		/// DontDestroyOnLoad keeps the object across later scene changes.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			var go = new GameObject("IAPBundleManager");
			s_instance = go.AddComponent<IAPBundleManager>();
			DontDestroyOnLoad(go);
			Init();
		}

		private static void Init()
		{
			// The ScriptableObject supplies the bundled defaults, and a successful download later
			// replaces its list in memory.
			s_iapBundleDatabase = Resources.Load<IAPBundleDatabase>(databaseFilePath);
			s_instance.FetchRemoteData();
		}

		private void FetchRemoteData()
		{
			var priorityDownloadManager = PriorityDownloadManager.Instance;
			priorityDownloadManager.GetLocalPathAsync(new DownloadRequest(jsonFileName, HandleDownloadCallback));
		}

		/// <summary>
		/// A successful download stops fetching whether or not the file parses. A failed one
		/// increments the retry count and requests again while the count is at most 5, so there are
		/// at most six requests in all.
		/// </summary>
		private void HandleDownloadCallback(CdnResult cdnResult)
		{
			if (cdnResult.Success)
			{
				if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
				{
					var errorFlag = false;
					try
					{
						s_iapBundleDatabase.LoadFromJsonFile(cdnResult.LocalPath);
					}
					catch
					{
						//the remote data is corrupt or something went wrong
						LogIt.Error(this, "There was a problem parsing IAPBundleDatabase.json");
						errorFlag = true;
					}
					finally
					{
						if (!errorFlag)
						{
							s_hasFetchedRemoteData = true;
						}
						// Set in finally so that a parse error also stops further fetches.
						s_stoppedFetchingRemoteData = true;
					}
				}
				else
				{
					LogIt.Warn(this, "Something went wrong!");
					s_stoppedFetchingRemoteData = true;
				}
			}
			else
			{
				s_retryCount++;
				if (!s_hasFetchedRemoteData && s_retryCount <= fetchRemoteDataMaxRetries && !s_stoppedFetchingRemoteData)
				{
					FetchRemoteData();
				}
			}
		}
	}
}
