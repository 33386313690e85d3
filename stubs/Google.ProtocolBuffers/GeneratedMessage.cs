// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): the message and builder bases that message classes derive from.
using System.IO;

namespace Google.ProtocolBuffers
{
    public interface IMessage
    {
        int SerializedSize { get; }
        void WriteTo(CodedOutputStream output);
        byte[] ToByteArray();
    }

    public interface IBuilder
    {
        /// <summary>Reads fields until the end of the input (or of the current nested message).</summary>
        void MergeFrom(CodedInputStream input);
    }

    /// <summary>
    /// A message writes its set fields in <see cref="WriteTo(CodedOutputStream)"/>; the rest (bytes, size, parsing
    /// through its builder) comes from here.
    /// </summary>
    public abstract class GeneratedMessage<TMessage, TBuilder> : IMessage
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        public abstract void WriteTo(CodedOutputStream output);

        public virtual int SerializedSize => ToByteArray().Length;

        public byte[] ToByteArray()
        {
            var ms = new MemoryStream();
            WriteTo(ms);
            return ms.ToArray();
        }

        public ByteString ToByteString() => ByteString.AttachBytes(ToByteArray());

        public void WriteTo(Stream output)
        {
            var coded = CodedOutputStream.CreateInstance(output);
            WriteTo(coded);
            coded.Flush();
        }

        public static TBuilder CreateBuilder() => new TBuilder();
        public static TMessage ParseFrom(byte[] data) => new TBuilder().MergeFrom(data).Build();
        public static TMessage ParseFrom(byte[] data, ExtensionRegistry extensionRegistry) => ParseFrom(data);
        public static TMessage ParseFrom(ByteString data) => new TBuilder().MergeFrom(data).Build();
        public static TMessage ParseFrom(Stream input) => new TBuilder().MergeFrom(CodedInputStream.CreateInstance(input)).Build();
        public static TMessage ParseFrom(CodedInputStream input) => new TBuilder().MergeFrom(input).Build();
    }

    /// <summary>A builder reads fields in <see cref="MergeFrom(CodedInputStream)"/> and makes its message in Build.</summary>
    public abstract class GeneratedBuilder<TMessage, TBuilder> : IBuilder
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        public abstract TMessage Build();
        public abstract TBuilder MergeFrom(CodedInputStream input);

        public TBuilder MergeFrom(byte[] data) => MergeFrom(CodedInputStream.CreateInstance(data));
        public TBuilder MergeFrom(ByteString data) => MergeFrom(CodedInputStream.CreateInstance(data.RawBytes));
        void IBuilder.MergeFrom(CodedInputStream input) => MergeFrom(input);
    }
}
