// Stand-in for Google.ProtocolBuffers (protobuf-csharp-port): the message and builder bases that message classes derive from.
using System.IO;

namespace Google.ProtocolBuffers
{
    public interface IMessage
    {
        void WriteTo(CodedOutputStream output);
        byte[] ToByteArray();
    }

    public interface IBuilder
    {
        /// <summary>Reads fields until the end of the input (or of the current nested message).</summary>
        void MergeFrom(CodedInputStream input);
    }

    /// <summary>
    /// A message writes its set fields in <see cref="WriteTo(CodedOutputStream)"/>; the rest (bytes, parsing
    /// through its builder) comes from here.
    /// </summary>
    public abstract class GeneratedMessage<TMessage, TBuilder> : IMessage
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        public abstract void WriteTo(CodedOutputStream output);

        public byte[] ToByteArray()
        {
            var ms = new MemoryStream();
            WriteTo(ms);
            return ms.ToArray();
        }

        public void WriteTo(Stream output)
        {
            var coded = CodedOutputStream.CreateInstance(output);
            WriteTo(coded);
            coded.Flush();
        }

        public static TMessage ParseFrom(byte[] data) => new TBuilder().MergeFrom(data).Build();
    }

    /// <summary>A builder reads fields in <see cref="MergeFrom(CodedInputStream)"/> and makes its message in Build.</summary>
    public abstract class GeneratedBuilder<TMessage, TBuilder> : IBuilder
        where TMessage : GeneratedMessage<TMessage, TBuilder>
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        public abstract TMessage Build();
        public abstract TBuilder MergeFrom(CodedInputStream input);

        public TBuilder MergeFrom(byte[] data) => MergeFrom(CodedInputStream.CreateInstance(data));
        void IBuilder.MergeFrom(CodedInputStream input) => MergeFrom(input);
    }
}
