// Stand-in for the Unity engine: the player loop that the engine runs and a host drives.
// Boot, Tick (one frame), the scene table and scene loads, messages, coroutines, Invoke, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// One root object of a scene in the scene table: its name and the full names of its component types.
    /// </summary>
    public sealed class SceneObject
    {
        public SceneObject(string name, params string[] components)
        {
            Name = name;
            Components = components;
        }

        public string Name { get; }
        public string[] Components { get; }
    }

    public static class Player
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        private static readonly List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static string s_pendingScene;

        /// <summary>The scene table: scene name to the root objects it is built from.</summary>
        public static readonly Dictionary<string, SceneObject[]> Scenes = new Dictionary<string, SceneObject[]>();

        /// <summary>Errors and exceptions logged by the engine or the game, in order.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>The game's assembly: its scripts, runtime initializers and scene types.</summary>
        public static Assembly GameAssembly { get; private set; }

        /// <summary>The last scene asked for that is not in the table.</summary>
        public static string MissingScene { get; private set; }

        public static bool HasQuit { get; private set; }

        internal static bool BuildingAsset { get; set; }

        /// <summary>Runs at the end of every frame (tweens hook in here).</summary>
        public static event Action Ticked;

        /// <summary>LANNODEX_HOME, or .lannodex in the working folder.</summary>
        public static string Home { get; set; } = Environment.GetEnvironmentVariable("LANNODEX_HOME") ?? Path.GetFullPath(".lannodex");

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        private sealed class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>
        /// Starts the game: BeforeSceneLoad initializers, the first scene, then the AfterSceneLoad ones.
        /// </summary>
        public static void Boot(Assembly gameAssembly, string firstScene)
        {
            GameAssembly = gameAssembly;
            var initializers = gameAssembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.Attribute != null)
                .ToList();
            foreach (var x in initializers.Where(x => x.Attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad))
            {
                Call(() => x.Method.Invoke(null, null));
            }
            LoadSceneNow(firstScene);
            foreach (var x in initializers.Where(x => x.Attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad))
            {
                Call(() => x.Method.Invoke(null, null));
            }
        }

        /// <summary>One frame of the given length.</summary>
        public static void Tick(float seconds)
        {
            Time.Advance(seconds);
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadSceneNow(scene);
            }
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.m_started).ToArray())
            {
                StartBehaviour(b);
            }
            // FixedUpdate is sent exactly once per Tick, before Update, whatever the frame length;
            // Unity instead runs it on its own fixed timestep, zero or several times in one frame.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                Step(c);
            }
            foreach (PendingInvoke invoke in s_invokes.ToArray())
            {
                if (Time.time >= invoke.Time && s_invokes.Contains(invoke))
                {
                    if (invoke.Repeat >= 0f)
                    {
                        invoke.Time += Mathf.Max(invoke.Repeat, 0.0001f);
                    }
                    else
                    {
                        s_invokes.Remove(invoke);
                    }
                    // An owner that is disabled or on an inactive object has this call used up but
                    // never sent; Unity still calls Invoke and InvokeRepeating methods on a
                    // disabled behaviour.
                    if (invoke.Owner && invoke.Owner.isActiveAndEnabled)
                    {
                        Send(invoke.Owner, invoke.Method);
                    }
                }
            }
            Broadcast("LateUpdate");
            Ticked?.Invoke();
            FlushDestroyed();
            Input.EndFrame();
        }

        /// <summary>The app leaves the screen (or comes back): focus and pause reach every script.</summary>
        public static void Background(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours().Where(b => b.m_started && b.isActiveAndEnabled).ToArray())
            {
                Send(b, "OnApplicationFocus", !paused);
                Send(b, "OnApplicationPause", paused);
            }
        }

        public static void Quit()
        {
            if (HasQuit)
            {
                return;
            }
            HasQuit = true;
            Broadcast("OnApplicationQuit");
        }

        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestLoad(string sceneName)
        {
            if (!Scenes.ContainsKey(sceneName))
            {
                MissingScene = sceneName;
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the scene table.");
                return;
            }
            s_pendingScene = sceneName;
        }

        private static void LoadSceneNow(string sceneName)
        {
            Scene old = SceneManager.GetActiveScene();
            foreach (GameObject go in s_objects.Where(o => o.transform.parent == null && !o.m_isAsset && !o.m_dontDestroyOnLoad).ToArray())
            {
                DestroyNow(go);
            }
            if (old.IsValid())
            {
                SceneManager.RaiseUnloaded(old);
            }
            SceneManager.SetActive(new Scene(sceneName));
            var roots = new List<GameObject>();
            foreach (SceneObject entry in Scenes[sceneName])
            {
                var go = new GameObject(entry.Name);
                go.m_activeSelf = false;
                if (entry.Name == "Main Camera")
                {
                    go.tag = "MainCamera";
                }
                foreach (string typeName in entry.Components)
                {
                    Type type = GameAssembly?.GetType(typeName) ?? Type.GetType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on '" + entry.Name + "' is missing!");
                        continue;
                    }
                    go.AddComponent(type);
                }
                roots.Add(go);
            }
            foreach (GameObject go in roots)
            {
                Prefabs.Build(go, go.name);
            }
            foreach (GameObject go in roots)
            {
                go.SetActive(true);
            }
            SceneManager.RaiseLoaded(SceneManager.GetActiveScene());
        }

        // ---------------------------------------------------------------- objects

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            return s_objects.Where(o => !o.m_destroyed && !o.m_isAsset);
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return AllObjects().SelectMany(o => o.m_components).OfType<MonoBehaviour>().Where(b => !b.m_destroyed);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            return AllObjects()
                .Where(o => includeInactive || o.activeInHierarchy)
                .SelectMany(o => typeof(GameObject) == type ? new Object[] { o } : o.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray());
        }

        /// <summary>The active root objects of the running game, in creation order.</summary>
        public static IEnumerable<GameObject> Roots()
        {
            return AllObjects().Where(o => o.transform.parent == null && o.activeSelf);
        }

        internal static void Added(Component component)
        {
            GameObject go = component.gameObject;
            if (!go.m_isAsset && go.activeInHierarchy)
            {
                Wake(component);
                if (component is Behaviour b && b.enabled)
                {
                    Enable(b, true);
                }
            }
        }

        private static void Wake(Component component)
        {
            if (component is MonoBehaviour mb && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
            }
        }

        internal static void Activate(GameObject go, bool active)
        {
            if (go.m_isAsset)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                if (active)
                {
                    Wake(c);
                }
                if (c is Behaviour b && b.enabled && go.activeInHierarchy == active)
                {
                    Enable(b, active);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject, active);
                }
            }
        }

        /// <summary>OnEnable once as a behaviour becomes enabled and active, OnDisable once as it stops.</summary>
        internal static void Enable(Behaviour b, bool enabled)
        {
            if (b.m_onEnableSent == enabled)
            {
                return;
            }
            b.m_onEnableSent = enabled;
            Send(b, enabled ? "OnEnable" : "OnDisable");
            if (!enabled && b is MonoBehaviour mb && !mb.gameObject.activeInHierarchy)
            {
                StopCoroutines(mb, c => true);
            }
        }

        private static void StartBehaviour(MonoBehaviour b)
        {
            if (b.m_started || b.m_destroyed || !b.isActiveAndEnabled)
            {
                return;
            }
            b.m_started = true;
            object result = Send(b, "Start");
            if (result is IEnumerator routine)
            {
                b.StartCoroutine(routine);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours().ToArray())
            {
                if (!b.m_destroyed && b.m_started && b.isActiveAndEnabled)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Calls a message method by name (private ones too); exceptions are logged.</summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            object result = null;
            if (method != null)
            {
                Call(() => result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args));
            }
            return result;
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount = 0)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            if (!s_methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(Flags | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethod);
                }
                s_methods[key] = found;
            }
            return found;
        }

        // ---------------------------------------------------------------- clone and destroy

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Prefabs.CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = BuildingAsset;
            BuildingAsset = true;
            GameObject clone = CloneTree(source, map);
            BuildingAsset = wasBuilding;
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToArray())
            {
                Prefabs.CopyFields(pair.Key, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            SetAsset(clone, wasBuilding);
            clone.transform.SetParent(parent, false);
            if (!wasBuilding && clone.activeInHierarchy)
            {
                Activate(clone, true);
            }
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform t = source.transform;
            go.transform.localPosition = t.localPosition;
            go.transform.localRotation = t.localRotation;
            go.transform.localScale = t.localScale;
            foreach (Component c in source.m_components.Where(c => !(c is Transform) && !c.m_destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                if (c is UI.Selectable selectable)
                {
                    ((UI.Selectable)copy).m_persistentMethod = selectable.m_persistentMethod;
                }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in t.m_children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static void SetAsset(GameObject go, bool asset)
        {
            go.m_isAsset = asset;
            foreach (Transform child in go.transform.m_children)
            {
                SetAsset(child.gameObject, asset);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!Object.IsNull(obj))
            {
                s_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            }
        }

        private static void FlushDestroyed()
        {
            foreach (KeyValuePair<Object, float> pair in s_toDestroy.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    s_toDestroy.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.m_activeSelf = false;
                    Activate(go, false);
                }
                foreach (Transform child in go.transform.m_children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.transform.SetParent(null);
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                // Destroying a Transform destroys its whole game object here, whereas Unity
                // refuses to destroy a Transform and logs an error telling you to destroy the game
                // object.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.isActiveAndEnabled && !c.gameObject.m_isAsset)
                {
                    Enable(b, false);
                }
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (mb.m_awoken)
                {
                    Send(mb, "OnDestroy");
                }
            }
            c.m_destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = MethodNameOf(routine) };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        private static string MethodNameOf(IEnumerator routine)
        {
            string typeName = routine?.GetType().Name ?? string.Empty;
            int start = typeName.IndexOf('<');
            int end = typeName.IndexOf('>');
            return start >= 0 && end > start ? typeName.Substring(start + 1, end - start - 1) : typeName;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == (object)owner && match(c)).ToArray())
            {
                c.m_done = true;
                s_coroutines.Remove(c);
            }
        }

        private static bool Waiting(Coroutine c)
        {
            switch (c.m_waitFor)
            {
                case WaitForSeconds _:
                    return Time.time < c.m_resumeTime;
                case Coroutine inner:
                    return !inner.m_done;
                case AsyncOperation op:
                    return !op.isDone;
                case CustomYieldInstruction custom:
                    return custom.keepWaiting;
                // WaitForEndOfFrame and WaitForFixedUpdate fall into this default case, so such a
                // coroutine resumes at the next Tick's coroutine pass; Unity resumes them at the
                // end of the same frame or after the next physics step.
                default:
                    return false;
            }
        }

        private static void Step(Coroutine c)
        {
            if (c.m_done || c.m_lastFrame == Time.frameCount || Waiting(c))
            {
                return;
            }
            c.m_lastFrame = Time.frameCount;
            c.m_waitFor = null;
            while (c.m_stack.Count > 0 && !c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more = false;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.m_stack.Clear();
                    break;
                }
                if (c.m_done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_waitFor = current;
                if (current is WaitForSeconds wait)
                {
                    c.m_resumeTime = Time.time + wait.m_Seconds;
                }
                return;
            }
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new PendingInvoke { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Any(i => i.Owner == (object)owner && i.Method == method);
        }
    }
}
