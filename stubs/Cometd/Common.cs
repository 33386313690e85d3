// Stand-in for the CometD .NET client's common types (Cometd.Common): the dictionary message and the channel base with its listeners.
using System;
using System.Collections.Generic;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Newtonsoft.Json;

namespace Cometd.Common
{
    public class DictionaryMessage : Dictionary<string, object>, IMessage
    {
        public DictionaryMessage()
        {
        }

        public DictionaryMessage(IDictionary<string, object> fields) : base(fields)
        {
        }

        private string Field(string name)
        {
            object value;
            return TryGetValue(name, out value) && value != null ? Convert.ToString(value) : null;
        }

        public string Channel { get { return Field("channel"); } }

        public ChannelId ChannelId { get { return Channel == null ? null : new ChannelId(Channel); } }

        public string ClientId { get { return Field("clientId"); } }

        public string Id { get { return Field("id"); } }

        public object Data
        {
            get
            {
                object value;
                return TryGetValue("data", out value) ? value : null;
            }
        }

        public IDictionary<string, object> DataAsDictionary { get { return Data as IDictionary<string, object>; } }

        public IDictionary<string, object> Advice
        {
            get
            {
                object value;
                return TryGetValue("advice", out value) ? value as IDictionary<string, object> : null;
            }
        }

        public bool Successful
        {
            get
            {
                object value;
                return TryGetValue("successful", out value) && value is bool && (bool)value;
            }
        }

        public bool IsMeta { get { return Channel != null && Channel.StartsWith("/meta/"); } }

        public bool IsPublishReply { get { return !IsMeta && ContainsKey("successful"); } }

        public string JSON { get { return JsonConvert.SerializeObject(this); } }
    }

    /// <summary>Keeps a channel's listeners and hands them the channel's messages.</summary>
    public abstract class AbstractSessionChannel : IClientSessionChannel
    {
        private readonly List<IMessageListener> _listeners = new List<IMessageListener>();

        protected AbstractSessionChannel(ChannelId id)
        {
            ChannelId = id;
        }

        public string Id { get { return ChannelId.Id; } }

        public ChannelId ChannelId { get; private set; }

        public void addListener(IMessageListener listener)
        {
            if (listener == null)
                return;
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void removeListener(IMessageListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        public abstract void publish(object data);

        /// <summary>Calls each listener in turn; a listener that throws does not keep the message from the others.</summary>
        public void NotifyListeners(IMessage message)
        {
            IMessageListener[] listeners;
            lock (_listeners)
                listeners = _listeners.ToArray();
            foreach (var listener in listeners)
            {
                try
                {
                    listener.onMessage(this, message);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
