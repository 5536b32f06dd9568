// The host's side of the player: starts the engine over the game's scenes, and carries out the typed commands
// (screen, click, rightclick, hover, drag, type, key, wait, pick, quit, …) that a person or a test gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public sealed class GameHost
    {
        bool quit;
        /// <summary>Set by the quit command or when the game calls Application.Quit().</summary>
        public bool Quit => quit || Application.QuitRequested;
        readonly Dictionary<string, Action<string[], TextWriter>> commands = new Dictionary<string, Action<string[], TextWriter>>();

        /// <summary>The folder holding src/, stubs/ and host/ (found upwards from the program).</summary>
        public static string RepoRoot
        {
            get
            {
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) return d.FullName;
                return Directory.GetCurrentDirectory();
            }
        }

        /// <summary>Builds the scenes and loads the first (the boot scene unless another scene is named).</summary>
        public static GameHost Start(string scene = null)
        {
            EngineLoop.Init();
            Resources.Roots = Directory.GetDirectories(Path.Combine(RepoRoot, "src"), "Resources", SearchOption.AllDirectories).ToList();
            SceneManager.ClearRegistrations();
            Scenes.Register();
            var host = new GameHost();
            SceneManager.LoadNow(scene ?? SceneManager.GetSceneByBuildIndex(0).name);
            return host;
        }

        GameHost()
        {
            commands["screen"] = (a, o) => ScreenText.Print(o);
            commands["wait"] = (a, o) => EngineLoop.Run(float.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture));
            commands["click"] = (a, o) => UnityEngine.EventSystems.PointerInput.Click(Find(a[0]));
            commands["hover"] = (a, o) => UnityEngine.EventSystems.PointerInput.Hover(Find(a[0]));
            commands["type"] = (a, o) => UnityEngine.EventSystems.PointerInput.TypeText(Find(a[0]), a.Length > 1 ? string.Join(" ", a.Skip(1)) : "");
            commands["key"] = (a, o) => PressKey(a[0]);
            commands["choose"] = (a, o) => UnityEngine.EventSystems.PointerInput.Choose(Find(a[0]), string.Join(" ", a.Skip(1)));
            commands["rightclick"] = (a, o) => UnityEngine.EventSystems.PointerInput.Click(Find(a[0]), UnityEngine.EventSystems.PointerEventData.InputButton.Right);
            commands["drag"] = (a, o) => UnityEngine.EventSystems.PointerInput.Drag(Find(a[0]), new Vector2(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture)));
            commands["slide"] = (a, o) => UnityEngine.EventSystems.PointerInput.Slide(Find(a[0]), float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
            commands["pick"] = (a, o) => SFB.FileDialogAnswers.Queue(string.Join(" ", a));
            commands["chat"] = (a, o) => Chat.Send(a);
            // Stand-in devices (host/Phone.cs): phone controller apps over DarkRift, Joy-Cons.
            commands["phone"] = devices.PhoneCommand;
            commands["joycon"] = devices.JoyconCommand;
            commands["mouse"] = (a, o) => MoveMouse(a.Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).Append(0).ToArray());
            commands["quit"] = (a, o) => quit = true;
        }

        readonly Devices devices = new Devices();

        /// <summary>Carries out one typed command line; a step of the loop follows input commands so they take effect.</summary>
        public void Execute(string line, TextWriter output)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            if (!commands.TryGetValue(parts[0], out var command)) { output.WriteLine("unknown command: " + parts[0]); return; }
            devices.Output = output;
            command(parts.Skip(1).ToArray(), output);
            if (parts[0] != "screen" && parts[0] != "wait" && parts[0] != "quit") EngineLoop.Step();
        }

        public void Shutdown()
        {
            EngineLoop.Quit();
        }

        /// <summary>The first active object of that name or path (path: names joined by '/', matched at the end);
        /// "NAME#N" is the Nth of them (clones share their name).</summary>
        public static GameObject Find(string nameOrPath)
        {
            int hash = nameOrPath.LastIndexOf('#'), nth = 1;
            if (hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out nth)) nameOrPath = nameOrPath.Substring(0, hash);
            else nth = 1;
            foreach (var go in EngineLoop.AllObjects(false))
                if ((go.name == nameOrPath || ScreenText.PathOf(go).EndsWith("/" + nameOrPath) || ScreenText.PathOf(go) == nameOrPath) && --nth == 0) return go;
            throw new ArgumentException("no active object named " + nameOrPath);
        }

        /// <summary>mouse DX DY [SECONDS]: moves the mouse by that many pixels, back and forth each frame for that long (a player
        /// dancing with the mouse in hand), once if no time is given.</summary>
        static void MoveMouse(float[] n)
        {
            for (int i = 0; i == 0 || i * EngineLoop.FixedStep < n[2]; i++)
            {
                Input.SimulateMouseMove(new Vector2(n[0], n[1]) * (i % 2 == 0 ? 1 : -1));
                EngineLoop.Step();
            }
        }

        static void PressKey(string name)
        {
            UnityEngine.InputSystem.InputAction.Trigger(name);
            if (Enum.TryParse<KeyCode>(name, true, out var key)) Input.SimulateKeyPress(key);
            else if (name.Equals("Enter", StringComparison.OrdinalIgnoreCase)) Input.SimulateKeyPress(KeyCode.Return);
        }
    }
}
