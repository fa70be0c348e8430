// Stand-in for the Unity engine: Resources (src/Resources copied beside the program) and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Resources and JsonUtility run on text files read through Newtonsoft.Json, with each load
    /// cached by type and path; components, game objects and databases are built from JSON data
    /// rather than read from Unity asset files.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
        private static readonly HashSet<string> s_loading = new HashSet<string>();

        internal static string ReadText(string path, string extension)
        {
            string file = Path.Combine(Player.ResourcesPath, path + extension);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if ((!s_loaded.TryGetValue(key, out Object asset) || Object.IsNull(asset)) && s_loading.Add(key))
            {
                asset = LoadAsset(path, type);
                s_loaded[key] = asset;
                s_loading.Remove(key);
            }
            return asset;
        }

        private static Object LoadAsset(string path, Type type)
        {
            string shortName = Path.GetFileName(path);
            // Art types get a blank placeholder named after the path, unlike Unity, which loads
            // the stored asset.
            if (Prefabs.IsArt(type))
            {
                return Art.Blank(type, shortName);
            }
            if (type == typeof(TextAsset))
            {
                string text = ReadText(path, ".json") ?? ReadText(path, ".txt") ?? ReadText(path, ".csv");
                return text == null ? null : new TextAsset(text) { name = shortName };
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string json = ReadText(path, ".json");
                if (json == null || type.IsAbstract)
                {
                    return null;
                }
                var instance = (ScriptableObject)Activator.CreateInstance(type, true);
                instance.name = shortName;
                JsonUtility.FromJsonOverwrite(json, instance);
                Prefabs.FillAsset(instance);
                Player.Send(instance, "Awake");
                Player.Send(instance, "OnEnable");
                return instance;
            }
            if ((typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) && !type.IsAbstract)
            {
                Player.BuildingAsset = true;
                try
                {
                    var go = new GameObject(shortName);
                    Object component = type == typeof(GameObject) ? go : (Object)go.AddComponent(type);
                    Prefabs.Build(go, path);
                    return component;
                }
                finally
                {
                    Player.BuildingAsset = false;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // This stub loads at once and returns a request that is already complete, unlike
            // Unity, which loads in the background.
            var request = new ResourceRequest { m_asset = Load(path, type) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// This does nothing here, unlike Unity, which frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// Nothing is unloaded here; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class JsonUtility
    {
        /// <summary>JsonUtility's rules: public and [SerializeField] fields, no properties, no engine-object references.</summary>
        private sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Player.Flags | BindingFlags.DeclaredOnly))
                    {
                        if (Prefabs.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                // This lets FromJson create engine-object types, which Unity's JsonUtility
                // refuses.
                if (contract is JsonObjectContract objectContract && typeof(Object).IsAssignableFrom(objectType))
                {
                    objectContract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                }
                return contract;
            }
        }

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static object FromJson(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }
    }
}
