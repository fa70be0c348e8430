using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    /// <summary>
    /// The game's texts in the player's language, from the text table in Resources; a newer table
    /// downloaded from the CDN replaces it on CdnRefresh.
    /// </summary>
    public static class Localization
    {
        private const string TableName = "Localization";
        private const string DefaultLanguage = "en";

        private static string s_language = DefaultLanguage;
        private static Dictionary<string, Dictionary<string, string>> s_table;

        private static Dictionary<string, string> Texts
        {
            get
            {
                if (s_table == null)
                {
                    TextAsset asset = Resources.Load<TextAsset>(TableName);
                    s_table = asset == null
                        ? new Dictionary<string, Dictionary<string, string>>()
                        : JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
                }
                Dictionary<string, string> texts;
                return s_table.TryGetValue(s_language, out texts) || s_table.TryGetValue(DefaultLanguage, out texts)
                    ? texts
                    : new Dictionary<string, string>();
            }
        }

        public static string GetLanguage()
        {
            return s_language;
        }

        public static bool HasTextId(string textId)
        {
            return textId != null && Texts.ContainsKey(textId);
        }

        /// <summary>The text for the id, or the id itself when the table has none.</summary>
        public static string GetText(string textId)
        {
            string text;
            return textId != null && Texts.TryGetValue(textId, out text) ? text : textId;
        }

        /// <summary>The text with its {0}, {1}... filled from the values, when there are any.</summary>
        public static string GetText(string textId, params object[] values)
        {
            return values == null || values.Length == 0 ? GetText(textId) : string.Format(GetText(textId), values);
        }

        /// <summary>Takes the text table downloaded from the CDN, when there is one.</summary>
        public static void CdnRefresh()
        {
            string path = DownloadManager.Instance.GetLocalPath(TableName + ".json");
            if (path == null)
            {
                return;
            }
            try
            {
                s_table = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
            }
            catch (JsonException e)
            {
                LogIt.Error(nameof(Localization), "The downloaded text table is unreadable: " + e.Message);
            }
        }

        /// <summary>A number as the player reads it, with group separators: 12500 gives "12,500".</summary>
        public static string ConvertInt(this int value)
        {
            return value.ToString("N0", CultureInfo.GetCultureInfo(s_language));
        }
    }
}
