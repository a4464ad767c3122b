// Part of the engine stand-in (no Unity counterpart): the player's frame loop and the loaded scene. The
// host calls Frame() to run one frame; inside, in Unity's order: Start, FixedUpdate, trigger checks, Update,
// coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destruction of what Destroy() marked, level load.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> _scene = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static string _pendingLevel;
        internal static AsyncOperation _pendingLevelOperation;
        private static bool _quitRequested;

        // True while the host builds a prefab: GameObjects made then are assets, outside the scene.
        public static bool CreatingAssets { get; private set; }

        public static bool QuitRequested
        {
            get { return _quitRequested; }
        }

        // The root GameObjects of the loaded scene, in creation order.
        public static List<GameObject> SceneRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in _scene)
            {
                if (go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        // A GameObject made as the scene or a prefab would make it: each serialized reference still null
        // gets a placeholder child (see PrefabWiring). A prefab is an asset: it runs nothing until cloned.
        public static GameObject Create(string name, bool asPrefab, params Type[] components)
        {
            return Create(name, asPrefab, null, true, components);
        }

        // The same under a parent (null: a root, at the local origin); when not active, it and its scripts
        // sleep until it is switched on, as in a scene saved with the object off.
        public static GameObject Create(string name, bool asPrefab, Transform parent, bool active, params Type[] components)
        {
            bool wasCreatingAssets = CreatingAssets;
            CreatingAssets = asPrefab;
            PrefabWiring.Enabled = true;
            try
            {
                GameObject go = new GameObject(name);
                go._activeSelf = active;
                if (parent != null)
                {
                    go.transform._parent = parent;
                    parent._children.Add(go.transform);
                }
                foreach (Type type in components)
                {
                    go.AddComponent(type);
                }
                return go;
            }
            finally
            {
                PrefabWiring.Enabled = false;
                CreatingAssets = wasCreatingAssets;
            }
        }

        // Runs one frame of 1/30 s of game time.
        public static void Frame()
        {
            Time._frameCount++;
            // Every frame advances game time by exactly Time.FrameDuration, whatever the host's
            // pace, whereas Unity's deltaTime follows the measured length of each frame.
            Time._deltaTime = Time.FrameDuration;
            Time._time += Time.FrameDuration;
            // Real time grows here by the same fixed step as game time, rather than by the wall
            // clock as in Unity.
            Time._realtime += Time.FrameDuration;

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (IsLive(mb) && mb._awoken && !mb._started && mb.enabled)
                {
                    mb._started = true;
                    IEnumerator routine = Messages.Invoke(mb, "Start", null) as IEnumerator;
                    if (routine != null)
                    {
                        StartCoroutine(mb, routine, "Start");
                    }
                }
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it once per elapsed
            // fixed time step, which can be several times or none in a frame.
            CallAll("FixedUpdate");
            Physics.CheckTriggers();
            CallAll("Update");
            ResumeCoroutines(false);
            CallAll("LateUpdate");
            // OnGUI is called once per frame with no event distinction, whereas Unity calls it at
            // least twice per frame (layout and repaint) and again for each input event.
            CallAll("OnGUI");
            GUI._pendingClick = null;
            Application.WritePendingScreenshot();
            ResumeCoroutines(true);
            DestroyQueued();
            LoadPendingLevel();
            Input.EndFrame();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !_quitRequested; i++)
            {
                Frame();
            }
        }

        // Empties the scene and sets time back to zero, without running any script: a new player.
        public static void Reset()
        {
            foreach (GameObject go in _scene.ToArray())
            {
                foreach (Component c in go._components)
                {
                    c._destroyed = true;
                }
                go._destroyed = true;
            }
            _scene.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            Object._allObjects.Clear();
            _pendingLevel = null;
            _pendingLevelOperation = null;
            Application._pendingScreenshot = null;
            _quitRequested = false;
            Application._loadedLevelName = "";
            Time._time = 0f;
            Time._realtime = 0f;
            Time._frameCount = 0;
            Physics._overlaps.Clear();
            Input.Reset();
        }

        // Host input: a mouse button (a finger) goes down, moves or goes up at screen pixels.
        public static void MouseDown(float x, float y, int button = 0)
        {
            Input._mousePosition = new Vector3(x, y, 0f);
            Input._button[button] = true;
            Input._buttonDown[button] = true;
        }

        public static void MouseMove(float x, float y)
        {
            Input._mousePosition = new Vector3(x, y, 0f);
        }

        public static void MouseUp(int button = 0)
        {
            Input._button[button] = false;
            Input._buttonUp[button] = true;
        }

        // Host: the application goes to the background (true) or comes back (false).
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (IsLive(mb))
                {
                    Messages.Call(mb, "OnApplicationPause", paused);
                }
            }
        }

        public static void KeyDown(KeyCode key)
        {
            Input._keysDown.Add(key);
        }

        // Host: the GUI.Button showing this text answers true at the next OnGUI.
        public static void ClickGuiButton(string text)
        {
            GUI._pendingClick = text;
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (IsLive(mb))
                {
                    Messages.Call(mb, "OnApplicationQuit", null);
                }
            }
            // Unlike Unity, quitting destroys nothing, so no OnDisable or OnDestroy follows
            // OnApplicationQuit; the flag only keeps Run from starting further frames.
            _quitRequested = true;
        }

        internal static void Register(GameObject go)
        {
            _scene.Add(go);
        }

        internal static GameObject[] SceneObjects()
        {
            return _scene.ToArray();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject go in _scene)
            {
                foreach (Component c in go._components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        all.Add(mb);
                    }
                }
            }
            return all;
        }

        private static bool IsLive(MonoBehaviour mb)
        {
            return !mb._destroyed && mb.gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb._started && mb.enabled && IsLive(mb) && Messages.Has(mb, message))
                {
                    Messages.Call(mb, message, null);
                }
            }
        }

        // A component added to an active object: Awake, then OnEnable if it is enabled.
        internal static void Activate(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Messages.Call(mb, "Awake", null);
            }
            if (mb.enabled && IsLive(mb) && !mb._onEnableCalled)
            {
                mb._onEnableCalled = true;
                Messages.Call(mb, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Messages.Call(mb, "OnDisable", null);
            }
        }

        // The object (or a parent) was activated or deactivated: wake, enable or disable its scripts.
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go._isAsset || go.activeInHierarchy == wasActive)
            {
                return;
            }
            List<Component> components = new List<Component>();
            go.CollectInChildren(typeof(MonoBehaviour), true, components);
            foreach (Component c in components)
            {
                MonoBehaviour mb = (MonoBehaviour)c;
                if (mb._destroyed)
                {
                    continue;
                }
                if (mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    StopCoroutines(mb, co => true);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour mb = behaviour as MonoBehaviour;
            if (mb == null || !mb._awoken || !IsLive(mb))
            {
                return;
            }
            if (mb.enabled)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb);
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        private static void DestroyQueued()
        {
            List<KeyValuePair<Object, float>> due = _destroyQueue.FindAll(p => p.Value <= Time.time);
            _destroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> pair in due)
            {
                DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<Component> components = new List<Component>();
                go.CollectInChildren(typeof(Component), true, components);
                foreach (Component c in components)
                {
                    if (c is MonoBehaviour)
                    {
                        Deactivate((MonoBehaviour)c);
                    }
                }
                foreach (Component c in components)
                {
                    DestroyComponent(c, false);
                }
                DestroyTree(go);
                if (go.transform._parent != null)
                {
                    go.transform._parent._children.Remove(go.transform);
                }
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component, true);
                return;
            }
            obj._destroyed = true;
            Object._allObjects.Remove(obj);
        }

        private static void DestroyComponent(Component c, bool alone)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Deactivate(mb);
                StopCoroutines(mb, co => true);
                if (mb._awoken && !mb._destroyed)
                {
                    Messages.Call(mb, "OnDestroy", null);
                }
            }
            if (alone)
            {
                c.gameObject._components.Remove(c);
            }
            c._destroyed = true;
            Object._allObjects.Remove(c);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform._children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go._destroyed = true;
            _scene.Remove(go);
            Object._allObjects.Remove(go);
        }

        private static void LoadPendingLevel()
        {
            if (_pendingLevel == null)
            {
                return;
            }
            string level = _pendingLevel;
            AsyncOperation operation = _pendingLevelOperation;
            _pendingLevel = null;
            _pendingLevelOperation = null;
            // Loading only tears down the old scene and records the level name: no objects of the
            // new level are created here and no OnLevelWasLoaded message is sent, unlike Unity.
            foreach (GameObject root in SceneRoots())
            {
                if (!KeptOnLoad(root))
                {
                    DestroyNow(root);
                }
            }
            Application._loadedLevelName = level;
            Debug.Log("[Player] Loaded level '" + level + "'");
            if (operation != null)
            {
                operation._isDone = true;
            }
        }

        private static bool KeptOnLoad(GameObject go)
        {
            if (go._dontDestroyOnLoad)
            {
                return true;
            }
            foreach (Transform child in go.transform._children)
            {
                if (KeptOnLoad(child.gameObject))
                {
                    return true;
                }
            }
            return false;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co._owner = owner;
            co._routine = routine;
            co._methodName = methodName;
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (co._owner == (object)owner && match(co))
                {
                    co._done = true;
                }
            }
        }

        // Runs the coroutine to its next yield and notes what it waits on.
        private static void Step(Coroutine co)
        {
            co._steppedOnFrame = Time.frameCount;
            bool more;
            try
            {
                more = co._routine.MoveNext();
            }
            catch (Exception e)
            {
                Messages.LogException(e);
                more = false;
            }
            if (!more)
            {
                co._done = true;
                return;
            }
            object current = co._routine.Current;
            co._waitingOn = current;
            if (current is WaitForSeconds)
            {
                co._resumeTime = Time.time + ((WaitForSeconds)current)._seconds;
            }
            else if (current is IEnumerator)
            {
                co._waitingOn = StartCoroutine(co._owner, (IEnumerator)current, null);
            }
        }

        private static bool IsReady(Coroutine co, bool endOfFrame)
        {
            object waitingOn = co._waitingOn;
            if (waitingOn is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || co._steppedOnFrame == Time.frameCount)
            {
                return false;
            }
            if (waitingOn is WaitForSeconds)
            {
                return Time.time >= co._resumeTime;
            }
            if (waitingOn is Coroutine)
            {
                return ((Coroutine)waitingOn)._done;
            }
            if (waitingOn is WWW)
            {
                return ((WWW)waitingOn).isDone;
            }
            if (waitingOn is AsyncOperation)
            {
                return ((AsyncOperation)waitingOn).isDone;
            }
            return true;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (!co._done && (co._owner._destroyed || !co._owner.gameObject.activeInHierarchy))
                {
                    co._done = true;
                }
                if (!co._done && IsReady(co, endOfFrame))
                {
                    Step(co);
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }
    }
}
