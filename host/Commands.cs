// The host's typed commands (see README): each line builds the scene, changes a value as the inspector
// would, taps, sends, feeds input, runs frames, loads a level, prints the scene tree, or quits.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public class Commands
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private readonly TextWriter _output;

        public Commands(TextWriter output)
        {
            _output = output;
        }

        public bool Quitting
        {
            get { return PlayerLoop.QuitRequested; }
        }

        public void Execute(string line)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            _output.WriteLine("> " + line);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Run(words, line);
            }
            catch (HostError e)
            {
                _output.WriteLine("! " + e.Message);
            }
        }

        private void Run(string[] words, string line)
        {
            switch (words[0])
            {
                case "add":
                    Need(words, 3, "add NAME Component [Component...]");
                    GameObject added = PlayerLoop.Create(words[1], false, words.Skip(2).Select(FindType).ToArray());
                    _output.WriteLine("added " + added.name);
                    break;
                case "set":
                    Need(words, 3, "set PATH.Component.member VALUE");
                    Set(words[1], RestOfLine(line, 2));
                    break;
                case "click":
                    Need(words, 2, "click PATH");
                    Click(FindObject(words[1]));
                    PlayerLoop.Frame();
                    break;
                case "send":
                    Need(words, 3, "send PATH Message [ARG]");
                    Send(FindObject(words[1]), words[2], words.Length > 3 ? RestOfLine(line, 3) : null);
                    PlayerLoop.Frame();
                    break;
                case "gui":
                    Need(words, 2, "gui TEXT");
                    PlayerLoop.ClickGuiButton(RestOfLine(line, 1));
                    PlayerLoop.Frame();
                    break;
                case "press":
                    Need(words, 3, "press X Y");
                    PlayerLoop.MouseDown(Number(words[1]), Number(words[2]));
                    PlayerLoop.Frame();
                    break;
                case "move":
                    Need(words, 3, "move X Y");
                    PlayerLoop.MouseMove(Number(words[1]), Number(words[2]));
                    PlayerLoop.Frame();
                    break;
                case "release":
                    PlayerLoop.MouseUp();
                    PlayerLoop.Frame();
                    break;
                case "key":
                    Need(words, 2, "key KEYCODE");
                    PlayerLoop.KeyDown((KeyCode)ParseValue(words[1], typeof(KeyCode)));
                    PlayerLoop.Frame();
                    break;
                case "frames":
                    Need(words, 2, "frames N");
                    PlayerLoop.Run((int)Number(words[1]));
                    break;
                case "wait":
                    Need(words, 2, "wait SECONDS");
                    PlayerLoop.Run((int)Math.Ceiling(Number(words[1]) / UnityEngine.Time.FrameDuration - 1e-3));
                    break;
                case "load":
                    Need(words, 2, "load LEVEL");
                    Application.LoadLevel(words[1]);
                    PlayerLoop.Frame();
                    break;
                case "show":
                    SceneTree.Print(_output, words.Length > 1 ? new[] { FindObject(words[1]) } : PlayerLoop.SceneRoots().ToArray());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new HostError("unknown command '" + words[0] + "'");
            }
        }

        private static void Need(string[] words, int count, string usage)
        {
            if (words.Length < count)
            {
                throw new HostError("usage: " + usage);
            }
        }

        private static string RestOfLine(string line, int wordsBefore)
        {
            string rest = line;
            for (int i = 0; i < wordsBefore; i++)
            {
                rest = rest.TrimStart();
                int space = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = space < 0 ? "" : rest.Substring(space);
            }
            return rest.Trim();
        }

        private static float Number(string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new HostError("not a number: " + text);
            }
            return value;
        }

        // A class of the game or of the engine, by its name.
        public static Type FindType(string name)
        {
            foreach (Assembly assembly in new[] { typeof(UICamera).Assembly, typeof(Object).Assembly })
            {
                Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new HostError("no class named " + name);
        }

        // A GameObject by its '/'-separated path from a root of the scene; inactive objects count.
        public static GameObject FindObject(string path)
        {
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject root in PlayerLoop.SceneRoots())
            {
                if (root.name != names[0])
                {
                    continue;
                }
                Transform found = names.Length == 1 ? root.transform : root.transform.Find(string.Join("/", names.Skip(1)));
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            throw new HostError("no GameObject at " + path);
        }

        private void Set(string target, string text)
        {
            int memberDot = target.LastIndexOf('.');
            int componentDot = memberDot > 0 ? target.LastIndexOf('.', memberDot - 1) : -1;
            if (componentDot <= 0)
            {
                throw new HostError("usage: set PATH.Component.member VALUE");
            }
            GameObject go = FindObject(target.Substring(0, componentDot));
            string componentName = target.Substring(componentDot + 1, memberDot - componentDot - 1);
            string memberName = target.Substring(memberDot + 1);
            Component component = go.GetComponent(FindType(componentName));
            if (component == null)
            {
                throw new HostError(go.name + " has no " + componentName);
            }
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(memberName, Members);
                if (field != null)
                {
                    field.SetValue(field.IsStatic ? null : component, ParseValue(text, field.FieldType));
                    _output.WriteLine(target + " = " + text);
                    return;
                }
                PropertyInfo property = t.GetProperty(memberName, Members);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(component, ParseValue(text, property.PropertyType));
                    _output.WriteLine(target + " = " + text);
                    return;
                }
            }
            throw new HostError(componentName + " has no settable member " + memberName);
        }

        // A tap on an NGUI widget: nothing when the UI takes no input or the widget's collider is off.
        private void Click(GameObject go)
        {
            Collider collider = go.GetComponent<Collider>();
            if (UICamera.DisableAllInputs || !go.activeInHierarchy || (collider != null && !collider.enabled))
            {
                _output.WriteLine("tap ignored: " + (UICamera.DisableAllInputs ? "UI inputs are disabled" : go.activeInHierarchy ? "collider disabled" : "object inactive"));
                return;
            }
            go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        }

        private static void Send(GameObject go, string message, string argument)
        {
            object value = null;
            if (argument != null)
            {
                MethodInfo method = go.GetComponents<MonoBehaviour>()
                    .SelectMany(c => AllMethods(c.GetType()))
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 1);
                value = method == null ? argument : ParseValue(argument, method.GetParameters()[0].ParameterType);
            }
            go.SendMessage(message, value);
        }

        private static MethodInfo[] AllMethods(Type type)
        {
            return type == null ? new MethodInfo[0] : type.GetMethods(Members).Concat(AllMethods(type.BaseType)).ToArray();
        }

        // A typed value: number, text, true/false, enum name, null, or @PATH[.Component] for a reference.
        public static object ParseValue(string text, Type type)
        {
            if (text == "null")
            {
                return null;
            }
            if (text.StartsWith("@"))
            {
                return Reference(text.Substring(1), type);
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
            }
            try
            {
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(text);
                }
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                throw new HostError("'" + text + "' is not a " + type.Name);
            }
        }

        private static object Reference(string text, Type type)
        {
            int dot = text.LastIndexOf('.');
            if (dot > 0 && !text.Substring(dot + 1).Contains("/"))
            {
                try
                {
                    return FindObject(text.Substring(0, dot)).GetComponent(FindType(text.Substring(dot + 1)));
                }
                catch (HostError)
                {
                    // Not PATH.Component: the whole text is a path with a dot in a name.
                }
            }
            GameObject go = FindObject(text);
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return go;
            }
            Component component = go.GetComponent(type);
            if (component == null)
            {
                throw new HostError(go.name + " has no " + type.Name);
            }
            return component;
        }
    }
}
