// Stand-in for XWorld.Framework.Protocol, which is its maker's and can't be had here: the packet
// writer and reader that RPS.Core and RPS.Server call, handing on to System.IO's binary writer
// and reader (VarInts are 7-bit encoded, so negative values round-trip too).
using System.IO;

namespace XWorld.Framework.Protocol
{
    public sealed class PacketWriter
    {
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;

        public PacketWriter(int capacity)
        {
            _stream = new MemoryStream(capacity);
            _writer = new BinaryWriter(_stream);
        }

        public void WriteVarInt(int value) => _writer.Write7BitEncodedInt(value);
        public void WriteByte(byte value) => _writer.Write(value);
        public void WriteSingle(float value) => _writer.Write(value);
        public void WriteBool(bool value) => _writer.Write(value);

        public byte[] ToArray()
        {
            _writer.Flush();
            return _stream.ToArray();
        }
    }

    public sealed class PacketReader
    {
        private readonly BinaryReader _reader;

        public PacketReader(byte[] data) => _reader = new BinaryReader(new MemoryStream(data));

        public int ReadVarInt() => _reader.Read7BitEncodedInt();
        public byte ReadByte() => _reader.ReadByte();
        public float ReadSingle() => _reader.ReadSingle();
        public bool ReadBool() => _reader.ReadBoolean();
    }
}
