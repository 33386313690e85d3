// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): tags and wire types of the protobuf wire format.
namespace Google.ProtocolBuffers
{
    public static class WireFormat
    {
        public enum WireType : uint { Varint = 0, Fixed64 = 1, LengthDelimited = 2, StartGroup = 3, EndGroup = 4, Fixed32 = 5 }

        public static uint MakeTag(int fieldNumber, WireType wireType) => (uint)(fieldNumber << 3) | (uint)wireType;
        public static int GetTagFieldNumber(uint tag) => (int)(tag >> 3);
        public static WireType GetTagWireType(uint tag) => (WireType)(tag & 7);
    }

    /// <summary>Holds extensions to recognise while parsing; the messages here define none.</summary>
    public sealed class ExtensionRegistry
    {
        private ExtensionRegistry() { }
    }

    public class InvalidProtocolBufferException : System.IO.IOException
    {
        public InvalidProtocolBufferException(string message) : base(message) { }
    }
}
