// Stand-in for the Unity engine: GameObject, its components and their active state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Objects register with Player when built. SetActive reaches Player.Activate only when
    /// activeInHierarchy actually changes, and enabled reaches Player.Enable only on an active,
    /// non-asset object. Components sit in one list per object, and destroyed ones are skipped by
    /// the lookups.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        private readonly Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_isAsset = Player.BuildingAsset;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects not made for UI.
            m_transform = new RectTransform();
            Attach(m_transform);
            Player.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                {
                    return false;
                }
                Transform parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string otherTag)
        {
            return tag == otherTag;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy)
            {
                Player.Activate(this, !was);
            }
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// DisallowMultipleComponent is not checked, so a second copy is added where Unity would
        /// refuse. Asking for a Transform returns the existing one.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return m_transform;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Player.Added(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Inactive parents are searched too, unlike Unity, whose default search skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>An active object by name, or by its path from a root ("/Root/Child").</summary>
        public static GameObject Find(string name)
        {
            if (name.StartsWith("/"))
            {
                string[] path = name.Substring(1).Split('/');
                Transform found = Player.Roots().FirstOrDefault(r => r.name == path[0])?.transform;
                for (int i = 1; i < path.Length && found != null; i++)
                {
                    found = found.Find(path[i]);
                }
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            return Player.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in m_components.ToArray())
            {
                Player.Send(component, methodName);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        public bool CompareTag(string otherTag)
        {
            return m_gameObject.CompareTag(otherTag);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            m_gameObject.SendMessage(methodName);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        internal bool m_onEnableSent;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && !gameObject.m_isAsset)
                {
                    Player.Enable(this, value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && gameObject.activeInHierarchy; }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            // The instance is named after its type, where Unity leaves a new instance's name
            // empty.
            instance.name = type.Name;
            Player.Send(instance, "Awake");
            Player.Send(instance, "OnEnable");
            return instance;
        }
    }
}
