// Stand-in for the Swrve SDK (analytics, marketing messages and user ids): it keeps a user id on
// the device and logs what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>The campaign message a trigger would show: none, as no campaign is held here.</summary>
    public SwrveBaseMessage GetBaseMessage(string trigger)
    {
        return null;
    }

    /// <summary>An analytics event, logged.</summary>
    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        Debug.Log("Swrve event " + name + Describe(payload));
    }

    /// <summary>User properties, logged.</summary>
    public void UserUpdate(Dictionary<string, string> attributes)
    {
        Debug.Log("Swrve user update" + Describe(attributes));
    }

    private static string Describe(Dictionary<string, string> values)
    {
        return values == null || values.Count == 0 ? string.Empty : " " + string.Join(", ", values.Select(p => p.Key + "=" + p.Value));
    }
}

/// <summary>A campaign's in-app message.</summary>
public class SwrveBaseMessage
{
}
