// Stand-in for DarkRift 2's XmlUnityServer (DarkRift.Server.Unity): the MonoBehaviour that hosts a DarkRiftServer in a
// scene. It listens on 127.0.0.1:Port, Port defaulting to the GAME_DARKRIFT_PORT setting (4296); 0 takes a free port,
// readable from Port after Create().
using System;
using System.Net.Sockets;
using UnityEngine;

namespace DarkRift.Server.Unity
{
    public class XmlUnityServer : MonoBehaviour
    {
        [SerializeField]
        private bool createOnEnable = true;
        private int port = DefaultPort;

        public DarkRiftServer Server { get; private set; }
        public bool CreateOnEnable { get => createOnEnable; set => createOnEnable = value; }

        /// <summary>The listening port; setting it while the server exists moves the listener (clients and subscriptions stay).</summary>
        public int Port
        {
            get => port;
            set
            {
                port = value;
                if (Server == null || Server.Disposed) return;
                Server.Listen(value);
                port = Server.Port;
            }
        }

        static int DefaultPort => int.TryParse(Environment.GetEnvironmentVariable("GAME_DARKRIFT_PORT"), out var p) ? p : 4296;

        public void Create()
        {
            if (Server != null && !Server.Disposed) throw new InvalidOperationException("The server has already been created! (Is CreateOnEnable enabled?)");
            Server = new DarkRiftServer();
            try
            {
                Server.Listen(port);
                port = Server.Port;
                Debug.Log($"Server mounted, listening on port {port}.");
            }
            catch (SocketException ex)
            {
                Debug.LogError($"DarkRift could not listen on 127.0.0.1:{port}: {ex.Message}");
            }
        }

        public void Close() => Server?.Dispose();

        private void OnEnable()
        {
            if (createOnEnable && (Server == null || Server.Disposed)) Create();
        }

        private void OnDestroy() => Close();

        private void OnApplicationQuit() => Close();
    }
}
