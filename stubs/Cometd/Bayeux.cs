// Stand-in for the CometD .NET client's Bayeux types (Cometd.Bayeux, Cometd.Bayeux.Client): messages, channel ids, channels and their listeners.
using System.Collections.Generic;

namespace Cometd.Bayeux
{
    /// <summary>A Bayeux message: a JSON object whose fields are the dictionary's entries.</summary>
    public interface IMessage : IDictionary<string, object>
    {
        string Channel { get; }
        ChannelId ChannelId { get; }
        string ClientId { get; }
        string Id { get; }
        /// <summary>The "data" field: a dictionary for a JSON object, a list for an array, or a plain value.</summary>
        object Data { get; }
        IDictionary<string, object> DataAsDictionary { get; }
        IDictionary<string, object> Advice { get; }
        /// <summary>The "successful" field of a reply; false when absent.</summary>
        bool Successful { get; }
        bool IsMeta { get; }
        /// <summary>A reply to a publish: a message on a non-meta channel that carries "successful".</summary>
        bool IsPublishReply { get; }
        string JSON { get; }
    }

    /// <summary>A channel name such as /meta/connect or /service/quotes.</summary>
    public class ChannelId
    {
        public const string META_HANDSHAKE = "/meta/handshake";
        public const string META_CONNECT = "/meta/connect";
        public const string META_DISCONNECT = "/meta/disconnect";

        public ChannelId(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public bool IsMeta
        {
            get { return Id.StartsWith("/meta/"); }
        }

        public override string ToString()
        {
            return Id;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ChannelId;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

namespace Cometd.Bayeux.Client
{
    /// <summary>A channel as a client session sees it: listeners receive every message of the channel, replies included.</summary>
    public interface IClientSessionChannel
    {
        string Id { get; }
        ChannelId ChannelId { get; }
        void addListener(IMessageListener listener);
        void removeListener(IMessageListener listener);
        void publish(object data);
    }

    public interface IMessageListener
    {
        void onMessage(IClientSessionChannel channel, IMessage message);
    }
}
