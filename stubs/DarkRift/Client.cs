// Stand-in for the DarkRift 2 client (DarkRift.Client.dll): DarkRiftClient connecting over TCP to a DarkRift server.
// Its MessageReceived and Disconnected events are raised on the player loop, as a Unity client's would be.
using System;
using System.Net;
using System.Net.Sockets;

namespace DarkRift.Client
{
    public class MessageReceivedEventArgs : EventArgs
    {
        readonly byte[] data;
        public ushort Tag { get; }
        internal MessageReceivedEventArgs(ushort tag, byte[] data) { Tag = tag; this.data = data; }
        public Message GetMessage() => new Message(Tag, data);
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public bool LocalDisconnect { get; }
        internal DisconnectedEventArgs(bool localDisconnect) { LocalDisconnect = localDisconnect; }
    }

    public sealed class DarkRiftClient : IDisposable
    {
        Link link;
        bool connecting;

        public ushort ID { get; private set; }
        public ConnectionState ConnectionState => connecting ? ConnectionState.Connecting : link != null && link.IsOpen ? ConnectionState.Connected : ConnectionState.Disconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>Connects and waits for the ID the server assigns.</summary>
        public void Connect(IPAddress ip, int port, bool noDelay)
        {
            if (ConnectionState != ConnectionState.Disconnected) throw new InvalidOperationException("The client is already connected.");
            Loop.Ensure();
            connecting = true;
            // This stub opens only a TCP socket, unlike DarkRift's client, which also opens a UDP
            // channel to the same server.
            var tcp = new TcpClient(ip.AddressFamily);
            Link l = null;
            try
            {
                tcp.Connect(ip, port);
                l = new Link(tcp, noDelay);
                ID = l.ReadHandshake(5000);
            }
            catch (Exception)
            {
                l?.Close();
                tcp.Dispose();
                throw;
            }
            finally { connecting = false; }
            link = l;
            // Both events wait for the player loop here, unlike DarkRift's plain DarkRiftClient,
            // which raises them on its network threads.
            l.Start((tag, data) => Loop.Post(() => MessageReceived?.Invoke(this, new MessageReceivedEventArgs(tag, data))),
                local => Loop.Post(() => Disconnected?.Invoke(this, new DisconnectedEventArgs(local))));
        }

        /// <summary>Both send modes travel over the TCP connection.</summary>
        public bool SendMessage(Message message, SendMode sendMode) => link != null && link.Send(message.Tag, message.Data);

        public bool Disconnect()
        {
            if (link == null || !link.IsOpen) return false;
            link.Close();
            return true;
        }

        public void Dispose() => Disconnect();
    }
}
