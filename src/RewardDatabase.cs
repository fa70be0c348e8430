using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The rewards the chests draw from, for the current version of the game.</summary>
public class RewardDatabase : ScriptableObject
{
    [Serializable]
    public class VersionData
    {
        public List<RewardData> rewards = new List<RewardData>();
    }

    public VersionData currentVersionData = new VersionData();
}
