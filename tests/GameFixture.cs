// Test helpers: every test starts the game through the host's own scene code, on a fresh engine and data folder.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;
        protected GameHost Host;

        protected GameTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "jdexe-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            Debug.Sink = (type, message) => { };
        }

        /// <summary>Starts the game at a scene (the boot scene by default).</summary>
        protected void Start(string scene = null) => Host = GameHost.Start(scene);

        protected string Run(string commands)
        {
            var output = new StringWriter();
            foreach (var line in commands.Split('\n')) Host.Execute(line, output);
            return output.ToString();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
