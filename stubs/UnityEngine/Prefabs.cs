// Stand-in for the Unity engine: blank prefabs in place of the missing prefab and scene files.
// Null serialized references are filled: a GameObject or Component field gets a child of the object
// whose script holds it (an array of them one such child), named after the field (a game script already in the same root, not made for
// another field, is reused), art a blank placeholder, a ScriptableObject the database loaded from
// Resources by its type name. A field named ...Prefab, or listed under "assets", gets a blank prefab asset instead: a game
// script's from Resources by its type name, any other one named after the field. The elements of an
// array of serializable structs (their count from the data) get their references the same way,
// under a child named after the field and the index.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Prefabs
    {
        private const int MaxDepth = 6;

        /// <summary>Scripts made to fill a field: another field of their type gets its own.</summary>
        private static readonly HashSet<Component> s_made = new HashSet<Component>();

        /// <summary>The values of the object being built, for the scripts made inside it too.</summary>
        private static JObject s_values;

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !f.Name.Contains("k__BackingField") &&
                   (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Player.Flags | BindingFlags.DeclaredOnly).Where(IsSerialized))
                {
                    yield return f;
                }
            }
        }

        internal static bool IsArt(Type type)
        {
            return typeof(Art).IsAssignableFrom(type);
        }

        /// <summary>
        /// Builds a blank prefab or scene object: the components listed under "components" added,
        /// values from Resources/name.json (keyed by script type name, or plain for a one-script
        /// prefab), the references under "links" (field name, or child/field for a script made inside: path
        /// from a root) set, null references filled, the links set again for a path that only the
        /// filling made, the buttons under "clicks" (child, or the object's own name: method) wired to a script's
        /// method (a toggle's value change too), as the editor wires them, the children under "children" (path: engine components)
        /// made, the children listed under "inactive" turned off, and those under "parents" (child: new parent) moved.
        /// </summary>
        internal static void Build(GameObject go, string resourceName)
        {
            string json = Resources.ReadText(resourceName, ".json");
            JObject data = json == null ? null : JObject.Parse(json);
            foreach (JToken typeName in (JArray)data?["components"] ?? new JArray())
            {
                Type type = Player.GameAssembly?.GetType((string)typeName) ?? Type.GetType((string)typeName);
                if (type != null && go.GetComponent(type) == null)
                {
                    go.AddComponent(type);
                }
            }
            var scripts = go.m_components.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour script in data == null ? new List<MonoBehaviour>() : scripts)
            {
                JToken values = data[script.GetType().Name] ?? (scripts.Count == 1 ? data : null);
                if (values != null)
                {
                    JsonUtility.FromJsonOverwrite(values.ToString(), script);
                }
            }
            foreach (JProperty link in (data?["links"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Link(scripts, link.Name, (string)link.Value);
            }
            JObject outer = s_values;
            s_values = data;
            Fill(go);
            s_values = outer;
            foreach (JProperty link in (data?["links"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                // "child/field" links a field of a script made inside the object.
                int slash = link.Name.LastIndexOf('/');
                Transform holder = slash < 0 ? go.transform : go.transform.Find(link.Name.Substring(0, slash));
                Link(holder == null ? new List<MonoBehaviour>() : holder.GetComponents<MonoBehaviour>().ToList(), link.Name.Substring(slash + 1), (string)link.Value);
            }
            foreach (JProperty child in (data?["children"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Transform parent = go.transform.Find(child.Name.Substring(0, Math.Max(0, child.Name.LastIndexOf('/'))));
                var made = new GameObject(child.Name.Substring(child.Name.LastIndexOf('/') + 1));
                made.m_isAsset = go.m_isAsset;
                made.transform.SetParent(parent ?? go.transform, false);
                foreach (JToken typeName in (JArray)child.Value)
                {
                    made.AddComponent(Type.GetType((string)typeName));
                }
            }
            foreach (JProperty click in (data?["clicks"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                UI.Selectable selectable = (click.Name == go.name ? go.transform : go.transform.Find(click.Name))?.GetComponent<UI.Selectable>();
                if (selectable != null)
                {
                    selectable.m_persistentMethod = (string)click.Value;
                }
            }
            foreach (JToken child in (JArray)data?["inactive"] ?? new JArray())
            {
                go.transform.Find((string)child)?.gameObject.SetActive(false);
            }
            foreach (JProperty child in (data?["parents"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Transform parent = go.transform.Find((string)child.Value);
                if (parent != null)
                {
                    go.transform.Find(child.Name)?.SetParent(parent, false);
                }
            }
        }

        /// <summary>Sets a reference field to the object at a path from a root of the game ("Root/Child").</summary>
        private static void Link(List<MonoBehaviour> scripts, string fieldName, string path)
        {
            string[] names = path.Split('/');
            Transform target = Player.AllObjects().FirstOrDefault(o => o.transform.parent == null && o.name == names[0])?.transform;
            for (int i = 1; i < names.Length && target != null; i++)
            {
                target = target.Find(names[i]);
            }
            foreach (MonoBehaviour script in scripts)
            {
                FieldInfo f = SerializedFields(script.GetType()).FirstOrDefault(x => x.Name == fieldName);
                if (f != null && target != null && (f.FieldType == typeof(GameObject) || typeof(Transform).IsAssignableFrom(f.FieldType) || target.GetComponent(f.FieldType) != null))
                {
                    f.SetValue(script, f.FieldType == typeof(GameObject) ? target.gameObject
                        : typeof(Transform).IsAssignableFrom(f.FieldType) ? target : (object)target.GetComponent(f.FieldType));
                }
            }
        }

        /// <summary>A database asset's null references: art placeholders and other databases.</summary>
        internal static void FillAsset(ScriptableObject asset)
        {
            FillObject(null, null, asset, asset.GetType(), MaxDepth);
        }

        internal static void Fill(GameObject root)
        {
            Fill(root, root, 0);
        }

        private static void Fill(GameObject root, GameObject go, int depth)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is Transform) && IsGameType(c.GetType()))
                {
                    FillObject(root, go, c, c.GetType(), depth);
                }
            }
        }

        private static bool IsGameType(Type type)
        {
            return type.Assembly != typeof(Object).Assembly && !type.Assembly.GetName().Name.StartsWith("System");
        }

        private static void FillObject(GameObject root, GameObject owner, object target, Type type, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                object value = f.GetValue(target);
                if (value is Object o ? !ReferenceEquals(o, null) : value != null)
                {
                    if (value != null && depth < MaxDepth && IsPlainSerializable(f.FieldType))
                    {
                        FillObject(root, owner, value, value.GetType(), depth + 1);
                    }
                    else if (value is Array array && depth < MaxDepth && IsSerializableStruct(f.FieldType.GetElementType()))
                    {
                        // Each element's references are children of an object named after the field and its index.
                        for (int i = 0; i < array.Length; i++)
                        {
                            object element = array.GetValue(i);
                            FillObject(root, NewChild(owner, Child(f.Name) + i).gameObject, element, element.GetType(), depth + 1);
                            array.SetValue(element, i);
                        }
                    }
                    else if (value is IList list && depth < MaxDepth)
                    {
                        foreach (object element in list)
                        {
                            if (element != null && IsPlainSerializable(element.GetType()))
                            {
                                FillObject(root, owner, element, element.GetType(), depth + 1);
                            }
                        }
                    }
                    continue;
                }
                object filled = Make(root, owner, f.FieldType, Child(f.Name), depth);
                if (filled != null)
                {
                    f.SetValue(target, filled);
                }
            }
        }

        private static string Child(string fieldName)
        {
            if (fieldName.StartsWith("m_"))
            {
                fieldName = fieldName.Substring(2);
            }
            return fieldName.TrimStart('_');
        }

        private static bool IsSerializableStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute), false) && IsGameType(type);
        }

        private static bool IsPlainSerializable(Type type)
        {
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) &&
                   IsGameType(type) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static object Make(GameObject root, GameObject owner, Type type, string name, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                // An array of objects or components holds one, as a scene's list would.
                Type element = type.GetElementType();
                bool holdsObjects = element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element);
                Array array = Array.CreateInstance(element, holdsObjects && depth < MaxDepth ? 1 : 0);
                if (array.Length == 1)
                {
                    array.SetValue(Make(root, owner, element, name, depth), 0);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (IsArt(type))
            {
                return Art.Blank(type, name);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return type.IsAbstract ? null : Resources.Load(type.Name, type);
            }
            if ((name.EndsWith("Prefab") || ((JArray)s_values?["assets"])?.Any(asset => (string)asset == name) == true) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                return type.IsAbstract ? null : Resources.Load(IsGameType(type) ? type.Name : name, type);
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            if (type == typeof(GameObject))
            {
                return NewChild(owner, name).gameObject;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (IsGameType(type))
                {
                    Component existing = root.GetComponentsInChildren<Component>(true).FirstOrDefault(c => type.IsInstanceOfType(c) && !s_made.Contains(c));
                    if (existing != null)
                    {
                        return existing;
                    }
                }
                if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
                {
                    return null;
                }
                Transform child = NewChild(owner, name);
                Component made = typeof(Transform).IsAssignableFrom(type) ? child : child.gameObject.AddComponent(type);
                s_made.Add(made);
                if (s_values?[type.Name] is JObject values && IsGameType(type))
                {
                    JsonUtility.FromJsonOverwrite(values.ToString(), made);
                }
                Fill(root, child.gameObject, depth + 1);
                return made;
            }
            if (depth < MaxDepth && IsPlainSerializable(type))
            {
                object instance = Activator.CreateInstance(type);
                FillObject(root, owner, instance, type, depth + 1);
                return instance;
            }
            return null;
        }

        private static Transform NewChild(GameObject owner, string name)
        {
            var child = new GameObject(name);
            child.m_isAsset = owner.m_isAsset;
            child.transform.SetParent(owner.transform, false);
            return child.transform;
        }

        /// <summary>
        /// Copies the serialized fields of a clone's source, remapping references inside the cloned
        /// tree; plain serializable objects and structs are copied by value, as the engine does.
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, Remap(f.GetValue(source), map));
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value != null && (IsPlainSerializable(value.GetType()) || IsSerializableStruct(value.GetType())))
            {
                object copy = Activator.CreateInstance(value.GetType());
                CopyFields(value, copy, map);
                return copy;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
