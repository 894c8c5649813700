// Stand-in for UnityEngine.Networking's MessageBase, NetworkWriter, NetworkReader and NetworkMessage: real byte writing and reading.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }

        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public NetworkWriter() { _writer = new BinaryWriter(_stream, Encoding.UTF8); }

        public void Write(int value) => _writer.Write(value);

        /// <summary>
        /// A null string is written as empty, as in UNET, but the length prefix is BinaryWriter's
        /// variable-length count rather than UNET's two-byte one, and no maximum length is
        /// enforced.
        /// </summary>
        public void Write(string value) => _writer.Write(value ?? "");

        public void Write(byte[] buffer, int count) => _writer.Write(buffer, 0, count);
    }

    public class NetworkReader
    {
        private readonly byte[] _buffer;
        private readonly BinaryReader _reader;

        public NetworkReader(byte[] buffer)
        {
            _buffer = buffer;
            _reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8);
        }

        public uint Length => (uint)_buffer.Length;

        public uint Position => (uint)_reader.BaseStream.Position;

        public int ReadInt32() => _reader.ReadInt32();

        public string ReadString() => _reader.ReadString();

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || count > Length - Position) throw new IndexOutOfRangeException("ReadBytes past the end of the buffer");
            return _reader.ReadBytes(count);
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class ErrorMessage : MessageBase { }
}
