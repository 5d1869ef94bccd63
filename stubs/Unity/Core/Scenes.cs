// Stand-in for UnityEngine.SceneManagement and UnityEngine.Events (Unity engine): scenes are built by what the
// host registered for each name (SceneManager.RegisterScene); loads run at the end of the frame that asks for them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Handlers added after Complete has run are never called in this stub, whereas Unity calls
        /// a handler at once if it is registered after the operation has already finished.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.Data Data => SceneManager.scenes.TryGetValue(handle, out var d) ? d : null;
        public string name => Data?.name;
        /// <summary>
        /// The path is always built under Assets/Scenes from the scene name in this stub, whereas
        /// Unity reports the scene's real asset path.
        /// </summary>
        public string path => Data == null || Data.buildIndex < 0 ? "" : "Assets/Scenes/" + Data.name + ".unity";
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Lifecycle.SceneRoots(handle).ToArray();
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal class Data { public string name; public int buildIndex; public bool loaded; }
        internal static readonly Dictionary<int, Data> scenes = new Dictionary<int, Data>();
        static readonly List<int> loaded = new List<int>();
        static readonly List<Action> pending = new List<Action>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        internal const int DontDestroyHandle = 1;
        static int active, building, nextHandle;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => ResetState();

        internal static int CreationHandle => building != 0 ? building : active;

        /// <summary>Host: what LoadScene(name) builds (objects created by build go into the loading scene).</summary>
        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
        }

        public static Scene GetActiveScene() => new Scene(active);
        /// <summary>
        /// Only an exact match on a loaded scene's name is found in this stub, whereas Unity also
        /// accepts a scene path here.
        /// </summary>
        public static Scene GetSceneByName(string name) { foreach (var h in loaded) if (scenes[h].name == name) return new Scene(h); return default; }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == DontDestroyHandle) return false;
            active = scene.handle;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, new LoadSceneParameters(LoadSceneMode.Single));
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName, new LoadSceneParameters(mode));
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            if (!builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return default;
            }
            int h = ++nextHandle;
            scenes[h] = new Data { name = sceneName, buildIndex = buildOrder.IndexOf(sceneName) };
            var mode = parameters.loadSceneMode;
            Run(() =>
            {
                if (mode == LoadSceneMode.Single) foreach (var old in loaded.ToArray()) Unload(old);
                loaded.Add(h);
                if (mode == LoadSceneMode.Single) { active = h; Time.timeSinceLevelLoad = 0f; }
                building = h;
                try { Lifecycle.Deferred(build); }
                finally { building = 0; }
                scenes[h].loaded = true;
                sceneLoaded?.Invoke(new Scene(h), mode);
            });
            return new Scene(h);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || loaded.Count <= 1)
            {
                Debug.LogError(scene.isLoaded ? "Unloading the last loaded scene is not supported." : "Scene to unload is invalid.");
                return null;
            }
            var op = new AsyncOperation();
            Run(() => { Unload(scene.handle); op.Complete(); });
            return op;
        }

        static void Unload(int h)
        {
            if (!loaded.Remove(h)) return;
            foreach (var root in Lifecycle.SceneRoots(h)) Lifecycle.DestroyNow(root);
            scenes.Remove(h);
            if (active == h) active = loaded.Count > 0 ? loaded[0] : 0;
        }

        /// <summary>
        /// Outside a frame the load or unload runs at once in this stub, whereas Unity always
        /// defers LoadScene until the next frame.
        /// </summary>
        static void Run(Action a) { if (Host.inFrame) pending.Add(a); else a(); }

        internal static void RunPending()
        {
            while (pending.Count > 0)
            {
                var a = pending[0];
                pending.RemoveAt(0);
                a();
            }
        }

        internal static void ResetState()
        {
            scenes.Clear(); loaded.Clear(); pending.Clear();
            sceneLoaded = null;
            scenes[DontDestroyHandle] = new Data { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            scenes[2] = new Data { name = "", buildIndex = -1, loaded = true };
            loaded.Add(2);
            active = nextHandle = 2;
            building = 0;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners are kept as delegates; Instantiate re-points those whose target lies in the copied hierarchy.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) => calls.Add(d);
        protected Delegate[] Calls => calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (UnityAction d in Calls) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Calls) d(arg0); }
    }
}
