// Stand-in for the Unity engine: the host-driven frame loop, scenes, prefabs, posted callbacks and the log.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Host side of the stand-in. One scene at a time (plus the DontDestroyOnLoad objects); the host
    /// registers scene and prefab builders and drives frames. Each frame: async scene activation, Start,
    /// FixedUpdate, Update, coroutines, Invoke timers, LateUpdate, posted callbacks (waiting while HTTP
    /// requests are pending), end-of-frame coroutines, destructions, then a scene switch asked by LoadScene.
    /// </summary>
    public static partial class Engine
    {
        internal sealed class SceneData
        {
            public readonly string Name;
            public readonly List<GameObject> Roots = new List<GameObject>();

            public SceneData(string name)
            {
                Name = name;
            }
        }

        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        private static readonly Queue<Action> posted = new Queue<Action>();
        private static readonly object gate = new object();
        private static SceneData activeScene = new SceneData(string.Empty);
        private static SceneData keptScene = new SceneData("DontDestroyOnLoad");
        private static int pending;
        private static int detached;
        private static int suspended;
        private static bool inFrame;
        private static string sceneToLoad;
        internal static int frameCount;

        /// <summary>Every Debug.Log / LogWarning ("Warning: ...") / LogError ("Error: ...") line.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>Also print log lines to the console.</summary>
        public static bool Echo { get; set; }

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Value of Debug.isDebugBuild (default true).</summary>
        public static bool DebugBuild { get; set; } = true;

        internal static string ActiveSceneName
        {
            get { return activeScene.Name; }
        }

        /// <summary>Scene that a new GameObject joins: none while a prefab is built or a copy is made.</summary>
        internal static SceneData NewObjectScene
        {
            get { return detached > 0 ? null : activeScene; }
        }

        /// <summary>Counts Reset calls, so replies to requests sent before a Reset can be told apart.</summary>
        public static int Generation { get; private set; }

        public static void Reset()
        {
            Generation++;
            inFrame = false;
            foreach (var root in AllRoots())
                DestroyNow(root);
            foreach (var prefab in prefabs.Values)
                DestroyNow(prefab);
            sceneBuilders.Clear();
            prefabBuilders.Clear();
            prefabs.Clear();
            asyncLoads.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            lock (gate)
            {
                posted.Clear();
                pending = 0;
            }
            activeScene = new SceneData(string.Empty);
            keptScene = new SceneData("DontDestroyOnLoad");
            sceneToLoad = null;
            detached = 0;
            suspended = 0;
            frameCount = 0;
            Time.Reset();
            Application.targetFrameRate = -1;
            Screen.Reset();
            Resources.Clear();
            QuitRequested = false;
            DebugBuild = true;
            PlayerPrefs.DeleteAll();
            AndroidDevice.Reset();
            lock (Log)
                Log.Clear();
        }

        /// <summary>SceneManager.LoadScene(name) runs build in the new, empty active scene.</summary>
        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders[name] = build;
        }

        /// <summary>Resources.Load(path) builds the prefab once (outside any scene, no lifecycle) and returns it.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabBuilders[path] = build;
            prefabs.Remove(path);
        }

        public static void Run(int frames)
        {
            for (var i = 0; i < frames; i++)
                Frame();
        }

        /// <summary>Runs frames until condition holds (checked before each frame); false when maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 20000)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Thread-safe: a runs on the frame loop, in the next frame.</summary>
        public static void Post(Action a)
        {
            lock (gate)
            {
                posted.Enqueue(a);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Thread-safe count of outstanding requests: while above zero a frame waits for a Post.</summary>
        public static void BeginPending()
        {
            lock (gate)
                pending++;
        }

        public static void EndPending()
        {
            lock (gate)
            {
                if (pending > 0)
                    pending--;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Sends OnApplicationFocus(focus) to every active MonoBehaviour.</summary>
        public static void ApplicationFocus(bool focus)
        {
            foreach (var b in LiveBehaviours())
                if (!b.destroyed)
                    Deliver(b, "OnApplicationFocus", focus, true);
        }

        public static void Frame()
        {
            if (inFrame)
                throw new InvalidOperationException("Engine.Frame is not re-entrant");
            inFrame = true;
            try
            {
                frameCount++;
                Time.Advance();
                foreach (var op in asyncLoads.ToArray())
                {
                    if (op.progress < 0.9f)
                        op.progress = 0.9f;
                    else if (op.allowSceneActivation)
                    {
                        asyncLoads.Remove(op);
                        LoadNow(op.sceneName);
                        op.progress = 1f;
                        op.isDone = true;
                    }
                }
                var behaviours = LiveBehaviours();
                foreach (var b in behaviours)
                {
                    if (!b.destroyed && b.enabledState && !b.started)
                    {
                        b.started = true;
                        CallMessage(b, "Start");
                    }
                }
                CallAll(behaviours, "FixedUpdate");
                CallAll(behaviours, "Update");
                StepCoroutines(false);
                RunInvokes();
                CallAll(behaviours, "LateUpdate");
                RunPosted();
                StepCoroutines(true);
                RunDestroys();
            }
            finally
            {
                inFrame = false;
            }
            if (sceneToLoad != null)
            {
                var name = sceneToLoad;
                sceneToLoad = null;
                LoadNow(name);
            }
        }

        private static void CallAll(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var b in behaviours)
                if (!b.destroyed && b.enabledState && b.started)
                    CallMessage(b, message);
        }

        private static void RunPosted()
        {
            Action[] batch;
            lock (gate)
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (posted.Count == 0 && pending > 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        Write("Warning: no reply for a pending request after 30 s");
                        break;
                    }
                    Monitor.Wait(gate, left);
                }
                batch = posted.ToArray();
                posted.Clear();
            }
            foreach (var a in batch)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Write(string line)
        {
            lock (Log)
                Log.Add(line);
            if (Echo)
                Console.WriteLine(line);
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            if (inFrame)
                sceneToLoad = name;
            else
                LoadNow(name);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation { sceneName = name, isDone = false };
            asyncLoads.Add(op);
            return op;
        }

        /// <summary>Destroys the roots of the active scene, makes a new one and runs its builder; Awake/OnEnable
        /// run after the builder has made every object, as when Unity loads a scene.</summary>
        private static void LoadNow(string name)
        {
            foreach (var root in activeScene.Roots.ToArray())
                DestroyNow(root);
            activeScene = new SceneData(name);
            // Unity logs an error for a scene that cannot be loaded and keeps the current scene,
            // but here the old roots are already destroyed, so the result is an empty scene that
            // takes this name.
            if (!sceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogWarning("Scene '" + name + "' has no builder: loaded empty");
                return;
            }
            suspended++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                suspended--;
            }
            foreach (var root in AllRoots())
                SyncTree(root);
        }

        internal static GameObject GetPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out var prefab) && !prefab.destroyed)
                return prefab;
            if (!prefabBuilders.TryGetValue(path, out var build))
                return null;
            detached++;
            try
            {
                prefab = build();
            }
            finally
            {
                detached--;
            }
            prefabs[path] = prefab;
            return prefab;
        }

        internal static SceneData SceneOf(GameObject go)
        {
            var t = go.transform;
            while (!(t.parentT is null))
                t = t.parentT;
            return t.owner.home;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null || go.destroyed)
                return;
            if (!(go.transform.parentT is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.home is null)
                return;
            go.home.Roots.Remove(go);
            go.home = keptScene;
            keptScene.Roots.Add(go);
        }

        private static List<GameObject> AllRoots()
        {
            var roots = new List<GameObject>(activeScene.Roots);
            roots.AddRange(keptScene.Roots);
            return roots;
        }

        /// <summary>Active objects of the loaded scenes, depth first (roots only when rootsOnly).</summary>
        internal static List<GameObject> LiveObjects(bool rootsOnly)
        {
            var found = new List<GameObject>();
            foreach (var root in AllRoots())
                AddLive(root, rootsOnly, found);
            return found;
        }

        private static void AddLive(GameObject go, bool rootsOnly, List<GameObject> found)
        {
            if (!go.active || go.destroyed)
                return;
            found.Add(go);
            if (!rootsOnly)
                foreach (var child in go.transform.children)
                    AddLive(child.owner, false, found);
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var found = new List<MonoBehaviour>();
            foreach (var go in LiveObjects(false))
                foreach (var c in go.components)
                    if (c is MonoBehaviour b)
                        found.Add(b);
            return found;
        }

        internal static Object FindObject(Type type)
        {
            foreach (var go in LiveObjects(false))
            {
                if (type.IsInstanceOfType(go))
                    return go;
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        return c;
            }
            return null;
        }
    }
}
