// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): CodedOutputStream, the protobuf wire-format writer.
using System.IO;
using System.Text;

namespace Google.ProtocolBuffers
{
    public sealed class CodedOutputStream
    {
        private readonly Stream _output;
        private CodedOutputStream(Stream output) { _output = output; }

        public static CodedOutputStream CreateInstance(Stream output) => new CodedOutputStream(output);
        public void Flush() => _output.Flush();

        // Raw values.
        public void WriteRawBytes(byte[] value) => _output.Write(value, 0, value.Length);
        public void WriteRawVarint32(uint value) => WriteRawVarint64(value);
        public void WriteRawVarint64(ulong value)
        {
            while (value > 0x7F) { _output.WriteByte((byte)((value & 0x7F) | 0x80)); value >>= 7; }
            _output.WriteByte((byte)value);
        }
        public void WriteTag(int fieldNumber, WireFormat.WireType type) => WriteRawVarint32(WireFormat.MakeTag(fieldNumber, type));

        // Values without tag.
        public void WriteInt32NoTag(int value) { if (value >= 0) WriteRawVarint32((uint)value); else WriteRawVarint64((ulong)value); }
        public void WriteBytesNoTag(byte[] value) { WriteRawVarint32((uint)value.Length); WriteRawBytes(value); }

        // Fields: tag then value.
        public void WriteInt32(int fieldNumber, int value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteInt32NoTag(value); }
        public void WriteString(int fieldNumber, string value) => WriteBytes(fieldNumber, Encoding.UTF8.GetBytes(value));
        public void WriteBytes(int fieldNumber, byte[] value) { WriteTag(fieldNumber, WireFormat.WireType.LengthDelimited); WriteBytesNoTag(value); }
        public void WriteMessage(int fieldNumber, IMessage value) => WriteBytes(fieldNumber, value.ToByteArray());
    }
}
