// Stand-in for the Swrve SDK (analytics, marketing messages and user ids): it keeps a user id on
// the device and logs what it is sent. Its campaigns are LANNODEX_HOME/swrve.json, a message name
// for each trigger that has one: {"iam.saleButton": "Weekend sale"}; without that file it holds none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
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

    /// <summary>The campaign message of a trigger, or null when no campaign has one.</summary>
    public SwrveBaseMessage GetBaseMessage(string trigger)
    {
        string file = Path.Combine(Player.Home, "swrve.json");
        var campaigns = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : null;
        return campaigns != null && campaigns.TryGetValue(trigger, out string name) ? new SwrveBaseMessage { Name = name } : null;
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
    public string Name { get; set; }
}
