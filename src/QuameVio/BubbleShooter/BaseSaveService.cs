/*
 * Keeps a player-data object of type T in a JSON file named after T under the persistent data
 * path. Awake loads it, falling back to GetNewSave when there is no file or it can't be parsed,
 * and Save replaces the whole file with the current data.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Keeps the player's data: loaded from the device when the service is created, written there on Save.
    /// </summary>
    public abstract class BaseSaveService<T> : MonoBehaviour where T : class
    {
        public T playerData { get; protected set; }

        /// <summary>The signed-in user the data belongs to, if any.</summary>
        public string userId { get; private set; }

        /// <summary>
        /// The name comes only from T, so services with the same data type share one file; T named
        /// PlayerData gives PlayerData.json.
        /// </summary>
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, typeof(T).Name + ".json"); }
        }

        public abstract T GetNewSave();

        protected virtual void Awake()
        {
            // A subclass overriding Awake must call this base, or playerData stays null.
            playerData = Load() ?? GetNewSave();
        }

        private T Load()
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath));
            }
            catch (JsonException e)
            {
                // Only JsonException is caught here; other exceptions from reading the file pass
                // to the caller.
                LogIt.Error(this, "The local save is unreadable, starting a new one: " + e.Message);
                return null;
            }
        }

        public virtual void Save(bool shouldSync = false)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(playerData, Formatting.Indented));
        }

        protected void SetUser(string userId)
        {
            this.userId = userId;
        }
    }
}
