// Stand-in for the Unity engine: Application, Time, Input (set by the host), Debug, PlayerPrefs, SystemInfo, Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// The host drives this engine. It sets input, reachability and platform, and Time moves only
    /// when Advance is called, so realtimeSinceStartup counts advanced frame seconds rather than
    /// wall-clock time as in Unity. Files live under Player.Home, logged errors and exceptions are
    /// also collected in Player.Errors, and several device values are fixed.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Folder("device"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("device/cache"); }
        }

        public static string streamingAssetsPath
        {
            get { return Player.ResourcesPath; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string identifier { get; set; } = "com.quamevio.lannodex";

        public static string version { get; set; } = "1.0.0";

        /// <summary>
        /// This is settable here and defaults to Android, while in Unity it is read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return true; }
        }

        public static bool isPlaying
        {
            get { return !Player.HasQuit; }
        }

        /// <summary>Set by the host: NotReachable plays offline.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// This defaults to 30 here, while Unity's default is -1, the platform's own rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;

        public static void Quit()
        {
            Player.Quit();
        }

        /// <summary>
        /// This only logs the address; unlike Unity, nothing is opened.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }

        internal static string Folder(string name)
        {
            string path = Path.Combine(Player.Home, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class SystemInfo
    {
        /// <summary>A device id made once and kept in the device folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }

                return File.ReadAllText(file).Trim();
            }
        }

        public static string deviceModel
        {
            get { return "Stand-in device"; }
        }

        public static int systemMemorySize
        {
            get { return 4096; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Each call is one frame. A 0.05 s step with timeScale 0.5 adds 0.025 to time and
        /// timeSinceLevelLoad, but the full 0.05 to unscaledTime and realtimeSinceStartup.
        /// </summary>
        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
            unscaledTime += seconds;
            realtimeSinceStartup += seconds;
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    /// <summary>Input as the host sets it: keys for one frame, one pointer that is also touch 0, and a second finger.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        private static bool s_pointerDown;
        private static bool s_pressedThisFrame;
        private static bool s_releasedThisFrame;
        private static Vector2 s_lastPosition;
        private static bool s_secondDown;
        private static bool s_secondReleased;
        private static Vector2 s_secondPosition;
        private static Vector2 s_secondLast;

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>Host: a key down, held and up during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_keys.Add(key);
        }

        /// <summary>Host: the pointer pressed, moved or released at a screen position.</summary>
        public static void Pointer(string action, Vector2 position)
        {
            Pointer(action, position, 0);
        }

        /// <summary>Host: a finger pressed, moved or released; touch 0 is the pointer, touch 1 a second finger.</summary>
        public static void Pointer(string action, Vector2 position, int touch)
        {
            if (touch == 1)
            {
                s_secondLast = action == "press" ? position : s_secondPosition;
                s_secondPosition = position;
                s_secondDown |= action == "press";
                s_secondReleased = action == "release";
                return;
            }
            s_lastPosition = mousePosition;
            mousePosition = position;
            if (action == "press")
            {
                s_pointerDown = true;
                s_pressedThisFrame = true;
                s_lastPosition = position;
            }
            else if (action == "release")
            {
                s_releasedThisFrame = true;
            }
        }

        internal static void EndFrame()
        {
            s_keys.Clear();
            s_pressedThisFrame = false;
            if (s_releasedThisFrame)
            {
                s_pointerDown = false;
                s_releasedThisFrame = false;
            }

            s_lastPosition = mousePosition;
            s_secondDown &= !s_secondReleased;
            s_secondReleased = false;
            s_secondLast = s_secondPosition;
        }

        /// <summary>
        /// GetKey, GetKeyDown and GetKeyUp test the same set, so a key the host presses reads as
        /// down, held and up in one frame. Unity keeps these three states apart.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_pointerDown;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_pressedThisFrame;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_releasedThisFrame;
        }

        public static int touchCount
        {
            get { return (s_pointerDown ? 1 : 0) + (s_secondDown ? 1 : 0); }
        }

        public static Touch GetTouch(int index)
        {
            if (index == 1 && s_pointerDown && s_secondDown)
            {
                // The second finger is never reported as Began and is returned only while touch 0
                // is also down. Its fingerId is 1, while touch 0 leaves fingerId at 0.
                return new Touch { fingerId = 1, position = s_secondPosition, deltaPosition = s_secondPosition - s_secondLast, tapCount = 1,
                                   phase = s_secondReleased ? TouchPhase.Ended : s_secondPosition != s_secondLast ? TouchPhase.Moved : TouchPhase.Stationary };
            }
            if (index != 0 || !s_pointerDown)
            {
                throw new ArgumentException("Index out of bounds.");
            }

            TouchPhase phase = s_pressedThisFrame ? TouchPhase.Began : s_releasedThisFrame ? TouchPhase.Ended :
                (Vector2)mousePosition != s_lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { position = mousePosition, deltaPosition = (Vector2)mousePosition - s_lastPosition, phase = phase, tapCount = 1 };
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here with fixed defaults, while Unity's Screen.width and height are
        /// read-only.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 320f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        /// <summary>
        /// Besides printing, the message is added to Player.Errors, as every exception passed to
        /// LogException is.
        /// </summary>
        public static void LogError(object message)
        {
            Player.Errors.Add(Convert.ToString(message));
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Player.Errors.Add(exception.ToString());
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
            {
                LogError("Assertion failed: " + message);
            }
        }
    }

    /// <summary>PlayerPrefs kept as a JSON file in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }

                return s_values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity writes preferences to disk only
        /// on Save or when the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }
    }
}
