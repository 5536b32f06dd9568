// Stand-in for UnityEngine.SceneManagement: scenes are built by code the host registers (there are no scene
// files); loading one destroys the objects of the old scene (all but DontDestroyOnLoad) and runs the builder. The
// first load runs the [RuntimeInitializeOnLoadMethod] methods before and after it, by their load type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name => sceneName;
        public int buildIndex => index;
        /// <summary>
        /// Two scenes compare equal here whenever their names match, so any Scene made from a name
        /// equals the loaded scene of that name; Unity compares scene handles instead.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => a.sceneName != b.sceneName;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => sceneName?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        static readonly List<(string name, Action build)> buildScenes = new List<(string, Action)>();
        static readonly List<string> loaded = new List<string>();
        static readonly List<(string name, AsyncOperation op, LoadSceneMode mode)> pending = new List<(string, AsyncOperation, LoadSceneMode)>();
        static string active = "Untitled";
        static bool firstLoadDone;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The host registers each scene of the build, in build-index order, with the code that builds it.</summary>
        public static void Register(string name, Action build) => buildScenes.Add((name, build));
        internal static string ActiveSceneName => active;
        internal static bool IsLoaded(string n) => loaded.Contains(n) || n == DontDestroyOnLoadScene;

        static Scene Make(string n) => new Scene { sceneName = n, index = buildScenes.FindIndex(s => s.name == n) };
        public static Scene GetActiveScene() => Make(active);
        /// <summary>
        /// Unlike Unity, which returns an invalid Scene when no loaded scene has the name, this
        /// gives a Scene with that name whether or not it is loaded, with buildIndex -1 when the
        /// name was never registered.
        /// </summary>
        public static Scene GetSceneByName(string n) => Make(n);
        /// <summary>
        /// Any registered index gives its scene here even when that scene is not loaded, where
        /// Unity gives a valid Scene only for a loaded one; an index out of range gives default,
        /// whose name is null.
        /// </summary>
        public static Scene GetSceneByBuildIndex(int i) => i >= 0 && i < buildScenes.Count ? Make(buildScenes[i].name) : default;

        static string NameOf(int index)
        {
            if (index < 0 || index >= buildScenes.Count) throw new ArgumentException($"Scene with build index {index} couldn't be loaded because it is not in the build settings.");
            return buildScenes[index].name;
        }
        static string NameOf(string nameOrPath)
        {
            var n = System.IO.Path.GetFileNameWithoutExtension(nameOrPath);
            if (!buildScenes.Any(s => s.name == n)) throw new ArgumentException($"Scene '{nameOrPath}' couldn't be loaded because it has not been added to the build settings.");
            return n;
        }

        public static void LoadScene(int index) => Queue(NameOf(index), LoadSceneMode.Single);
        public static void LoadScene(string name) => Queue(NameOf(name), LoadSceneMode.Single);
        public static void LoadScene(int index, LoadSceneMode mode) => Queue(NameOf(index), mode);
        public static void LoadScene(string name, LoadSceneMode mode) => Queue(NameOf(name), mode);
        public static AsyncOperation LoadSceneAsync(int index) => Queue(NameOf(index), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name) => Queue(NameOf(name), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode) => Queue(NameOf(index), mode);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => Queue(NameOf(name), mode);

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation { progress = 0f };
            pending.Add((name, op, mode));
            return op;
        }

        /// <summary>Loads now (the host's first scene; tests).</summary>
        public static void LoadNow(string name) => Load(name, LoadSceneMode.Single);

        internal static void ProcessLoads()
        {
            foreach (var p in pending.ToList())
            {
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                Load(p.name, p.mode);
                p.op.Complete();
            }
        }

        static void Unload(string name)
        {
            foreach (var r in EngineLoop.Roots().Where(r => r.sceneName == name).ToList()) EngineLoop.DestroyNow(r);
            loaded.Remove(name);
            sceneUnloaded?.Invoke(Make(name));
        }

        static void Load(string name, LoadSceneMode mode)
        {
            bool first = !firstLoadDone;
            firstLoadDone = true;
            if (first) EngineLoop.RunInitializeOnLoadMethods(false);
            if (mode == LoadSceneMode.Single)
                foreach (var n in loaded.ToList()) Unload(n);
            var old = Make(active);
            if (mode == LoadSceneMode.Single) active = name;
            loaded.Add(name);
            var before = new HashSet<GameObject>(EngineLoop.Roots());
            string keep = active;
            active = name;
            using (EngineLoop.SuspendActivation())
                buildScenes.First(s => s.name == name).build();
            active = mode == LoadSceneMode.Single ? name : keep;
            foreach (var r in EngineLoop.Roots().Where(r => !before.Contains(r)).ToList()) EngineLoop.ActivateTree(r);
            Time.LevelLoaded();
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, Make(name));
            sceneLoaded?.Invoke(Make(name), mode);
            if (first) EngineLoop.RunInitializeOnLoadMethods(true);
        }

        internal static void ResetState() { loaded.Clear(); pending.Clear(); active = "Untitled"; firstLoadDone = false; }
        /// <summary>Forgets the registered scenes (tests register their own).</summary>
        public static void ClearRegistrations() => buildScenes.Clear();
    }
}
