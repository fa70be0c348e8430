/*
 * Drives the game from typed commands instead of a real engine loop. Start fills the scene table,
 * boots the player from the loaded assembly, loads Title and ticks one second of frames. Run then
 * parses each line into a command, and most commands advance time through Frames. Frames ticks the
 * player in fixed 1/30 s steps and stops early once the player has quit. Find walks the player's
 * root objects, so taps, typing and menu calls reach only active objects, and Screen prints the
 * active hierarchy with the readable state of its UI components.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lannodex.Host
{
    /// <summary>
    /// The start: Unity's part and no more. Fills the scene table, boots, loads Title, and runs the typed commands.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Each tick is this long, giving 30 ticks per simulated second; Frames rounds any
        /// requested time to a whole number of these steps.
        /// </summary>
        public const float FrameSeconds = 1f / 30f;

        /// <summary>
        /// Private, so a Game is only obtained from Start, after the boot has run.
        /// </summary>
        private Game()
        {
        }

        public bool HasQuit
        {
            get { return Player.HasQuit; }
        }

        /// <summary>Boots the game with its folders under the given home (LANNODEX_HOME when null).</summary>
        public static Game Start(string home = null)
        {
            if (home != null)
            {
                Player.Home = home;
            }
            // The table is filled first, so the entry keyed by Scenes.Boot already exists when
            // Boot is called with that name.
            Scenes.Fill(Player.Scenes);
            Player.Boot(Assembly.Load("Lannodex"), Scenes.Boot);
            SceneManager.LoadScene("Title");
            var game = new Game();
            // Advances one second, 30 ticks, before returning, so the first command sees Title
            // after those frames.
            game.Frames(1f);
            return game;
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public string Run(string line)
        {
            // Splits into at most three parts: the command, its first argument and the rest kept
            // whole. For example, "type Name hello world" gives Name and "hello world". Repeated
            // spaces between the first words are dropped, and a null line counts as empty.
            string[] words = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }
            string argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "screen":
                    return Screen();
                case "tap":
                    // Tap rejoins the rest, so a name with a space such as "Main Camera" still
                    // resolves; type instead uses the rest as the text.
                    return Tap(words.Length > 2 ? argument + " " + words[2] : argument);
                case "type":
                    return Type(argument, words.Length > 2 ? words[2] : string.Empty);
                case "key":
                    // The key name is parsed case-insensitively against KeyCode, so "space" and
                    // "Space" both press the same key.
                    if (!Enum.TryParse(argument, true, out KeyCode key))
                    {
                        return "no key " + argument;
                    }
                    Input.PressKey(key);
                    Frames(FrameSeconds);
                    return string.Empty;
                case "press":
                case "move":
                case "release":
                    // For pointer commands the first argument is X and the rest holds Y and an
                    // optional touch index. For example, "press 100 200 1" gives x 100, y 200,
                    // touch 1, and a missing touch stays 0.
                    string[] rest = words.Length < 3 ? new string[0] : words[2].Split(' ');
                    int touch = 0;
                    // Invariant culture keeps the dot as the decimal separator whatever the host
                    // locale; a missing Y or an unparsable number prints the usage.
                    if (rest.Length == 0 || !float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                        !float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) ||
                        rest.Length > 1 && !int.TryParse(rest[1], out touch))
                    {
                        return "usage: " + words[0] + " X Y [TOUCH]";
                    }
                    Input.Pointer(words[0], new Vector2(x, y), touch);
                    Frames(FrameSeconds);
                    return string.Empty;
                case "wait":
                    if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        return "usage: wait SECONDS";
                    }
                    Frames(seconds);
                    return string.Empty;
                case "menu":
                    return Menu(argument, words.Length > 2 ? words[2] : null);
                case "background":
                case "foreground":
                    Player.Background(words[0] == "background");
                    Frames(FrameSeconds);
                    return string.Empty;
                case "offline":
                case "online":
                    // Sets the reachability the engine reports; online reports a local network
                    // connection.
                    Application.internetReachability = words[0] == "offline" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    Frames(FrameSeconds);
                    return string.Empty;
                case "quit":
                    // No frames follow; the reading loop checks HasQuit before each line.
                    Application.Quit();
                    return "bye";
                default:
                    return "commands: screen, tap NAME, type NAME TEXT, key NAME, press X Y [TOUCH], move X Y [TOUCH], release X Y [TOUCH], wait SECONDS, menu OBJECT METHOD, background, foreground, offline, online, quit";
            }
        }

        private void Frames(float seconds)
        {
            // Rounds to the nearest whole tick with a floor of one. For example, wait 0.1 gives 3
            // ticks, and wait 0 still gives 1.
            int count = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int i = 0; i < count && !Player.HasQuit; i++)
            {
                Player.Tick(FrameSeconds);
            }
        }

        /// <summary>The active object of that name; NAME#N the Nth of that name (from 1); NAME/CHILD a child of it.</summary>
        private static GameObject Find(string name)
        {
            // For example, "Button#2/Label" is the second object named Button in a depth-first
            // walk of all roots, then its child Label. Only active objects are walked, so #N
            // counts active ones. A bad or missing #N, or #0, falls back to the first. The child
            // steps can land on an inactive object, hence the activeInHierarchy check at the end.
            string[] path = name.Split('/');
            string[] first = path[0].Split('#');
            int index = first.Length > 1 && int.TryParse(first[1], out int n) ? n - 1 : 0;
            Transform found = Player.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>())
                .Where(t => t.gameObject.name == first[0])
                .Skip(index).FirstOrDefault();
            for (int i = 1; i < path.Length && found != null; i++)
            {
                found = found.Find(path[i]);
            }
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }

        private string Tap(string name)
        {
            GameObject target = name == null ? null : Find(name);
            if (target == null)
            {
                return "no active " + name;
            }
            Selectable selectable = target.GetComponent<Selectable>();
            // A Selectable that is not interactable refuses the tap, as a player's click would be
            // ignored.
            if (selectable != null && !selectable.interactable)
            {
                return name + " is not interactable";
            }
            var handlers = target.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0)
            {
                return "nothing to tap on " + name;
            }
            foreach (IPointerClickHandler handler in handlers)
            {
                // Every click handler on the object gets its own synthetic click with pointerPress
                // set to the target; then one frame runs so the click's effects show.
                handler.OnPointerClick(new PointerEventData(EventSystem.current) { pointerPress = target });
            }
            Frames(FrameSeconds);
            return string.Empty;
        }

        private string Type(string name, string text)
        {
            // The null-conditional yields null for a missing object, so a missing object and one
            // without an InputField give the same message.
            InputField field = name == null ? null : Find(name)?.GetComponent<InputField>();
            if (field == null)
            {
                return "no input field " + name;
            }
            // The text is set before onEndEdit fires, so listeners reading the field see the new
            // value.
            field.text = text;
            field.onEndEdit.Invoke(text);
            Frames(FrameSeconds);
            return string.Empty;
        }

        private string Menu(string name, string method)
        {
            GameObject target = name == null ? null : Find(name);
            if (target == null)
            {
                return "no active " + name;
            }
            foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
            {
                // Matches a method whose ContextMenu label equals the argument, or one of that
                // name that is public with no parameters or carries a ContextMenu. The first
                // component with a match wins, and only that method is called.
                MethodInfo found = script.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == method) ||
                                         (m.Name == method && (m.IsPublic && m.GetParameters().Length == 0 || m.IsDefined(typeof(ContextMenu)))));
                if (found != null)
                {
                    try
                    {
                        found.Invoke(script, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // As the engine does for a click, an exception in the called method is logged.
                        Debug.LogException(e.InnerException);
                    }
                    // Frames still run after a logged exception, so the game keeps advancing as it
                    // would after a failed click.
                    Frames(FrameSeconds);
                    return string.Empty;
                }
            }
            return "no menu " + method + " on " + name;
        }

        private static string Screen()
        {
            var text = new StringBuilder();
            text.Append("scene: ").Append(SceneManager.GetActiveScene().name);
            // MissingScene names a requested scene absent from the table, shown beside the active
            // scene's name.
            if (Player.MissingScene != null)
            {
                text.Append(" (asked for ").Append(Player.MissingScene).Append(", not in the scene table)");
            }
            text.AppendLine();
            foreach (GameObject root in Player.Roots())
            {
                Describe(root, 0, text);
            }
            // TrimEnd drops the newline left by the last Describe.
            return text.ToString().TrimEnd();
        }

        private static void Describe(GameObject go, int depth, StringBuilder text)
        {
            // An inactive object is skipped with its whole subtree; activeSelf suffices because
            // recursion never reaches below an inactive parent.
            if (!go.activeSelf)
            {
                return;
            }
            // Indents two spaces per level, then adds one tag per recognised UI component. For
            // example, a level-one button prints as "  Play [button]".
            text.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text label:
                        text.Append(" text=\"").Append(label.text).Append('"');
                        break;
                    case Image image:
                        text.Append(" image=").Append(image.sprite != null ? image.sprite.name : "none");
                        // Fill is shown only when partial, to two invariant decimals; for example,
                        // 0.5 prints fill=0.50.
                        if (image.fillAmount < 1f)
                        {
                            text.Append(" fill=").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                        }
                        break;
                    case RawImage raw:
                        text.Append(" image=").Append(raw.texture != null ? raw.texture.name : "none");
                        break;
                    case InputField field:
                        text.Append(" input=\"").Append(field.text).Append('"');
                        break;
                    case Toggle toggle:
                        text.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
                        break;
                    case Button button:
                        text.Append(button.interactable ? " [button]" : " [button, not interactable]");
                        break;
                }
            }
            text.AppendLine();
            foreach (Transform child in go.transform)
            {
                Describe(child.gameObject, depth + 1, text);
            }
        }
    }
}
