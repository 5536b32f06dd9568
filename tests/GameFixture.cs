// Test helpers: every test starts the game through the host's own scene code, on a fresh engine, a fresh data
// folder and fresh game statics; tests that need the servers start the stand-ins in-process on free ports.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a new data folder, cleared server variables, a reset engine loop and tweens,
    /// and game statics as a new process has them. Environment variables and statics are
    /// process-wide, so the assembly attribute above turns off parallel tests.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;
        protected GameHost Host;
        protected Servers.MongoServer Mongo;
        protected Servers.GameHttpServer Http;

        protected GameTest()
        {
            // A new folder per test means files from earlier tests are never seen.
            DataPath = Path.Combine(Path.GetTempPath(), "jdexe-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("GAME_URL_MAP", null);
            Environment.SetEnvironmentVariable("GAME_MONGODB_URI", null);
            Environment.SetEnvironmentVariable("GAME_DARKRIFT_PORT", "0");
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            ResetGameStatics();
            Debug.Sink = (type, message) => { };
        }

        /// <summary>Every static of the game's code back to its initial value, as in a fresh process.</summary>
        static void ResetGameStatics()
        {
            // Open generic types are skipped because their statics cannot be set, and their
            // initializers cannot be called, without type arguments.
            foreach (var type in typeof(StateDataController).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            {
                // Constants are skipped. Readonly statics are not written here; rerunning the type
                // initializer below assigns them again. Value types get their zero value and
                // references get null.
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                // A type with no static initializer keeps the defaults just written.
                if (type.TypeInitializer == null) continue;
                // Reflection will not run a type initializer twice; a call from emitted code does.
                var rerun = new System.Reflection.Emit.DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                // The body only calls the type's static constructor and returns. The module and
                // the skip-visibility flag let it reach a private initializer.
                var il = rerun.GetILGenerator();
                il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
                il.Emit(System.Reflection.Emit.OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }

        /// <summary>Starts the MongoDB and HTTP stand-ins on free ports and points the game at them.</summary>
        protected void StartServers()
        {
            // Port 0 asks for a free port; the server chosen is read back through UrlMap and
            // ConnectionString.
            Mongo = new Servers.MongoServer(0).Start();
            Http = new Servers.GameHttpServer(Path.Combine(DataPath, "server"), Mongo.Users, 0).Start();
            // The URL map and connection string carry the ports picked above.
            Environment.SetEnvironmentVariable("GAME_URL_MAP", Http.UrlMap);
            Environment.SetEnvironmentVariable("GAME_MONGODB_URI", Mongo.ConnectionString);
        }

        /// <summary>Starts the game at a scene (the boot scene by default).</summary>
        protected void Start(string scene = null) => Host = GameHost.Start(scene);

        /// <summary>Dancer cards saved by an earlier run of the game.</summary>
        protected void SaveProfiles(params (string id, string name, string avatar)[] profiles)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "Profiles"));
            // For example, id "profile1" becomes Profiles/profile1.json.
            foreach (var (id, name, avatar) in profiles)
                File.WriteAllText(Path.Combine(DataPath, "Profiles", id + ".json"), $"{{\"playerName\":\"{name}\",\"avatarName\":\"{avatar}\",\"color\":\"golden\"}}");
        }

        /// <summary>The menu scene at the main menu, the installed songs loaded, the devices joined and the PC's player
        /// back on profile1 (the first player to join becomes the selected profile).</summary>
        protected void AtMainMenu(string devices)
        {
            Start("GameMenu");
            Run("wait 1");
            // The wait above lets the scene start before songs are reloaded and the menu is
            // opened.
            MenuEvents.current.ReloadSongs();
            MenuEvents.current.DoGoMenu("main-menu", "");
            Run(devices + "\nwait 1");
            // This runs after the devices join, because the first device to join changes the
            // selected profile.
            DataPersistanceManager.instance.ChangeSelectedProfileId("profile1");
        }

        /// <summary>A component on an inactive object, its references filled, as a prefab not yet shown.</summary>
        protected static T Hidden<T>() where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            // The object is deactivated before AddComponent, so the component's Awake and OnEnable
            // wait until its references are filled.
            go.SetActive(false);
            var component = go.AddComponent<T>();
            SceneBuilder.Fill(component, 0);
            return component;
        }

        /// <summary>
        /// Each line is sent to the host as one command, and the output of all of them is returned
        /// as one string.
        /// </summary>
        protected string Run(string commands)
        {
            var output = new StringWriter();
            foreach (var line in commands.Split('\n')) Host.Execute(line, output);
            return output.ToString();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            Http?.Dispose();
            Mongo?.Dispose();
            // An IOException leaves the folder behind rather than failing the test; the next test
            // uses a new folder anyway.
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
