// Stand-in for DarkRift 2's TCP network layer (DarkRift.dll): the framed connection both ends use, and the hand-off of
// socket events to the player loop. Frames are [int32 length][ushort tag][payload], little-endian, the length counting
// tag and payload; the server's first frame on a connection carries the client's ID in the tag slot.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace DarkRift
{
    internal static class Loop
    {
        /// <summary>The thread that creates a server or connects a client is the main one if the loop has not started yet.</summary>
        internal static void Ensure() { if (EngineLoop.Context == null) EngineLoop.Init(); }
        /// <summary>Runs the action on the player loop during the next frame.</summary>
        internal static void Post(Action action) => EngineLoop.Context.Post(_ => action(), null);
    }

    /// <summary>One end of a TCP connection, read by its own thread.</summary>
    internal sealed class Link
    {
        // Both ends of an in-process connection are registered, so a sender waits until its peer has queued each frame
        // for the loop: a message sent during one frame is raised on the next, whatever the threads' timing.
        static readonly ConcurrentDictionary<(EndPoint, EndPoint), Link> live = new ConcurrentDictionary<(EndPoint, EndPoint), Link>();
        const int PeerWaitMs = 2000, MaxFrame = 64 << 20;
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly object sendLock = new object();
        readonly (EndPoint local, EndPoint remote) key;
        long sent, received;
        int finished;
        volatile bool closed, localClose;
        Action<ushort, byte[]> onFrame;
        Action<bool> onClosed;

        internal Link(TcpClient tcp, bool noDelay)
        {
            this.tcp = tcp;
            tcp.NoDelay = noDelay;
            stream = tcp.GetStream();
            key = (tcp.Client.LocalEndPoint, tcp.Client.RemoteEndPoint);
            live[key] = this;
        }

        internal bool IsOpen => !closed;
        Link Peer => live.TryGetValue((key.remote, key.local), out var p) ? p : null;

        /// <summary>Reads the ID frame the server sends first.</summary>
        internal ushort ReadHandshake(int timeoutMs)
        {
            tcp.ReceiveTimeout = timeoutMs;
            if (!ReadFrame(out var id, out _)) throw new IOException("The server closed the connection during the handshake.");
            tcp.ReceiveTimeout = 0;
            Interlocked.Increment(ref received);
            return id;
        }

        /// <summary>Starts reading: each frame goes to onFrame (on the socket thread), the end to onClosed(local).</summary>
        internal void Start(Action<ushort, byte[]> onFrame, Action<bool> onClosed)
        {
            this.onFrame = onFrame;
            this.onClosed = onClosed;
            new Thread(ReadLoop) { IsBackground = true, Name = "DarkRift " + key.local }.Start();
        }

        void ReadLoop()
        {
            try
            {
                while (ReadFrame(out var tag, out var payload))
                {
                    onFrame(tag, payload);
                    Interlocked.Increment(ref received);
                }
            }
            catch (Exception) { }   // reset, disposed or malformed: the connection ends
            Finish();
        }

        bool ReadFrame(out ushort tag, out byte[] payload)
        {
            tag = 0;
            payload = null;
            var head = new byte[6];
            int got = stream.ReadAtLeast(head, head.Length, false);
            if (got < head.Length) return false;
            int length = BinaryPrimitives.ReadInt32LittleEndian(head);
            if (length < 2 || length > MaxFrame) throw new IOException("Malformed DarkRift frame.");
            tag = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(4));
            payload = new byte[length - 2];
            stream.ReadExactly(payload);
            return true;
        }

        internal bool Send(ushort tag, byte[] payload)
        {
            if (closed) return false;
            var frame = new byte[6 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 2 + payload.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), tag);
            payload.CopyTo(frame, 6);
            long n;
            try
            {
                lock (sendLock) { stream.Write(frame); n = ++sent; }
            }
            catch (Exception) { Finish(); return false; }
            var peer = Peer;
            if (peer != null) SpinWait.SpinUntil(() => Interlocked.Read(ref peer.received) >= n || peer.closed, PeerWaitMs);
            return true;
        }

        /// <summary>Closes this end; an in-process peer has queued its disconnect when this returns.</summary>
        internal void Close()
        {
            var peer = Peer;
            localClose = true;
            Finish();
            if (peer != null) SpinWait.SpinUntil(() => peer.closed, PeerWaitMs);
        }

        void Finish()
        {
            if (Interlocked.Exchange(ref finished, 1) == 1) return;
            live.TryRemove(key, out _);
            try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            tcp.Close();
            try { onClosed?.Invoke(localClose); }
            finally { closed = true; }
        }
    }
}
