// Replacement for the DynamoDB server behind the cloud save: each table is a folder under
// LANNODEX_HOME/cloud, each item a JSON file named after its key. Load, save, delete and query are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DynamoDB
{
    public sealed class CloudTable
    {
        private readonly string m_name;

        public CloudTable(string name)
        {
            m_name = name;
        }

        private string Folder
        {
            get
            {
                string folder = Path.Combine(Player.Home, "cloud", m_name);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private string ItemPath(string key)
        {
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || key.StartsWith("."))
            {
                throw new ArgumentException("Not a valid key: " + key);
            }
            return Path.Combine(Folder, key + ".json");
        }

        /// <summary>The item stored under the key, or null.</summary>
        public string GetItem(string key)
        {
            string path = ItemPath(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void PutItem(string key, string json)
        {
            File.WriteAllText(ItemPath(key), json);
        }

        /// <summary>Deletes the item; false when there was none.</summary>
        public bool DeleteItem(string key)
        {
            string path = ItemPath(key);
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        /// <summary>Every item whose top-level attribute holds the value.</summary>
        public IEnumerable<string> Query(string attribute, string value)
        {
            foreach (string path in Directory.GetFiles(Folder, "*.json").OrderBy(p => p, StringComparer.Ordinal))
            {
                string json = File.ReadAllText(path);
                JToken found;
                try
                {
                    found = JObject.Parse(json)[attribute];
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    continue;
                }
                if (found != null && found.Type != JTokenType.Null && (string)found == value)
                {
                    yield return json;
                }
            }
        }
    }
}
