using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's tunable values, by key, from Resources/GameConstants.json. They load on first use.
/// </summary>
public static class GameConstants
{
    private static Dictionary<string, string> s_constants;

    /// <summary>Raised each time the constants have loaded.</summary>
    public static event Action ConstantsLoadedEvent;

    public static bool ConstantsLoaded
    {
        get { return Constants != null; }
    }

    private static Dictionary<string, string> Constants
    {
        get
        {
            if (s_constants == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("GameConstants");
                if (asset == null)
                {
                    LogIt.Error(nameof(GameConstants), "No GameConstants in Resources");
                    return null;
                }
                s_constants = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
                if (ConstantsLoadedEvent != null)
                {
                    ConstantsLoadedEvent();
                }
            }
            return s_constants;
        }
    }

    public static bool TryGetString(string key, out string value)
    {
        value = null;
        return Constants != null && Constants.TryGetValue(key, out value);
    }

    public static bool TryGetInt(string key, out int value)
    {
        string text;
        value = 0;
        return TryGetString(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>The value, or an empty string when the key is missing.</summary>
    public static string GetString(string key)
    {
        string value;
        if (!TryGetString(key, out value))
        {
            LogIt.Warn(nameof(GameConstants), "No constant " + key);
            return string.Empty;
        }
        return value;
    }

    /// <summary>The value, or 0 when the key is missing or not a number.</summary>
    public static int GetInt(string key)
    {
        int value;
        if (!TryGetInt(key, out value))
        {
            LogIt.Warn(nameof(GameConstants), "No int constant " + key);
        }
        return value;
    }

    /// <summary>The highest level number the server lets players reach.</summary>
    public static int GetMaxLevel()
    {
        return GetInt("MAX_LEVEL");
    }

    /// <summary>The coins a coin pack gives, by its store id ("COINS_" + the id).</summary>
    public static int GetCoinQuantityForIap(string iapId)
    {
        return GetInt("COINS_" + iapId);
    }
}
