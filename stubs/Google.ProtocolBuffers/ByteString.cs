// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): ByteString, an immutable sequence of bytes.
using System;
using System.Linq;
using System.Text;

namespace Google.ProtocolBuffers
{
    public sealed class ByteString : IEquatable<ByteString>
    {
        private readonly byte[] _bytes;
        private ByteString(byte[] bytes) { _bytes = bytes; }

        public static ByteString Empty { get; } = new ByteString(new byte[0]);
        public static ByteString CopyFrom(byte[] bytes) => new ByteString((byte[])bytes.Clone());
        public static ByteString CopyFrom(byte[] bytes, int offset, int count)
        {
            var copy = new byte[count];
            Buffer.BlockCopy(bytes, offset, copy, 0, count);
            return new ByteString(copy);
        }
        public static ByteString CopyFromUtf8(string text) => new ByteString(Encoding.UTF8.GetBytes(text));
        internal static ByteString AttachBytes(byte[] bytes) => new ByteString(bytes);

        public int Length => _bytes.Length;
        public bool IsEmpty => _bytes.Length == 0;
        public byte this[int index] => _bytes[index];
        public byte[] ToByteArray() => (byte[])_bytes.Clone();
        public string ToStringUtf8() => Encoding.UTF8.GetString(_bytes);
        internal byte[] RawBytes => _bytes;

        public bool Equals(ByteString other) => other != null && _bytes.SequenceEqual(other._bytes);
        public override bool Equals(object obj) => Equals(obj as ByteString);
        public override int GetHashCode() => _bytes.Aggregate(23, (h, b) => h * 31 + b);
        public static bool operator ==(ByteString a, ByteString b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(ByteString a, ByteString b) => !(a == b);
    }
}
