// Stand-in for Microsoft.Practices.Composite.Presentation (Prism 2): CompositePresentationEvent<T>.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Composite.Events;

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// An event with a payload of type T. Subscribers run on the publisher's thread, on the UI thread (the
    /// SynchronizationContext current when subscribing, else directly) or on a pool thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private sealed class Subscription : ISubscription
        {
            public Action<TPayload> Action; public Predicate<TPayload> Filter; public ThreadOption Option;
            public SynchronizationContext Context;
            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public Action<object[]> GetExecutionStrategy() => args =>
            {
                var payload = args != null && args.Length > 0 && args[0] != null ? (TPayload)args[0] : default(TPayload);
                if (Filter != null && !Filter(payload)) return;
                switch (Option)
                {
                    case ThreadOption.UIThread when Context != null && Context != SynchronizationContext.Current:
                        Context.Post(_ => Action(payload), null); break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => Action(payload)); break;
                    default:
                        Action(payload); break;
                }
            };
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InternalSubscribe(new Subscription
            {
                Action = action, Filter = filter, Option = threadOption,
                Context = threadOption == ThreadOption.UIThread ? SynchronizationContext.Current : null
            });
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
            => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);
    }
}
