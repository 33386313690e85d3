// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): CodedInputStream, the protobuf wire-format reader.
using System;
using System.Text;

namespace Google.ProtocolBuffers
{
    public sealed class CodedInputStream
    {
        private readonly byte[] _buffer;
        private int _pos;
        private int _limit;
        private uint _lastTag;

        private CodedInputStream(byte[] buffer, int offset, int length) { _buffer = buffer; _pos = offset; _limit = offset + length; }

        public static CodedInputStream CreateInstance(byte[] buffer) => new CodedInputStream(buffer, 0, buffer.Length);

        public bool IsAtEnd => _pos >= _limit;

        /// <summary>The next field's tag, or 0 at the end of the input (or of the current nested message).</summary>
        public uint ReadTag()
        {
            if (IsAtEnd) return _lastTag = 0;
            _lastTag = ReadRawVarint32();
            if (WireFormat.GetTagFieldNumber(_lastTag) == 0) throw new InvalidProtocolBufferException("Protocol message contained an invalid tag (zero).");
            return _lastTag;
        }

        public byte ReadRawByte()
        {
            if (_pos >= _limit) throw new InvalidProtocolBufferException("While parsing a protocol message, the input ended unexpectedly.");
            return _buffer[_pos++];
        }
        public byte[] ReadRawBytes(int size)
        {
            if (size < 0 || size > _limit - _pos) throw new InvalidProtocolBufferException("While parsing a protocol message, the input ended unexpectedly.");
            var result = new byte[size];
            Buffer.BlockCopy(_buffer, _pos, result, 0, size);
            _pos += size;
            return result;
        }
        public uint ReadRawVarint32() => (uint)ReadRawVarint64();
        public ulong ReadRawVarint64()
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadRawByte();
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return result;
            }
            throw new InvalidProtocolBufferException("CodedInputStream encountered a malformed varint.");
        }
        public uint ReadRawLittleEndian32() { uint v = 0; for (int i = 0; i < 4; i++) v |= (uint)ReadRawByte() << (8 * i); return v; }
        public ulong ReadRawLittleEndian64() { ulong v = 0; for (int i = 0; i < 8; i++) v |= (ulong)ReadRawByte() << (8 * i); return v; }

        public int ReadInt32() => (int)ReadRawVarint64();
        public string ReadString() => Encoding.UTF8.GetString(ReadRawBytes((int)ReadRawVarint32()));

        /// <summary>Reads a length-delimited nested message into the given builder.</summary>
        public void ReadMessage(IBuilder builder)
        {
            int length = (int)ReadRawVarint32();
            if (length < 0 || length > _limit - _pos) throw new InvalidProtocolBufferException("While parsing a protocol message, the input ended unexpectedly.");
            int oldLimit = _limit;
            _limit = _pos + length;
            builder.MergeFrom(this);
            _pos = _limit;
            _limit = oldLimit;
        }

        /// <summary>Skips the field whose tag was just read; false for an end-group tag.</summary>
        public bool SkipField()
        {
            switch (WireFormat.GetTagWireType(_lastTag))
            {
                case WireFormat.WireType.Varint: ReadRawVarint64(); return true;
                case WireFormat.WireType.Fixed64: ReadRawLittleEndian64(); return true;
                case WireFormat.WireType.Fixed32: ReadRawLittleEndian32(); return true;
                case WireFormat.WireType.LengthDelimited: ReadRawBytes((int)ReadRawVarint32()); return true;
                case WireFormat.WireType.StartGroup:
                    int field = WireFormat.GetTagFieldNumber(_lastTag);
                    while (ReadTag() != 0 && SkipField()) { }
                    if (_lastTag != WireFormat.MakeTag(field, WireFormat.WireType.EndGroup)) throw new InvalidProtocolBufferException("Protocol message end-group tag did not match expected tag.");
                    return true;
                case WireFormat.WireType.EndGroup: return false;
                default: throw new InvalidProtocolBufferException("Protocol message tag had invalid wire type.");
            }
        }
    }
}
