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
        public Color color { get; set; } = Color.white;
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

        public void SetTrigger(string name)
        {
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

        /// <summary>The state last played, already at its end.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(Parameters.TryGetValue("state", out object state) ? (string)state : string.Empty);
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

        public bool IsName(string name)
        {
            return m_name == name;
        }
    }

    public class ParticleSystem : Component
    {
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

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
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
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
    }
}
