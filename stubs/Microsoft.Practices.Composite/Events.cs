// Stand-in for Microsoft.Practices.Composite (Prism 2): the event aggregator and its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Practices.Composite.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid _id = Guid.NewGuid();
        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _id.GetHashCode();
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    /// <summary>Holds the subscriptions of one event; a subscription yields the action to run for a payload, or null.</summary>
    public abstract class EventBase
    {
        protected interface ISubscription
        {
            SubscriptionToken Token { get; }
            Action<object[]> GetExecutionStrategy();
        }

        private readonly List<ISubscription> _subscriptions = new List<ISubscription>();

        protected SubscriptionToken InternalSubscribe(ISubscription subscription)
        {
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> strategies;
            lock (_subscriptions) strategies = _subscriptions.Select(s => s.GetExecutionStrategy()).Where(a => a != null).ToList();
            foreach (var run in strategies) run(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Token.Equals(token));
        }
    }
}
