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

    /// <summary>The coins a coin pack gives.</summary>
    public static int GetCoinQuantityForIap(string iapId)
    {
        return GetInfoForIap(iapId, true).coinAmount;
    }

    public struct IapInfo
    {
        public int coinAmount;
        public int discount;
        public string saleBanner;
    }

    /// <summary>
    /// A pack's coins, discount (%) and sale badge, from "IAP_" + the last part of its store id:
    /// "coins,discount,badge".
    /// </summary>
    public static IapInfo GetInfoForIap(string iapId, bool warnIfMissing)
    {
        string text;
        if (!TryGetString("IAP_" + iapId.Substring(iapId.LastIndexOf('.') + 1), out text))
        {
            if (warnIfMissing)
            {
                LogIt.Warn(nameof(GameConstants), "No pack " + iapId);
            }
            return new IapInfo { saleBanner = "NONE" };
        }
        string[] parts = text.Split(',');
        return new IapInfo
        {
            coinAmount = int.Parse(parts[0], CultureInfo.InvariantCulture),
            discount = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0,
            saleBanner = parts.Length > 2 ? parts[2].Trim() : "NONE"
        };
    }

    public class IamSaleInfo
    {
        public DateTimeOffset startDate;
        public DateTimeOffset endDate;
        public int maxPurchases;
    }

    /// <summary>The running sale of the sale button, from IAM_SALE_START, _END and _MAX_PURCHASES; null without one.</summary>
    public static IamSaleInfo iamSaleInfo
    {
        get
        {
            string start, end;
            if (!TryGetString("IAM_SALE_START", out start) || !TryGetString("IAM_SALE_END", out end))
            {
                return null;
            }
            return new IamSaleInfo
            {
                startDate = DateTimeOffset.Parse(start, CultureInfo.InvariantCulture),
                endDate = DateTimeOffset.Parse(end, CultureInfo.InvariantCulture),
                maxPurchases = GetInt("IAM_SALE_MAX_PURCHASES")
            };
        }
    }
}
