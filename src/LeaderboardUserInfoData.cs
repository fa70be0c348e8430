/*
 * Holds one leaderboard entry (ID, name, rank, level) and saves a single entry to PlayerPrefs
 * under fixed keys, so each save overwrites the previous one and a load returns whatever was saved
 * last. It also keeps a separate 0/1 PlayerPrefs flag that callers set, test and clear around a
 * scene change.
 */
using UnityEngine;

public struct LeaderboardUserInfoData
{
	private const string FACEBOOK_ID_PREF = "Pref_FacebookFriendsID";
	private const string FACEBOOK_NAME_PREF = "Pref_FacebookFriendsName";
	private const string FACEBOOK_RANK_PREF = "Pref_FacebookFriendsRank";
	private const string FACEBOOK_LEVEL_PREF = "Pref_FacebookFriendsLevel";

	public string FacebookId { get; private set; }
	public string FbUserName { get; private set; }
	public int Rank { get; private set; }
	public int Level { get; private set; }

	/// <summary>
	/// Apart from LoadDataFromPref, this is the only way to fill the fields, because their setters
	/// are private.
	/// </summary>
	public static LeaderboardUserInfoData GetInstance(string faceBookId, string fbUserName, int rank, int level)
	{
		return new LeaderboardUserInfoData()
		{
			FacebookId = faceBookId,
			FbUserName = fbUserName,
			Rank = rank,
			Level = level			
		};
	}


	public static void SaveDataToPref(LeaderboardUserInfoData playerInfo)
	{
		PlayerPrefs.SetString(FACEBOOK_ID_PREF, playerInfo.FacebookId);
		PlayerPrefs.SetString(FACEBOOK_NAME_PREF, playerInfo.FbUserName);
		PlayerPrefs.SetInt(FACEBOOK_RANK_PREF, playerInfo.Rank);
		PlayerPrefs.SetInt(FACEBOOK_LEVEL_PREF, playerInfo.Level);		
	}

	public static LeaderboardUserInfoData LoadDataFromPref()
	{
		// Missing keys fall back to empty strings and 0, so loading before any save returns an
		// entry with an empty ID and name and a rank and level of zero.
		return new LeaderboardUserInfoData()
		{
			FacebookId = PlayerPrefs.GetString(FACEBOOK_ID_PREF, string.Empty),
			FbUserName = PlayerPrefs.GetString(FACEBOOK_NAME_PREF, string.Empty),
			Rank = PlayerPrefs.GetInt(FACEBOOK_RANK_PREF, 0),
			Level = PlayerPrefs.GetInt(FACEBOOK_LEVEL_PREF, 0),
		};
	}

	private const string COLLECTION_OPEN_LEADERBOARDS_PREF = "CollectionOpenLoaderboardsPref";

	public static void SavePrefForSceneChange()
	{
		PlayerPrefs.SetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 1);
	}

	public static void ClearPrefForSceneChange()
	{
		PlayerPrefs.SetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 0);
	}

	public static bool PrefSetForSceneChange()
	{
		// Only a stored 1 counts as set. An absent key reads as 0, and any other stored value also
		// returns false.
		int storedValue = PlayerPrefs.GetInt(COLLECTION_OPEN_LEADERBOARDS_PREF, 0);
		if (storedValue == 1)
		{
			return true;
		}
		return false;
	}		

}
