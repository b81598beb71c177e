// Stand-in for the Easy.MessageHub library (not served): an in-process publish/subscribe hub.
// A message published as T reaches every subscription whose type is T or a base type/interface
// of T; exceptions thrown by handlers are swallowed. Only the members SyncManager calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Easy.MessageHub
{
    public interface IMessageHub : IDisposable
    {
        void RegisterGlobalHandler(Action<Type, object> onMessage);
        void Publish<T>(T message);
        Guid Subscribe<T>(Action<T> action);
    }

    public sealed class MessageHub : IMessageHub
    {
        private readonly object _lock = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private Action<Type, object> _globalHandler;

        private sealed class Subscription
        {
            public Type Type;
            public Action<object> Handler;
        }

        public void RegisterGlobalHandler(Action<Type, object> onMessage)
        {
            _globalHandler = onMessage;
        }

        public void Publish<T>(T message)
        {
            Subscription[] targets;
            lock (_lock)
            {
                // Dispatch on the type the message is published as, not on its runtime type.
                targets = _subscriptions.Where(s => s.Type.IsAssignableFrom(typeof(T))).ToArray();
            }

            try { _globalHandler?.Invoke(typeof(T), message); } catch (Exception) { }

            foreach (var subscription in targets)
            {
                try { subscription.Handler(message); } catch (Exception) { }
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription { Type = typeof(T), Handler = m => action((T)m) };
            lock (_lock) _subscriptions.Add(subscription);
            // Callers keep the token; nothing here unsubscribes.
            return Guid.NewGuid();
        }

        public void Dispose()
        {
            _globalHandler = null;
            lock (_lock) _subscriptions.Clear();
        }
    }
}
