// Stand-in for Prism.Core's event aggregator (Prism.Events): strong subscriptions, delivered on the
// publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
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
                if (!_events.TryGetValue(typeof(TEventType), out EventBase e))
                {
                    _events[typeof(TEventType)] = e = new TEventType();
                }
                return (TEventType)e;
            }
        }
    }

    /// <summary>Disposing the token removes the subscription it was returned for.</summary>
    public class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<object>>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Action<object>>>();

        protected SubscriptionToken InternalSubscribe(Action<object> handler)
        {
            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<object>>(token, handler));
            }
            return token;
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Key == token);
            }
        }

        /// <summary>Calls every subscriber on the calling thread, on a copy of the list, so a handler may unsubscribe.</summary>
        protected void InternalPublish(object payload)
        {
            List<Action<object>> handlers;
            lock (_subscriptions)
            {
                handlers = _subscriptions.Select(s => s.Value).ToList();
            }
            foreach (Action<object> handler in handlers)
            {
                handler(payload);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(_ => action());

        public void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// A null action is taken here and fails only at Publish, unlike Prism, which throws
        /// ArgumentNullException on Subscribe; a null filter likewise fails at Publish, where Prism
        /// treats it as accepting every payload.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, _ => true);

        /// <summary>The action runs only for payloads the filter accepts.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) =>
            InternalSubscribe(p => { if (filter((TPayload)p)) action((TPayload)p); });

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
