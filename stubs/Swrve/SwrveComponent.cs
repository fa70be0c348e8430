// Stand-in for the Swrve SDK (analytics, marketing messages and user ids): it keeps a user id on
// the device and logs what it is sent.
using System;
using UnityEngine;

public class SwrveComponent
{
    private static SwrveComponent s_instance;

    public static SwrveComponent Instance
    {
        get { return s_instance ?? (s_instance = new SwrveComponent()); }
    }

    public SwrveSDK SDK { get; } = new SwrveSDK();
}

public class SwrveSDK
{
    private const string UserIdKey = "Swrve.userId";

    /// <summary>The user id the SDK made on its first run on this device.</summary>
    public string UserId
    {
        get
        {
            if (!PlayerPrefs.HasKey(UserIdKey))
            {
                PlayerPrefs.SetString(UserIdKey, Guid.NewGuid().ToString());
            }
            return PlayerPrefs.GetString(UserIdKey);
        }
    }
}
