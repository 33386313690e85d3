// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): CodedOutputStream, the protobuf wire-format writer.
using System;
using System.IO;
using System.Text;

namespace Google.ProtocolBuffers
{
    public sealed class CodedOutputStream
    {
        private readonly Stream _output;
        private CodedOutputStream(Stream output) { _output = output; }

        public static CodedOutputStream CreateInstance(Stream output) => new CodedOutputStream(output);
        public static CodedOutputStream CreateInstance(byte[] flatArray) => new CodedOutputStream(new MemoryStream(flatArray));
        public void Flush() => _output.Flush();

        // Raw values.
        public void WriteRawByte(byte value) => _output.WriteByte(value);
        public void WriteRawBytes(byte[] value) => _output.Write(value, 0, value.Length);
        public void WriteRawVarint32(uint value) => WriteRawVarint64(value);
        public void WriteRawVarint64(ulong value)
        {
            while (value > 0x7F) { _output.WriteByte((byte)((value & 0x7F) | 0x80)); value >>= 7; }
            _output.WriteByte((byte)value);
        }
        public void WriteRawLittleEndian32(uint value) { for (int i = 0; i < 4; i++) _output.WriteByte((byte)(value >> (8 * i))); }
        public void WriteRawLittleEndian64(ulong value) { for (int i = 0; i < 8; i++) _output.WriteByte((byte)(value >> (8 * i))); }
        public void WriteTag(int fieldNumber, WireFormat.WireType type) => WriteRawVarint32(WireFormat.MakeTag(fieldNumber, type));

        // Values without tag.
        public void WriteInt32NoTag(int value) { if (value >= 0) WriteRawVarint32((uint)value); else WriteRawVarint64((ulong)value); }
        public void WriteBytesNoTag(byte[] value) { WriteRawVarint32((uint)value.Length); WriteRawBytes(value); }

        // Fields: tag then value.
        public void WriteInt32(int fieldNumber, int value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteInt32NoTag(value); }
        public void WriteInt64(int fieldNumber, long value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawVarint64((ulong)value); }
        public void WriteUInt32(int fieldNumber, uint value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawVarint32(value); }
        public void WriteUInt64(int fieldNumber, ulong value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawVarint64(value); }
        public void WriteSInt32(int fieldNumber, int value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawVarint32((uint)((value << 1) ^ (value >> 31))); }
        public void WriteSInt64(int fieldNumber, long value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawVarint64((ulong)((value << 1) ^ (value >> 63))); }
        public void WriteBool(int fieldNumber, bool value) { WriteTag(fieldNumber, WireFormat.WireType.Varint); WriteRawByte(value ? (byte)1 : (byte)0); }
        public void WriteEnum(int fieldNumber, int value) => WriteInt32(fieldNumber, value);
        public void WriteFixed32(int fieldNumber, uint value) { WriteTag(fieldNumber, WireFormat.WireType.Fixed32); WriteRawLittleEndian32(value); }
        public void WriteFixed64(int fieldNumber, ulong value) { WriteTag(fieldNumber, WireFormat.WireType.Fixed64); WriteRawLittleEndian64(value); }
        public void WriteSFixed32(int fieldNumber, int value) => WriteFixed32(fieldNumber, (uint)value);
        public void WriteSFixed64(int fieldNumber, long value) => WriteFixed64(fieldNumber, (ulong)value);
        public void WriteFloat(int fieldNumber, float value) => WriteFixed32(fieldNumber, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
        public void WriteDouble(int fieldNumber, double value) => WriteFixed64(fieldNumber, (ulong)BitConverter.DoubleToInt64Bits(value));
        public void WriteString(int fieldNumber, string value) => WriteBytes(fieldNumber, Encoding.UTF8.GetBytes(value));
        public void WriteBytes(int fieldNumber, ByteString value) => WriteBytes(fieldNumber, value.RawBytes);
        public void WriteBytes(int fieldNumber, byte[] value) { WriteTag(fieldNumber, WireFormat.WireType.LengthDelimited); WriteBytesNoTag(value); }
        public void WriteMessage(int fieldNumber, IMessage value) => WriteBytes(fieldNumber, value.ToByteArray());

        // Sizes of fields.
        public static int ComputeRawVarint64Size(ulong value) { int n = 1; while (value > 0x7F) { value >>= 7; n++; } return n; }
        public static int ComputeRawVarint32Size(uint value) => ComputeRawVarint64Size(value);
        public static int ComputeTagSize(int fieldNumber) => ComputeRawVarint32Size(WireFormat.MakeTag(fieldNumber, 0));
        public static int ComputeInt32Size(int fieldNumber, int value) => ComputeTagSize(fieldNumber) + (value >= 0 ? ComputeRawVarint32Size((uint)value) : 10);
        public static int ComputeInt64Size(int fieldNumber, long value) => ComputeTagSize(fieldNumber) + ComputeRawVarint64Size((ulong)value);
        public static int ComputeBoolSize(int fieldNumber, bool value) => ComputeTagSize(fieldNumber) + 1;
        public static int ComputeEnumSize(int fieldNumber, int value) => ComputeInt32Size(fieldNumber, value);
        public static int ComputeDoubleSize(int fieldNumber, double value) => ComputeTagSize(fieldNumber) + 8;
        public static int ComputeFloatSize(int fieldNumber, float value) => ComputeTagSize(fieldNumber) + 4;
        public static int ComputeBytesSize(int fieldNumber, ByteString value) => ComputeTagSize(fieldNumber) + ComputeRawVarint32Size((uint)value.Length) + value.Length;
        public static int ComputeStringSize(int fieldNumber, string value) => ComputeBytesSize(fieldNumber, ByteString.CopyFromUtf8(value));
        public static int ComputeMessageSize(int fieldNumber, IMessage value)
        {
            int size = value.SerializedSize;
            return ComputeTagSize(fieldNumber) + ComputeRawVarint32Size((uint)size) + size;
        }
    }
}
