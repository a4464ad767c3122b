// The host's typed commands (see README): each line builds the scene, changes or reads a value as the
// inspector would, taps, sends, feeds input, runs frames, loads a level, prints the scene tree, or quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Turns each typed line into scene actions. Execute cleans the line and Run dispatches on its
    /// first word. Most commands that touch the scene or input end with one PlayerLoop.Frame(), so
    /// the game reacts before the next line is read. The commands add, set, get and show run no
    /// frame. A HostError thrown anywhere below becomes a printed "! message" line, and the next
    /// command is still read.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// DeclaredOnly returns only the members a type itself declares, so Member and AllMethods
        /// walk BaseType themselves to reach inherited fields, properties and methods, private ones
        /// included.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private readonly TextWriter _output;

        public Commands(TextWriter output)
        {
            _output = output;
        }

        /// <summary>
        /// Once a quit has been requested, this turns true and Program stops reading input.
        /// </summary>
        public bool Quitting
        {
            get { return PlayerLoop.QuitRequested; }
        }

        public void Execute(string line)
        {
            // Everything from the first '#' on is dropped, even inside a quoted text value, so a
            // value can never hold a '#'.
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
            // Each command is echoed before its output, so errors and results in the transcript
            // follow the line that caused them.
            _output.WriteLine("> " + line);
            // A null separator splits on any whitespace, and runs of spaces give no empty words;
            // words[0] always exists because blank lines returned above.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Only HostError is caught here; any other exception leaves Execute.
            try
            {
                Run(words, line);
            }
            catch (HostError e)
            {
                _output.WriteLine("! " + e.Message);
            }
        }

        /// <summary>
        /// The raw line travels with the words so that RestOfLine can hand over values with their
        /// inner spaces kept, such as curve keys or quoted text.
        /// </summary>
        private void Run(string[] words, string line)
        {
            switch (words[0])
            {
                case "add":
                    Add(words);
                    break;
                case "set":
                    // The value is everything after the second word, so "set A.B.c 1, 2, 3" passes
                    // "1, 2, 3" whole.
                    Need(words, 3, "set PATH.Component.member VALUE");
                    Set(words[1], RestOfLine(line, 2));
                    break;
                case "get":
                    Need(words, 2, "get PATH.Component.member");
                    Get(words[1]);
                    break;
                case "click":
                    Need(words, 2, "click PATH");
                    Click(FindObject(words[1]));
                    PlayerLoop.Frame();
                    break;
                case "send":
                    Need(words, 3, "send PATH Message [ARG]");
                    // The argument is optional; when it is given, it is the rest of the line after
                    // the message name.
                    Send(FindObject(words[1]), words[2], words.Length > 3 ? RestOfLine(line, 3) : null);
                    PlayerLoop.Frame();
                    break;
                case "gui":
                    Need(words, 2, "gui TEXT");
                    PlayerLoop.ClickGuiButton(RestOfLine(line, 1));
                    PlayerLoop.Frame();
                    break;
                case "press":
                    Need(words, 3, "press X Y [BUTTON]");
                    PlayerLoop.MouseDown(Number(words[1]), Number(words[2]), Button(words, 3));
                    PlayerLoop.Frame();
                    break;
                case "move":
                    Need(words, 3, "move X Y [BUTTON]");
                    Button(words, 3);
                    PlayerLoop.MouseMove(Number(words[1]), Number(words[2]));
                    PlayerLoop.Frame();
                    break;
                case "release":
                    // The button is the optional first word after "release"; it defaults to 0.
                    PlayerLoop.MouseUp(Button(words, 1));
                    PlayerLoop.Frame();
                    break;
                case "pause":
                case "resume":
                    PlayerLoop.ApplicationPause(words[0] == "pause");
                    PlayerLoop.Frame();
                    break;
                case "key":
                    Need(words, 2, "key KEYCODE");
                    // Enum.Parse matches the KeyCode name case-sensitively (for example "Escape")
                    // and also accepts a numeric string.
                    PlayerLoop.KeyDown((KeyCode)ParseValue(words[1], typeof(KeyCode)));
                    PlayerLoop.Frame();
                    break;
                case "frames":
                    Need(words, 2, "frames N");
                    // The cast truncates, so "frames 2.7" runs 2 frames.
                    PlayerLoop.Run((int)Number(words[1]));
                    break;
                case "wait":
                    Need(words, 2, "wait SECONDS");
                    // Seconds are converted to whole frames, rounded up. The 1e-3 keeps float
                    // noise from adding a frame: a quotient of 30.0004 runs 30 frames, while 30.2
                    // runs 31.
                    PlayerLoop.Run((int)Math.Ceiling(Number(words[1]) / UnityEngine.Time.FrameDuration - 1e-3));
                    break;
                case "load":
                    Need(words, 2, "load LEVEL");
                    Application.LoadLevel(words[1]);
                    PlayerLoop.Frame();
                    break;
                case "show":
                    // Prints one subtree when a path is given, otherwise every scene root.
                    SceneTree.Print(_output, words.Length > 1 ? new[] { FindObject(words[1]) } : PlayerLoop.SceneRoots().ToArray());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    // The message names only the first word, so a misspelt command is easy to
                    // spot.
                    throw new HostError("unknown command '" + words[0] + "'");
            }
        }

        /// <summary>
        /// count includes the command word itself, so Need(words, 3, ...) means two arguments.
        /// </summary>
        private static void Need(string[] words, int count, string usage)
        {
            if (words.Length < count)
            {
                throw new HostError("usage: " + usage);
            }
        }

        /// <summary>
        /// Skips the first wordsBefore words and keeps the rest verbatim. Trace for "set A.B.c  1
        /// 2" with 2: after "set" rest is " A.B.c  1 2", after "A.B.c" it is "  1 2", and the final
        /// Trim returns "1 2".
        /// </summary>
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

        // Mouse button 0 to 2 (a finger each) when the command names one, else 0.
        private static int Button(string[] words, int index)
        {
            // The parsed number is truncated, so "1.5" selects button 1; anything outside 0..2 is
            // rejected.
            int button = words.Length > index ? (int)Number(words[index]) : 0;
            if (button < 0 || button > 2)
            {
                throw new HostError("no mouse button " + button + ": 0 to 2");
            }
            return button;
        }

        private static float Number(string text)
        {
            float value;
            // The invariant culture makes '.' the decimal mark whatever the machine's locale.
            // NumberStyles.Float also allows a sign, an exponent and surrounding spaces, so " 0"
            // in "1, 0" still parses.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new HostError("not a number: " + text);
            }
            return value;
        }

        // A class of the game or of the engine, by its name.
        public static Type FindType(string name)
        {
            // The game assembly (the one holding UICamera) is searched before the engine's, so a
            // game class shadows an engine class with the same short name. Inside one assembly,
            // the first type GetTypes yields wins.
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
            // Leading and trailing '/' are ignored. Several roots may share a name: each is tried
            // in turn until one holds the remaining path.
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject root in PlayerLoop.SceneRoots())
            {
                if (root.name != names[0])
                {
                    continue;
                }
                // The rest of the path is resolved below the root by Transform.Find.
                Transform found = names.Length == 1 ? root.transform : root.transform.Find(string.Join("/", names.Skip(1)));
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            throw new HostError("no GameObject at " + path);
        }

        // add [-inactive] [PARENT/]NAME [Component...]: a root, or a child of the existing PARENT; asleep
        // with -inactive (or under a sleeping parent) until switched on.
        private void Add(string[] words)
        {
            // "-inactive" is recognised only directly after "add".
            bool active = words.Length < 2 || words[1] != "-inactive";
            int nameAt = active ? 1 : 2;
            Need(words, nameAt + 1, "add [-inactive] [PARENT/]NAME [Component...]");
            string path = words[nameAt].Trim('/');
            int slash = path.LastIndexOf('/');
            // The parent must already exist; FindObject throws otherwise.
            Transform parent = slash < 0 ? null : FindObject(path.Substring(0, slash)).transform;
            // Every argument is evaluated before Create is called, so an unknown parent or
            // component name throws and nothing is created.
            PlayerLoop.Create(path.Substring(slash + 1), false, parent, active, words.Skip(nameAt + 1).Select(FindType).ToArray());
            // The path is echoed as typed, with "(inactive)" added when the object starts asleep.
            _output.WriteLine("added " + path + (active ? "" : " (inactive)"));
        }

        private void Set(string target, string text)
        {
            string members;
            // Owner resolves the component part of the target; Steps turns the member part into
            // name and index steps for SetPath.
            object owner = Owner(target, out members);
            SetPath(owner, Steps(members), 0, text);
            // The echo repeats the text as typed, not the parsed value; "get" shows what was
            // actually stored.
            _output.WriteLine(target + " = " + text);
        }

        /// <summary>
        /// Reads the member path with the same rules as set, without creating any missing values.
        /// </summary>
        private void Get(string target)
        {
            string members;
            object value = Owner(target, out members);
            foreach (Step step in Steps(members))
            {
                if (value == null)
                {
                    throw new HostError(target + ": " + step.Name + " is under a null value");
                }
                // "active" on a GameObject reads activeSelf, mirroring set, where "active" calls
                // SetActive.
                value = GetMember(Member(value.GetType(), value is GameObject && step.Name == "active" ? "activeSelf" : step.Name), value);
                if (step.Index >= 0)
                {
                    IList list = value as IList;
                    if (list == null || step.Index >= list.Count)
                    {
                        // Steps never yields a negative index, so only a non-list or an index past
                        // the end lands here.
                        throw new HostError(target + ": no element " + step.Index + " in " + step.Name);
                    }
                    value = list[step.Index];
                }
            }
            // fields is true only at the top level, so a game class prints its fields one level
            // deep.
            _output.WriteLine(target + " = " + Format(value, true));
        }

        // PATH.Component.members: the component (or the GameObject itself, named GameObject) and the member
        // path after it. Object names may hold dots: the first split that names an object and a component wins.
        private static object Owner(string target, out string members)
        {
            // The search for dots starts after the last '/', so dots in parent names never split.
            // Trace: in "UI/Btn.v2.UILabel.text", the first try is object "UI/Btn" with class
            // "v2". That fails to resolve, so the next dot gives "UI/Btn.v2" with class "UILabel",
            // and members "text".
            for (int dot = target.IndexOf('.', target.LastIndexOf('/') + 1); dot > 0; dot = target.IndexOf('.', dot + 1))
            {
                int memberDot = target.IndexOf('.', dot + 1);
                if (memberDot < 0)
                {
                    // With no dot left to end a class name, no split is possible. A namespaced
                    // full class name can never match here, because the class part holds no dot.
                    break;
                }
                GameObject go;
                Type type;
                try
                {
                    go = FindObject(target.Substring(0, dot));
                    type = FindType(target.Substring(dot + 1, memberDot - dot - 1));
                }
                catch (HostError)
                {
                    // Either lookup failing just moves on to the next dot.
                    continue;
                }
                members = target.Substring(memberDot + 1);
                // The class name GameObject targets the object itself; otherwise GetComponent
                // returns the first component of that type.
                object owner = type == typeof(GameObject) ? go : go.GetComponent(type);
                if (owner == null)
                {
                    throw new HostError(go.name + " has no " + type.Name);
                }
                return owner;
            }
            throw new HostError("no PATH.Component.member in " + target);
        }

        /// <summary>
        /// Index is -1 when the step has no brackets.
        /// </summary>
        private struct Step
        {
            public string Name;
            public int Index;
        }

        // field.sub, list[i], list[i].sub...
        private static List<Step> Steps(string members)
        {
            List<Step> steps = new List<Step>();
            foreach (string part in members.Split('.'))
            {
                int bracket = part.IndexOf('[');
                int index = -1;
                // Only one non-negative index per step is accepted: "a[1][2]" fails because "1][2"
                // is no integer.
                if (bracket >= 0 && (!part.EndsWith("]") || !int.TryParse(part.Substring(bracket + 1, part.Length - bracket - 2), out index) || index < 0))
                {
                    throw new HostError("not an element index: " + part);
                }
                // Example: "items[2].count" gives {items, 2} then {count, -1}.
                steps.Add(new Step { Name = bracket < 0 ? part : part.Substring(0, bracket), Index = index });
            }
            return steps;
        }

        // Sets the member path from steps[i] on owner and gives owner back: a struct is a copy, set back by its holder.
        private static object SetPath(object owner, List<Step> steps, int i, string text)
        {
            // Works one step at a time and recurses for the next. Each level writes its result
            // back into its owner, so nested struct edits reach the real object.
            Step step = steps[i];
            GameObject go = owner as GameObject;
            // These two shortcuts apply only when "active" or "layer" is the whole member path on
            // a GameObject.
            if (go != null && step.Name == "active" && steps.Count == 1)
            {
                go.SetActive((bool)ParseValue(text, typeof(bool)));
                return owner;
            }
            // A digit-only value sets the layer number through the normal path; any other text,
            // "-1" included, is looked up as a layer name.
            if (go != null && step.Name == "layer" && steps.Count == 1 && !text.All(char.IsDigit))
            {
                go.layer = LayerMask.NameToLayer(text);
                return owner;
            }
            MemberInfo member = Member(owner.GetType(), step.Name);
            Type type = MemberType(member);
            bool last = i == steps.Count - 1;
            // The current value is read first, so deeper steps modify the existing object instead
            // of a new one.
            object value = GetMember(member, owner);
            if (step.Index >= 0)
            {
                // Arrays use their element type and generic lists their first type argument. The
                // IList test then turns away other generic types such as dictionaries.
                Type elementType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (elementType == null || !typeof(IList).IsAssignableFrom(type))
                {
                    throw new HostError(step.Name + " is not a list nor an array");
                }
                // A null list or array is replaced by a blank one, which is then written back
                // below.
                IList list = (IList)(value ?? PrefabWiring.Blank(type));
                // Arrays cannot grow in place, so a longer copy is made. Example: length 2 and
                // index 4 give length 5, with slots 2 to 4 filled with blank elements.
                if (type.IsArray && step.Index >= list.Count)
                {
                    Array grown = Array.CreateInstance(elementType, step.Index + 1);
                    ((Array)list).CopyTo(grown, 0);
                    for (int k = list.Count; k <= step.Index; k++)
                    {
                        grown.SetValue(PrefabWiring.Blank(elementType), k);
                    }
                    list = grown;
                }
                // Lists are padded with blank elements up to the index; a grown array already has
                // enough slots, so nothing is added to it.
                while (list.Count <= step.Index)
                {
                    list.Add(PrefabWiring.Blank(elementType));
                }
                // The recursive call returns the element it changed, so a struct element, which is
                // a boxed copy, is stored back into its slot.
                list[step.Index] = last ? ParseValue(text, elementType) : SetPath(Existing(list[step.Index], elementType, step.Name), steps, i + 1, text);
                value = list;
            }
            else
            {
                object old = value;
                // Example: "Transform.localPosition.x" reads localPosition as a boxed Vector3,
                // sets x in that box, and the box comes back here. Without the write-back below,
                // the change would be lost.
                value = last ? ParseValue(text, type) : SetPath(Existing(value, type, step.Name), steps, i + 1, text);
                // Only a plain member, not a list element, can drop a placeholder child.
                DropPlaceholder(owner, step.Name, old, value);
            }
            FieldInfo field = member as FieldInfo;
            if (field != null)
            {
                // Static fields are written with a null target.
                field.SetValue(field.IsStatic ? null : owner, value);
            }
            else if (((PropertyInfo)member).CanWrite)
            {
                ((PropertyInfo)member).SetValue(owner, value);
            }
            else if (last || !ReferenceEquals(value, GetMember(member, owner)))
            {
                // A read-only property passes only as an intermediate step whose getter returns
                // the same instance that was changed in place. A struct behind such a getter comes
                // back as a new box each read, so it fails here.
                throw new HostError(owner.GetType().Name + " has no settable member " + step.Name);
            }
            // Returns the owner so that the caller can store it back when it is a struct copy.
            return owner;
        }

        // A reference the scene now sets no longer needs the placeholder child the prefab stand-in gave it.
        private static void DropPlaceholder(object owner, string field, object old, object value)
        {
            // A placeholder is removed only when all of these hold: the owner is a component; the
            // old value is a GameObject, or a component's object, that still exists; the new value
            // differs; the object is named exactly like the field; and it is a direct child of the
            // owner.
            Component component = owner as Component;
            GameObject placeholder = old is Component ? ((Component)old).gameObject : old as GameObject;
            if (component != null && placeholder && !ReferenceEquals(old, value) && placeholder.name == field
                && placeholder.transform.parent == component.transform)
            {
                // The object is destroyed immediately, so it is already gone from the tree the
                // next command prints.
                Object.DestroyImmediate(placeholder);
            }
        }

        // A field or a property of the class or of its bases, at any access level.
        private static MemberInfo Member(Type type, string name)
        {
            // The most derived type is searched first, so a member redeclared lower in the
            // hierarchy hides the base one. At each level a field wins over a property of the same
            // name.
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo member = (MemberInfo)t.GetField(name, Members) ?? t.GetProperty(name, Members);
                if (member != null)
                {
                    return member;
                }
            }
            throw new HostError(type.Name + " has no member " + name);
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetMember(MemberInfo member, object owner)
        {
            FieldInfo field = member as FieldInfo;
            // A static field is read with a null target.
            return field != null ? field.GetValue(field.IsStatic ? null : owner) : ((PropertyInfo)member).GetValue(owner);
        }

        // The value to set a member inside of: a null one is made fresh, but for an asset or a component.
        private static object Existing(object value, Type type, string name)
        {
            // A null value is replaced by PrefabWiring.Blank. If that still gives null, or an
            // engine object that was destroyed, nothing can be set inside it.
            value = value ?? PrefabWiring.Blank(type);
            if (value == null || (value is Object && !(Object)value))
            {
                throw new HostError(name + " is null: set it first");
            }
            return value;
        }

        // What `get` prints: text quoted, an object by its name and class, a list as its count and elements,
        // a rotation as its Euler angles, a class of the game as its fields (one level).
        private static string Format(object value, bool fields)
        {
            // Destroyed engine objects are false through their bool conversion and print as
            // "null", just like real nulls.
            if (value == null || (value is Object && !(Object)value))
            {
                return "null";
            }
            // Text is tested before IEnumerable, since a string also enumerates its characters.
            if (value is string)
            {
                return "\"" + value + "\"";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            if (value is Object)
            {
                return ((Object)value).name + " (" + value.GetType().Name + ")";
            }
            if (value is Quaternion)
            {
                return Format(((Quaternion)value).eulerAngles, false);
            }
            if (value is IEnumerable)
            {
                object[] list = ((IEnumerable)value).Cast<object>().ToArray();
                // Example: a list holding 3 and 7 prints "2 [3, 7]"; elements are formatted with
                // fields off.
                return list.Length + " [" + string.Join(", ", list.Select(e => Format(e, false))) + "]";
            }
            if (value is IFormattable)
            {
                // The invariant culture keeps numbers such as 1.5 printed with '.' in every
                // locale.
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            Type type = value.GetType();
            // Engine and System types, and every nested value, print through ToString; only a
            // top-level game class lists the fields that SceneCloner.SerializedFields returns.
            if (!fields || type.Assembly == typeof(Object).Assembly || type.Namespace == "System")
            {
                return value.ToString();
            }
            return "{ " + string.Join(", ", SceneCloner.SerializedFields(type)
                .Select(f => f.Name + " = " + Format(f.GetValue(value), false))) + " }";
        }

        // A tap on an NGUI widget: nothing when the UI takes no input or the widget's collider is off.
        private void Click(GameObject go)
        {
            Collider collider = go.GetComponent<Collider>();
            // An object with no collider is still tapped; only a collider that exists and is
            // disabled blocks the tap.
            if (UICamera.DisableAllInputs || !go.activeInHierarchy || (collider != null && !collider.enabled))
            {
                // The reason given is the first failing check: inputs disabled, then inactive
                // object, then disabled collider.
                _output.WriteLine("tap ignored: " + (UICamera.DisableAllInputs ? "UI inputs are disabled" : go.activeInHierarchy ? "collider disabled" : "object inactive"));
                return;
            }
            // SendMessage reaches every MonoBehaviour on this object only, and DontRequireReceiver
            // lets objects without an OnClick pass silently.
            go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        }

        private static void Send(GameObject go, string message, string argument)
        {
            object value = null;
            if (argument != null)
            {
                // To type the argument, the first one-parameter method with this name on any
                // MonoBehaviour here, including inherited ones, is taken.
                MethodInfo method = go.GetComponents<MonoBehaviour>()
                    .SelectMany(c => AllMethods(c.GetType()))
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 1);
                // With no such method, the raw text is sent as a string.
                value = method == null ? argument : ParseValue(argument, method.GetParameters()[0].ParameterType);
            }
            go.SendMessage(message, value);
        }

        private static MethodInfo[] AllMethods(Type type)
        {
            // Recursion stops after System.Object, whose BaseType is null.
            return type == null ? new MethodInfo[0] : type.GetMethods(Members).Concat(AllMethods(type.BaseType)).ToArray();
        }

        // A typed value: number, text, true/false, enum name, null, @PATH[.Component] for a reference, x,y[,z[,w]]
        // for a vector, Euler angles x,y,z for a rotation, r,g,b[,a] for a colour, t:v t:v... for a curve,
        // res:PATH for what Resources.Load gives, new for a new ScriptableObject, asset:NAME for blank art (one asset
        // a name and type in a run, as in a project).
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>(); // by asset:NAME and type

        public static object ParseValue(string text, Type type)
        {
            // "null" is checked first, so text that must be the word itself is quoted: "\"null\""
            // reaches the string branch and stores null as text. Values starting with @, res:,
            // asset: or the word new are quoted the same way.
            if (text == "null")
            {
                return null;
            }
            if (text.StartsWith("@"))
            {
                return Reference(text.Substring(1), type);
            }
            if (text.StartsWith("res:"))
            {
                Object loaded = Resources.Load(text.Substring(4));
                // IsInstanceOfType is false for a null result too, so a missing resource and a
                // resource of the wrong type fail alike.
                if (!type.IsInstanceOfType(loaded))
                {
                    throw new HostError("no " + type.Name + " at Resources/" + text.Substring(4));
                }
                return loaded;
            }
            if ((text == "new" && typeof(ScriptableObject).IsAssignableFrom(type)) || (text.StartsWith("asset:") && typeof(Object).IsAssignableFrom(type)
                && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)))
            {
                // Keyed by name and full type name, so "asset:Icon" gives one shared instance per
                // type for the whole run. "new" always creates a fresh instance named after its
                // type.
                string key = text + ":" + type.FullName;
                Object asset;
                if (text == "new" || !Assets.TryGetValue(key, out asset))
                {
                    // The true flag allows a non-public parameterless constructor.
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = text == "new" ? type.Name : text.Substring(6);
                    Assets[key] = asset;
                }
                return asset;
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color))
            {
                float[] v = text.Split(',').Select(Number).ToArray();
                // Vector2 takes 2 numbers, Vector4 takes 4, Vector3 and Quaternion take 3, and
                // Color takes 3 or 4. Example: "1,0,0" as a Color is opaque red (1,0,0,1).
                int needed = type == typeof(Vector2) ? 2 : type == typeof(Vector4) ? 4 : 3;
                if (v.Length < needed || v.Length > (type == typeof(Color) ? 4 : needed))
                {
                    throw new HostError("'" + text + "' is not a " + type.Name);
                }
                return type == typeof(Vector2) ? new Vector2(v[0], v[1]) : type == typeof(Vector3) ? new Vector3(v[0], v[1], v[2])
                    : type == typeof(Vector4) ? new Vector4(v[0], v[1], v[2], v[3]) : type == typeof(Quaternion) ? Quaternion.Euler(v[0], v[1], v[2])
                    : new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
            }
            if (type == typeof(AnimationCurve))
            {
                // Keys are separated by whitespace, each written TIME:VALUE. Example: "0:0 1:2"
                // gives a two-key curve.
                return new AnimationCurve(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(key => key.Split(':'))
                    .Select(tv => tv.Length == 2 ? new Keyframe(Number(tv[0]), Number(tv[1])) : throw new HostError("a key is TIME:VALUE, not " + string.Join(":", tv))).ToArray());
            }
            if (type == typeof(string) || type == typeof(object))
            {
                // One pair of enclosing quotes is removed; object-typed members receive the text
                // as a string.
                return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
            }
            try
            {
                if (type.IsEnum)
                {
                    // Enum names are matched case-sensitively; bool.Parse accepts "true" or
                    // "True".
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
                // Parse and conversion failures, including types Convert cannot handle, all become
                // one readable HostError.
                throw new HostError("'" + text + "' is not a " + type.Name);
            }
        }

        /// <summary>
        /// The text after '@'. PATH.Component names a component exactly; a bare PATH gives the
        /// GameObject itself, or its first component of the wanted type.
        /// </summary>
        private static object Reference(string text, Type type)
        {
            int dot = text.LastIndexOf('.');
            // A '/' after the last dot means that dot belongs to an object name, so no class split
            // is tried.
            if (dot > 0 && !text.Substring(dot + 1).Contains("/"))
            {
                GameObject owner = null;
                Type componentType = null;
                try
                {
                    owner = FindObject(text.Substring(0, dot));
                    componentType = FindType(text.Substring(dot + 1));
                }
                catch (HostError)
                {
                    // Not PATH.Component: the whole text is a path with a dot in a name.
                }
                if (componentType != null)
                {
                    Component found = owner.GetComponent(componentType);
                    // Example: "@UI/Panel.UIPanel" fills a UIPanel field; naming a component that
                    // does not fit the field is refused.
                    if (found == null || !type.IsInstanceOfType(found))
                    {
                        throw new HostError(found == null ? owner.name + " has no " + componentType.Name : componentType.Name + " is not a " + type.Name);
                    }
                    return found;
                }
            }
            GameObject go = FindObject(text);
            // True for GameObject, Object and object members, which receive the object itself.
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
