// Stand-in for the engine's player loop: the entry points a host (console program or test) drives the game with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static string pendingScene;

        public static event Action onReset;

        // One frame: scene load, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, Destroy.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            // A load asked for outside a frame (by the host) ends that frame first, as in Unity.
            if (pendingScene != null) { Resume(true); LoadPendingScene(); }
            Action[] actions = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action a in actions) a();
            foreach (MonoBehaviour mb in pendingStart.ToArray())
            {
                pendingStart.Remove(mb);
                mb.startQueued = false;
                if (mb.destroyed || !mb.enabledState || mb.started) continue;
                mb.started = true;
                Send(mb, "Start", Array.Empty<object>());
            }
            // No FixedUpdate or OnGUI message is sent anywhere in this frame, unlike Unity's
            // player loop, which calls both.
            CallAll("Update");
            Resume(false);
            CallAll("LateUpdate");
            Resume(true);
            for (int i = 0; i < destroyQueue.Count;)
            {
                if (destroyQueue[i].Value > Time.time) { i++; continue; }
                Object o = destroyQueue[i].Key;
                destroyQueue.RemoveAt(i);
                o.DestroyNow();
            }
            Input.released.Clear();
        }

        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }
        public static void RegisterResource(string name, Object asset) { resources[name] = asset; }

        // The object and its hierarchy become an asset: no messages, not found by searches, copied by Instantiate.
        public static void MarkPrefab(GameObject go)
        {
            go.asset = true;
            Refresh(go);
        }

        public static void PressKeyUp(KeyCode key) { Input.pending.Add(key); }

        // Sends a message by name to every script of every active scene object.
        public static void SendToAll(string message, params object[] args)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.IsLive)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && !mb.destroyed) Send(mb, message, args);
        }

        // Every live scene object, active or not (no prefabs).
        public static GameObject[] AllObjects()
        {
            return objects.FindAll(go => !go.destroyed && !go.IsAsset).ToArray();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
            objects.Clear();
            scripts.Clear();
            pendingStart.Clear();
            routines.Clear();
            destroyQueue.Clear();
            nextFrame.Clear();
            resources.Clear();
            pendingScene = null;
            Input.pending.Clear();
            Input.released.Clear();
            Time.Reset();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.targetFrameRate = -1;
            onReset?.Invoke();
        }

        // For other stand-ins: runs an action at the start of the next frame (asynchronous callbacks).
        internal static void RunNextFrame(Action action) { nextFrame.Add(action); }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static GameObject[] SceneObjects() { return objects.ToArray(); }
        internal static void ScheduleDestroy(Object obj, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

        internal static void RequestLoad(string name)
        {
            if (scenes.ContainsKey(name)) pendingScene = name;
            else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
        }

        private static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.persistent && !go.asset) go.DestroyNow();
            scenes[name]();
        }

        // Brings the scripts of a hierarchy in line with its state: Awake, OnEnable, OnDisable, stopped coroutines.
        internal static void Refresh(GameObject root)
        {
            foreach (GameObject go in root.Tree(true))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
        }

        internal static void Sync(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            GameObject go = mb.gameObject;
            if (!mb.awoken && !mb.dying && go.IsLive)
            {
                mb.awoken = true;
                Send(mb, "Awake", Array.Empty<object>());
            }
            bool live = go.IsLive && !mb.dying && !mb.destroyed;
            if (live && mb.enabledFlag && !mb.enabledState)
            {
                mb.enabledState = true;
                if (!mb.started && !mb.startQueued)
                {
                    mb.startQueued = true;
                    pendingStart.Add(mb);
                }
                Send(mb, "OnEnable", Array.Empty<object>());
            }
            else if (!(live && mb.enabledFlag) && mb.enabledState)
            {
                mb.enabledState = false;
                Send(mb, "OnDisable", Array.Empty<object>());
            }
            if (!live) mb.StopAllCoroutines();
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in scripts.ToArray())
                if (mb.enabledState && mb.started && !mb.destroyed) Send(mb, message, Array.Empty<object>());
        }

        // Calls the most-derived method of that name (any access level, inherited too), as Unity does.
        internal static bool Send(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            MethodInfo noArgs = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == argCount) { found = m; break; }
                    if (n == 0 && noArgs == null) noArgs = m;
                }
            return methods[(type, name, argCount)] = found ?? noArgs;
        }

        internal static void StartRoutine(Coroutine c)
        {
            routines.Add(c);
            Step(c);
        }

        // Runs a coroutine to its next yield and records what it waits for.
        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                c.steppedFrame = Time.frameCount;
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.done) return;
                if (!more)
                {
                    c.Stop();
                    foreach (Coroutine waiter in c.waiters) Step(waiter);
                    return;
                }
                object y = c.waitingFor = c.routine.Current;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                if (y is IEnumerator nested) y = c.waitingFor = c.owner.StartCoroutine(nested);
                if (!(y is Coroutine child)) return;
                if (!child.done)
                {
                    child.waiters.Add(c);
                    return;
                }
            }
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done || (c.waitingFor is WaitForEndOfFrame) != endOfFrame || c.waitingFor is Coroutine) continue;
                if (!endOfFrame && (c.steppedFrame == Time.frameCount || (c.waitingFor is WaitForSeconds && Time.time < c.resumeAt))) continue;
                Step(c);
            }
            routines.RemoveAll(c => c.done);
        }
    }
}
