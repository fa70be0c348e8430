// Stand-in for the Unity engine: art assets (blank placeholders named after their path or field)
// and the components that would draw or play them, which only keep what they are told.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The base of the blank art placeholders.</summary>
    public abstract class Art : Object
    {
        internal static Object Blank(Type type, string name)
        {
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = name;
            return art;
        }
    }

    public class Texture : Art
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal Texture2D()
        {
        }

        public static Texture2D blackTexture
        {
            get { return (Texture2D)Blank(typeof(Texture2D), "black"); }
        }
    }

    public class Sprite : Art
    {
        public Texture2D texture { get; private set; } = new Texture2D();
        public Rect rect { get; private set; } = new Rect(0f, 0f, 1f, 1f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : string.Empty };
        }
    }

    public class AudioClip : Art
    {
        public float length { get; set; }
    }

    public class Material : Art
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "material" : shader.name;
        }

        /// <summary>
        /// Only shader, name and main texture are copied. Color, render queue and the values set by
        /// SetFloat start afresh, whereas Unity's copy takes every property.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTexture = source.mainTexture;
        }

        public Shader shader { get; private set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }

        public void SetFloat(string propertyName, float value)
        {
            m_floats[propertyName] = value;
        }
    }

    public class Shader : Art
    {
        public static Shader Find(string name)
        {
            // Always a blank shader named as asked, whereas Unity gives null for a shader it
            // cannot find.
            return (Shader)Blank(typeof(Shader), name);
        }
    }

    /// <summary>A bundle of assets: a load gives a blank asset named after what was asked.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            // Always a bundle, even for a path with no file, whereas Unity gives null when the
            // load fails.
            return new AssetBundle { name = System.IO.Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                bool wasBuilding = Player.BuildingAsset;
                Player.BuildingAsset = true;
                var asset = new GameObject(name);
                Player.BuildingAsset = wasBuilding;
                return asset as T;
            }
            if (typeof(T) == typeof(TextAsset))
            {
                return new TextAsset(string.Empty) { name = name } as T;
            }
            return typeof(Art).IsAssignableFrom(typeof(T)) ? (T)Art.Blank(typeof(T), name) : null;
        }
    }

    public class MeshRenderer : Component
    {
        public string sortingLayerName { get; set; }
        public Material[] sharedMaterials { get; set; } = { new Material() };
    }

    public class Font : Art
    {
    }

    public class AnimationClip : Art
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Art
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Animator : Behaviour
    {
        /// <summary>Every trigger, bool, int and float the game has set, by name.</summary>
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            // A rolling hash, 31 times the running value plus each character: "ab" gives 97 * 31 +
            // 98 = 3105. It does not match Unity's hash values, so compare it only with hashes
            // made here.
            int hash = 0;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        public void SetTrigger(string name)
        {
            // A trigger stays set until ResetTrigger, since no transition consumes it here; in
            // Unity, a transition that uses a trigger clears it.
            Parameters[name] = true;
        }

        public void ResetTrigger(string name)
        {
            Parameters.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            Parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return Parameters.TryGetValue(name, out object v) && v is bool b && b;
        }

        public void SetInteger(string name, int value)
        {
            Parameters[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            Parameters[name] = value;
        }

        public void Play(string stateName)
        {
            Parameters["state"] = stateName;
        }

        /// <summary>Nothing animates, so no transition is ever running.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        /// <summary>
        /// The state last played, already at its end; else the state that the parameters lead to
        /// in Resources/Animators/NAME.json (NAME the object's): {"initial": STATE, "rules":
        /// [{"param", "value", "state"}]}, the first rule whose parameter has that value, at once.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (Parameters.TryGetValue("state", out object state))
            {
                return new AnimatorStateInfo((string)state);
            }
            string json = Resources.ReadText("Animators/" + name, ".json");
            if (json == null)
            {
                return new AnimatorStateInfo(string.Empty);
            }
            var graph = Newtonsoft.Json.Linq.JObject.Parse(json);
            foreach (var rule in graph["rules"])
            {
                if (Parameters.TryGetValue((string)rule["param"], out object value) && string.Equals(value.ToString(), rule["value"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return new AnimatorStateInfo((string)rule["state"]);
                }
            }
            return new AnimatorStateInfo((string)graph["initial"]);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(stateName);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_name;

        internal AnimatorStateInfo(string name)
        {
            m_name = name;
        }

        public float normalizedTime
        {
            get { return 1f; }
        }

        public int fullPathHash
        {
            get { return Animator.StringToHash(m_name ?? string.Empty); }
        }

        public bool IsName(string name)
        {
            return m_name == name;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;
        }

        /// <summary>The system's main settings; a change through a copy reaches the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public MinMaxGradient startColor
            {
                get { return m_system.m_startColor; }
                set { m_system.m_startColor = value; }
            }
        }

        private MinMaxGradient m_startColor;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying { get; private set; }
        public void Play()
        {
            isPlaying = true;
        }

        public void Play(bool withChildren)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Stop(bool withChildren)
        {
            isPlaying = false;
        }

        public void Clear()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip audioClip)
        {
            // Sets clip and leaves isPlaying as it was, whereas Unity plays the clip without
            // changing clip.
            clip = audioClip;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return System.Array.Find(FindObjectsOfType<Camera>(), c => c.CompareTag("MainCamera")); }
        }

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Both conversions hand back the point unchanged, unlike Unity, which maps between
            // screen and world through the camera.
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>Nothing is laid out, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases()
        {
        }

        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
    }
}
