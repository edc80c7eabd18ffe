/*
 * Drives the game from standard input. Main seeds Unity's random generator, has SceneBuilder build
 * the scene, runs one second of frames, then reads commands one line at a time until input ends.
 * Each command is echoed and passed to Run. Run calls EngineHost to move or wait, uses Find to
 * locate a component and then calls a parameterless method or writes a member on it by reflection,
 * or prints Show's text snapshot. An exception from any command becomes one error line and reading
 * goes on, so a script continues past a bad command.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek.Example
{
    /// <summary>
    /// The start, doing the engine host's part: builds the scene, runs frames of 1/30 s and feeds
    /// the typed commands in as input.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1 / 30f;

        /// <summary>
        /// Instance members of any visibility, so click and set also reach private members; static
        /// members never match.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Main(string[] args)
        {
            // With "--seed N" the next word is the seed, otherwise the seed is 1, so the same
            // commands replay from the same random state.
            var seedIndex = Array.IndexOf(args, "--seed");
            UnityEngine.Random.InitState(seedIndex >= 0 ? int.Parse(args[seedIndex + 1]) : 1);
            SceneBuilder.Build();
            // The scene loads and the start screen shows for a second before the first command.
            EngineHost.Run(1, FrameTime);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped so runs of spaces yield no empty words; blank lines
                // and lines whose first word starts with # are skipped without being echoed.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }

                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(words);
                }
                catch (Exception e)
                {
                    // Reflection wraps an invoked method's exception in TargetInvocationException,
                    // so the inner message is printed when there is one.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        private static void Run(string[] words)
        {
            // A command with too few words throws IndexOutOfRangeException, which Main reports as
            // an error line.
            switch (words[0])
            {
                case "axis":
                    EngineHost.SetAxis("Horizontal", Number(words[1]));
                    EngineHost.SetAxis("Vertical", Number(words[2]));
                    break;
                case "wait":
                    EngineHost.Run(Number(words[1]), FrameTime);
                    break;
                case "click":
                    Click(Find(words[1]), words[2]);
                    break;
                case "set":
                    Set(Find(words[1]), words[2], words[3]);
                    break;
                case "show":
                    Console.Write(Show());
                    break;
                default:
                    Console.WriteLine("commands: axis H V | wait S | click Type[#N] Method | set Type[#N] Member Value | show");
                    break;
            }
        }

        private static float Number(string word)
        {
            // Invariant culture makes "0.5" mean one half under any locale.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The N-th (from 1) component of that type name in the scene, active or not.
        /// </summary>
        private static Component Find(string typeAndIndex)
        {
            // "Text#3" gives type Text and index 3; "Text" alone gives index 1.
            var parts = typeAndIndex.Split('#');
            var index = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            // Matches the short runtime type name exactly, so subclasses do not match; the order
            // is root by root, depth first, with inactive objects included.
            var found = EngineHost.SceneRoots.SelectMany(root => root.GetComponentsInChildren<Component>(true))
                .Where(component => component.GetType().Name == parts[0]).ToList();
            if (index < 1 || index > found.Count)
            {
                throw new ArgumentException("the scene holds " + found.Count + " " + parts[0]);
            }

            return found[index - 1];
        }

        private static void Click(Component target, string methodName)
        {
            // Walks up the base types and searches each one with DeclaredOnly, because GetMethod
            // on a derived type does not return a base class's private methods; the most derived
            // parameterless match wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(target, null);
                    return;
                }
            }

            throw new ArgumentException(target.GetType().Name + " has no method " + methodName + "()");
        }

        private static void Set(Component target, string memberName, string value)
        {
            // Searched on the runtime type without DeclaredOnly, so private members declared in a
            // base class are not found; a field wins over a property of the same name.
            var field = target.GetType().GetField(memberName, Members);
            var property = target.GetType().GetProperty(memberName, Members);
            var memberType = field != null ? field.FieldType : property != null ? property.PropertyType : null;
            if (memberType == null)
            {
                throw new ArgumentException(target.GetType().Name + " has no member " + memberName);
            }

            // Enums parse from their member names; other values go through Convert.ChangeType, so
            // "3" becomes 3 for an int member, while a type that is not IConvertible, such as
            // Vector3, throws.
            var converted = memberType.IsEnum
                ? Enum.Parse(memberType, value)
                : Convert.ChangeType(value, memberType, CultureInfo.InvariantCulture);
            if (field != null)
            {
                field.SetValue(target, converted);
            }
            else
            {
                property.SetValue(target, converted);
            }
        }

        /// <summary>
        /// The screen as text: the active UI texts and markers, the level, the roles and the saved
        /// player data.
        /// </summary>
        public static string Show()
        {
            var output = new StringBuilder();
            var uiRoot = UIManager.Instance.transform;
            // Only texts on active objects are listed, so hidden panels add nothing.
            foreach (var text in uiRoot.GetComponentsInChildren<Text>())
            {
                output.AppendLine("  " + PathOf(text.transform) + ": " + text.text);
            }

            foreach (var marker in uiRoot.GetComponentsInChildren<RectTransform>())
            {
                var isNameText = marker.name == "NameText";
                var isSign = marker.name.StartsWith("WarnSign") || marker.name.StartsWith("SeekerSign");
                // && binds tighter than ||, so every active NameText is listed, but a sign is
                // listed only while the first Image on or under it is enabled.
                if (isNameText || isSign && marker.GetComponentInChildren<Image>().enabled)
                {
                    output.AppendLine("  marker " + PathOf(marker) + " at screen " + (Vector2)marker.position);
                }
            }

            var gameManager = GameManager.Instance;
            var level = gameManager.CurLevelCtrl;
            var data = DataManager.Instance.PlayerData;
            // The level is shown plus one, e.g. a stored 0 prints "Level 1", while the Player line
            // prints the stored value unchanged.
            output.AppendLine("Level " + (data.Level + 1) + " (LevelCfg " + level.Id + "), " + gameManager.LevelType + ", " +
                              level.GameState + ", centre " + level.transform.position);
            foreach (var role in level.GetComponentsInChildren<RoleController>())
            {
                output.AppendLine("  " + role.name + " '" + role.RoleName + "' " + role.RolePlayType + " " + role.RolePlayState +
                                  " at " + role.transform.position +
                                  (role.gameObject.layer == (int)Layer.Hide ? " (hidden from the camera)" : ""));
            }

            foreach (var hideable in level.GetComponentsInChildren<Hideable>())
            {
                output.AppendLine("  " + hideable.name + " at " + hideable.transform.position + " " +
                                  (hideable.GetComponent<MeshRenderer>().enabled ? "shown" : "hidden"));
            }

            output.AppendLine("Player: gold " + data.Gold + ", keys " + data.Key + ", level " + data.Level + ", skin " + data.SkinId +
                              " (owned " + string.Join(",", data.Skins) + "), pet " + data.PetId + " (owned " +
                              string.Join(",", data.Pets) + ")");
            return output.ToString();
        }

        private static string PathOf(Transform transform)
        {
            // Recurses on the parent first to give the path from the root down, e.g.
            // "UIManager/TopPanel/GoldLab"; a missing parent tests false and ends the recursion.
            return transform.parent ? PathOf(transform.parent) + "/" + transform.name : transform.name;
        }
    }
}
