// Stand-in for DarkRift 2's messages and serialization (DarkRift.dll): Message, DarkRiftWriter/Reader, IDarkRiftSerializable.
// Encoding: little-endian primitives; strings as an int32 UTF-8 byte count (-1 for null) followed by the bytes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace DarkRift
{
    public enum SendMode { Unreliable, Reliable }

    public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, Interrupted }

    public interface IDarkRiftSerializable
    {
        void Serialize(SerializeEvent e);
        void Deserialize(DeserializeEvent e);
    }

    public class SerializeEvent
    {
        public DarkRiftWriter Writer { get; }
        public SerializeEvent(DarkRiftWriter writer) { Writer = writer; }
    }

    public class DeserializeEvent
    {
        public DarkRiftReader Reader { get; }
        public DeserializeEvent(DarkRiftReader reader) { Reader = reader; }
    }

    public sealed class DarkRiftWriter : IDisposable
    {
        byte[] buffer = new byte[64];
        internal int Length { get; private set; }

        DarkRiftWriter() { }
        public static DarkRiftWriter Create() => new DarkRiftWriter();

        Span<byte> Take(int n)
        {
            if (buffer == null) throw new ObjectDisposedException(nameof(DarkRiftWriter));
            if (Length + n > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Length + n));
            var span = buffer.AsSpan(Length, n);
            Length += n;
            return span;
        }

        public void Write(byte value) => Take(1)[0] = value;
        public void Write(bool value) => Take(1)[0] = value ? (byte)1 : (byte)0;
        public void Write(short value) => BinaryPrimitives.WriteInt16LittleEndian(Take(2), value);
        public void Write(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Take(2), value);
        public void Write(int value) => BinaryPrimitives.WriteInt32LittleEndian(Take(4), value);
        public void Write(uint value) => BinaryPrimitives.WriteUInt32LittleEndian(Take(4), value);
        public void Write(long value) => BinaryPrimitives.WriteInt64LittleEndian(Take(8), value);
        public void Write(float value) => BinaryPrimitives.WriteSingleLittleEndian(Take(4), value);
        public void Write(double value) => BinaryPrimitives.WriteDoubleLittleEndian(Take(8), value);
        public void Write(string value)
        {
            if (value == null) { Write(-1); return; }
            int n = Encoding.UTF8.GetByteCount(value);
            Write(n);
            Encoding.UTF8.GetBytes(value, Take(n));
        }
        public void Write<T>(T serializable) where T : IDarkRiftSerializable => serializable.Serialize(new SerializeEvent(this));

        internal byte[] ToArray() => buffer.AsSpan(0, Length).ToArray();
        public void Dispose() => buffer = null;
    }

    public sealed class DarkRiftReader : IDisposable
    {
        byte[] data;
        public int Length { get; }
        public int Position { get; set; }

        internal DarkRiftReader(byte[] data) { this.data = data; Length = data.Length; }

        ReadOnlySpan<byte> Take(int n)
        {
            if (data == null) throw new ObjectDisposedException(nameof(DarkRiftReader));
            if (n < 0 || Position + n > Length) throw new EndOfStreamException($"Failed to read {n} bytes as the reader has only {Length - Position} remaining.");
            var span = data.AsSpan(Position, n);
            Position += n;
            return span;
        }

        /// <summary>
        /// This stub reader only reads Int32, Single, Double, strings and serializables; DarkRift's
        /// reader also has ReadByte, ReadBoolean, ReadInt16, ReadUInt16, ReadUInt32 and ReadInt64,
        /// which the byte, bool, short, ushort, uint and long Write overloads above have no
        /// matching read for here.
        /// </summary>
        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));
        public double ReadDouble() => BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
        public string ReadString()
        {
            int n = ReadInt32();
            return n < 0 ? null : Encoding.UTF8.GetString(Take(n));
        }
        public T ReadSerializable<T>() where T : IDarkRiftSerializable, new()
        {
            var value = new T();
            value.Deserialize(new DeserializeEvent(this));
            return value;
        }

        public void Dispose() => data = null;
    }

    public sealed class Message : IDisposable
    {
        byte[] data;
        public ushort Tag { get; }

        internal Message(ushort tag, byte[] data) { Tag = tag; this.data = data; }
        internal byte[] Data => data ?? throw new ObjectDisposedException(nameof(Message));

        public static Message Create(ushort tag, DarkRiftWriter writer) => new Message(tag, writer.ToArray());
        public static Message Create<T>(ushort tag, T obj) where T : IDarkRiftSerializable
        {
            using var writer = DarkRiftWriter.Create();
            writer.Write(obj);
            return Create(tag, writer);
        }

        public DarkRiftReader GetReader() => new DarkRiftReader(Data);
        public void Dispose() => data = null;
    }
}
