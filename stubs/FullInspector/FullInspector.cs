// Stand-in for the FullInspector library: the serialization helpers the game calls, handed on to
// Newtonsoft.Json, and the base classes its assets derive from.
using Newtonsoft.Json;
using UnityEngine;

namespace FullInspector
{
    public class BaseScriptableObject : ScriptableObject
    {
    }

    public class JsonNetSerializer
    {
    }

    public static class SerializationHelpers
    {
        public static string SerializeToContent<T, TSerializer>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeFromContent<T, TSerializer>(string content)
        {
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}

namespace FullInspector.Rotorz.ReorderableList
{
    public class ReorderableListFlags
    {
    }
}
