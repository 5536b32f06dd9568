// Stand-in for DarkRift 2's UnityClient (DarkRift.Client.Unity): the MonoBehaviour owning a DarkRiftClient in a scene.
using System;
using System.Net;
using UnityEngine;

namespace DarkRift.Client.Unity
{
    /// <summary>
    /// Connects only when Connect is called, whereas DarkRift's UnityClient can also connect on
    /// Start to the address set in its Inspector.
    /// </summary>
    public class UnityClient : MonoBehaviour
    {
        public DarkRiftClient Client { get; } = new DarkRiftClient();
        public ushort ID => Client.ID;
        public ConnectionState ConnectionState => Client.ConnectionState;

        public event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add => Client.MessageReceived += value;
            remove => Client.MessageReceived -= value;
        }

        public event EventHandler<DisconnectedEventArgs> Disconnected
        {
            add => Client.Disconnected += value;
            remove => Client.Disconnected -= value;
        }

        public void Connect(IPAddress ip, int port, bool noDelay) => Client.Connect(ip, port, noDelay);
        public bool SendMessage(Message message, SendMode sendMode) => Client.SendMessage(message, sendMode);
        public void Close() => Client.Disconnect();

        private void OnDestroy() => Close();

        private void OnApplicationQuit() => Close();
    }
}
