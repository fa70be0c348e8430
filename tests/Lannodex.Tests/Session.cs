using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannodex.Tests
{
    /// <summary>
    /// One run of the host's start in a fresh load context, so each test gets the game's statics new,
    /// with its own LANNODEX_HOME in a temporary folder.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly Context m_context = new Context();
        private readonly object m_game;
        private readonly MethodInfo m_run;
        private readonly PropertyInfo m_hasQuit;

        public Session(Action<string> prepareHome = null)
        {
            Home = Path.Combine(Path.GetTempPath(), "lannodex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            prepareHome?.Invoke(Home);
            Type game = m_context.LoadFromAssemblyName(new AssemblyName("Lannodex.Host")).GetType("Lannodex.Host.Game");
            m_run = game.GetMethod("Run");
            m_hasQuit = game.GetProperty("HasQuit");
            m_game = Call(game.GetMethod("Start"), null, Home);
        }

        public string Home { get; }

        /// <summary>Errors the game and the engine logged so far.</summary>
        public System.Collections.Generic.List<string> Errors
        {
            get
            {
                Assembly engine = m_context.LoadFromAssemblyName(new AssemblyName("Stubs"));
                return (System.Collections.Generic.List<string>)engine.GetType("UnityEngine.Player").GetField("Errors").GetValue(null);
            }
        }

        /// <summary>The active object whose line in `screen` starts with the name, or null.</summary>
        public string Active(string name)
        {
            foreach (string line in Run("screen").Split('\n'))
            {
                if (line.Trim().StartsWith(name))
                {
                    return line.Trim();
                }
            }
            return null;
        }

        /// <summary>A home that starts as a copy of another session's home.</summary>
        public static Action<string> CopyOf(string home)
        {
            return to =>
            {
                foreach (string file in Directory.GetFiles(home, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(to, Path.GetRelativePath(home, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            };
        }

        /// <summary>A returning player: a save past the tutorial, with more fields if given, and an age already given.</summary>
        public static Action<string> ReturningPlayer(int highestLevelCompletedIndex, string moreSave = null)
        {
            return home =>
            {
                Directory.CreateDirectory(Path.Combine(home, "device"));
                File.WriteAllText(Path.Combine(home, "device", "LannodexPlayerData.json"),
                    "{\"highestLevelCompletedIndex\": " + highestLevelCompletedIndex + ", \"lastLevelCompleted\": " + highestLevelCompletedIndex +
                    (moreSave == null ? string.Empty : ", " + moreSave) + "}");
                File.WriteAllText(Path.Combine(home, "device", "PlayerPrefs.json"), "{\"CoppaCompliance.age\": 30}");
            };
        }

        /// <summary>
        /// A returning player on the popup before level 100, a test's own: levels from 100 on are
        /// CDN files, here cdn/Levels100.json. It starts as any scene starts a level, through the
        /// level configuration.
        /// </summary>
        public static Session BeforeLevel(string level, int highestLevelCompletedIndex = 5, string moreSave = null)
        {
            var session = new Session(home =>
            {
                ReturningPlayer(highestLevelCompletedIndex, moreSave)(home);
                Directory.CreateDirectory(Path.Combine(home, "cdn"));
                File.WriteAllText(Path.Combine(home, "cdn", "Levels100.json"), "{\"100\": " + level + "}");
            });
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "SetLevelConfiguration", "levelIndex", 99);
            session.Call("QuameVio.BubbleShooter.BaseGameInitializer", "PlayLevel", "LannodexGameplay");
            session.Run("wait 1");
            return session;
        }

        /// <summary>Aims at the point, shoots, and lets the turn play out.</summary>
        public void Shoot(float x, float y)
        {
            string at = x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Run("press " + at);
            Run("release " + at);
            Run("wait 2");
        }

        public bool HasQuit
        {
            get { return (bool)m_hasQuit.GetValue(m_game); }
        }

        /// <summary>The running game's save data (use it as dynamic).</summary>
        public dynamic PlayerData
        {
            get
            {
                dynamic saveService = Static("QuameVio.Lannodex.LannodexSaveService", "Instance");
                return saveService.playerData;
            }
        }

        /// <summary>A static property of a game type, as the running game holds it (use it as dynamic).</summary>
        public object Static(string typeName, string property)
        {
            Assembly game = m_context.LoadFromAssemblyName(new AssemblyName("Lannodex"));
            return game.GetType(typeName, true).GetProperty(property).GetValue(null);
        }

        /// <summary>A new value of a game type, as the running game would make it.</summary>
        public object New(string typeName, params object[] args)
        {
            Assembly game = m_context.LoadFromAssemblyName(new AssemblyName("Lannodex"));
            return Activator.CreateInstance(game.GetType(typeName, true), args);
        }

        /// <summary>The first active object of a game type (use it as dynamic).</summary>
        public object Find(string typeName)
        {
            Type type = m_context.LoadFromAssemblyName(new AssemblyName("Lannodex")).GetType(typeName, true);
            Type engineObject = m_context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.Object", true);
            return engineObject.GetMethod("FindObjectOfType", new[] { typeof(Type) }).Invoke(null, new object[] { type });
        }

        /// <summary>Calls a static method of a game type, as the running game would.</summary>
        public object Call(string typeName, string method, params object[] args)
        {
            // The engine's and the stand-ins' types are in the stubs.
            Assembly assembly = m_context.LoadFromAssemblyName(new AssemblyName(typeName.StartsWith("UnityEngine.") ? "Stubs" : "Lannodex"));
            return Call(assembly.GetType(typeName, true).GetMethod(method), null, args);
        }

        public string Run(string command)
        {
            return (string)Call(m_run, m_game, command);
        }

        private static object Call(MethodInfo method, object target, params object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Dispose()
        {
            m_context.Unload();
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }

        private sealed class Context : AssemblyLoadContext
        {
            public Context() : base(isCollectible: true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                bool own = name.Name == "Lannodex" || name.Name == "Lannodex.Host" || name.Name == "Stubs";
                return own ? LoadFromAssemblyPath(file) : null;
            }
        }
    }
}
