/*
 * Gives the highest playable level: the value from GameConstants.GetMaxLevel, capped at the levels
 * shipped with the client and never below LevelsUnlockedOnPublish.
 */
using UnityEngine;

public static class MaxPlayableLevel 
{
    public const int MaxLevelNumberIncludedWithClient = 1010;
    public const int LevelsUnlockedOnPublish = 930; //unlock a number of levels, to reduce the daunting feeling for new users 
    public static int MaxLevelNumber
	{
		get
		{
            int maxLevelFromSwrve = GameConstants.GetMaxLevel();
            LogIt.Log("MaxPlayableLevel", "maxLevelFromSwrve: " +maxLevelFromSwrve);

            int maxLevel = Mathf.Min(MaxLevelNumberIncludedWithClient, maxLevelFromSwrve);
            // For example, 1200 yields 1010, while 800 is raised to 930 with a warning.
            if (maxLevel < LevelsUnlockedOnPublish)
            {
                LogIt.Warn("MaxPlayableLevel", "maxLevel " + maxLevel + " is expected to be higher than " + LevelsUnlockedOnPublish);
                maxLevel = LevelsUnlockedOnPublish;
            }
            return maxLevel;
		}
	}
}
