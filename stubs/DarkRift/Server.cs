// Stand-in for the DarkRift 2 server (DarkRift.Server.dll): DarkRiftServer, its ClientManager and the connected clients.
// It listens on 127.0.0.1; client connects, disconnects and messages are raised on the player loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DarkRift.Server
{
    public interface IClient
    {
        ushort ID { get; }
        ConnectionState ConnectionState { get; }
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        bool SendMessage(Message message, SendMode sendMode);
    }

    public interface IClientManager
    {
        event EventHandler<ClientConnectedEventArgs> ClientConnected;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        int Count { get; }
        IClient[] GetAllClients();
    }

    public class ClientConnectedEventArgs : EventArgs
    {
        public IClient Client { get; }
        internal ClientConnectedEventArgs(IClient client) { Client = client; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public IClient Client { get; }
        public bool LocalDisconnect { get; }
        internal ClientDisconnectedEventArgs(IClient client, bool localDisconnect) { Client = client; LocalDisconnect = localDisconnect; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        readonly byte[] data;
        public IClient Client { get; }
        public ushort Tag { get; }
        internal MessageReceivedEventArgs(IClient client, ushort tag, byte[] data) { Client = client; Tag = tag; this.data = data; }
        /// <summary>A new message over the received bytes (each handler may take and dispose its own).</summary>
        public Message GetMessage() => new Message(Tag, data);
    }

    public sealed class DarkRiftServer : IDisposable
    {
        readonly ClientManager clients = new ClientManager();
        TcpListener listener;

        internal DarkRiftServer() { Loop.Ensure(); }

        public IClientManager ClientManager => clients;
        internal int Port => listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port;
        internal bool Disposed { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port), replacing an earlier listener; connected clients stay.</summary>
        internal void Listen(int port)
        {
            listener?.Stop();
            listener = null;
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listener = l;
            new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "DarkRift listener " + Port }.Start();
        }

        void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); }
                catch (Exception) { return; }   // the listener stopped
                try { clients.Accept(tcp); }
                catch (Exception) { tcp.Dispose(); }   // gone before it could be set up
            }
        }

        /// <summary>Stops listening and drops every client (their disconnects are raised on the loop).</summary>
        public void Dispose()
        {
            Disposed = true;
            listener?.Stop();
            listener = null;
            clients.DropAll();
        }
    }

    internal sealed class ClientManager : IClientManager
    {
        readonly List<IClient> clients = new List<IClient>();   // as the loop has seen them
        readonly ConcurrentDictionary<ushort, Client> open = new ConcurrentDictionary<ushort, Client>();
        int nextId = -1;

        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        public int Count => clients.Count;
        public IClient[] GetAllClients() => clients.ToArray();

        /// <summary>On the listener thread: registers the connection, queues ClientConnected, then sends the client its ID.</summary>
        internal void Accept(TcpClient tcp)
        {
            var client = new Client((ushort)Interlocked.Increment(ref nextId), new Link(tcp, true));
            open[client.ID] = client;
            Loop.Post(() =>
            {
                clients.Add(client);
                ClientConnected?.Invoke(this, new ClientConnectedEventArgs(client));
            });
            client.Start(local =>
            {
                open.TryRemove(client.ID, out _);
                Loop.Post(() =>
                {
                    clients.Remove(client);
                    ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs(client, local));
                });
            });
        }

        internal void DropAll()
        {
            foreach (var c in open.Values) c.Drop();
        }
    }

    internal sealed class Client : IClient
    {
        readonly Link link;
        internal Client(ushort id, Link link) { ID = id; this.link = link; }

        public ushort ID { get; }
        public ConnectionState ConnectionState => link.IsOpen ? ConnectionState.Connected : ConnectionState.Disconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Both send modes travel over the TCP connection.</summary>
        public bool SendMessage(Message message, SendMode sendMode) => link.Send(message.Tag, message.Data);

        internal void Start(Action<bool> closed)
        {
            link.Start((tag, data) => Loop.Post(() => MessageReceived?.Invoke(this, new MessageReceivedEventArgs(this, tag, data))), closed);
            link.Send(ID, Array.Empty<byte>());
        }

        internal void Drop() => link.Close();
    }
}
