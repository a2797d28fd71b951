// Stand-in for Prism (Prism.Core): event aggregator, PubSubEvent / PubSubEvent<T>, ThreadOption.
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace Prism.Events
{
    /// <summary>
    /// Prism also offers BackgroundThread, which is missing here.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The handler runs synchronously inside Publish, on the publishing thread.</summary>
        PublisherThread,
        /// <summary>The handler is posted to the main thread (Device.BeginInvokeOnMainThread).</summary>
        UIThread
    }

    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                    _events[typeof(TEvent)] = existing = new TEvent();
                return (TEvent)existing;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>
        /// A subscription holds its handler strongly when asked to (or when it is static); otherwise
        /// only a weak reference to the handler's target, so a collected subscriber drops out.
        /// </summary>
        sealed class Subscription
        {
            readonly Delegate _strong;
            readonly WeakReference _target;
            readonly MethodInfo _method;
            readonly Type _delegateType;
            public readonly ThreadOption ThreadOption;

            public Subscription(Delegate handler, ThreadOption threadOption, bool keepAlive)
            {
                ThreadOption = threadOption;
                if (keepAlive || handler.Target == null)
                    _strong = handler;
                else
                {
                    _target = new WeakReference(handler.Target);
                    _method = handler.Method;
                    _delegateType = handler.GetType();
                }
            }

            public Delegate GetHandler()
            {
                if (_strong != null)
                    return _strong;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }

        readonly List<Subscription> _subscriptions = new List<Subscription>();

        private protected void Subscribe(Delegate handler, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (_subscriptions)
                _subscriptions.Add(new Subscription(handler, threadOption, keepSubscriberReferenceAlive));
        }

        private protected void Publish<THandler>(Action<THandler> invoke) where THandler : Delegate
        {
            var live = new List<(THandler Handler, ThreadOption Option)>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var handler = _subscriptions[i].GetHandler();
                    if (handler == null)
                        _subscriptions.RemoveAt(i);
                    else
                        live.Insert(0, ((THandler)handler, _subscriptions[i].ThreadOption));
                }
            }
            foreach (var (handler, option) in live)
            {
                // A UIThread handler goes through Device.BeginInvokeOnMainThread here, while Prism
                // posts it to the SynchronizationContext that the aggregator captured when it was
                // made.
                if (option == ThreadOption.UIThread)
                    Device.BeginInvokeOnMainThread(() => invoke(handler));
                else
                    invoke(handler);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// No SubscriptionToken is returned and there is no Unsubscribe, unlike Prism, whose
        /// Subscribe returns a token that Unsubscribe accepts; a subscription ends only when its
        /// target is collected.
        /// </summary>
        public void Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread, false);

        public void Publish() => Publish<Action>(a => a());
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false);

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            => base.Subscribe(action, threadOption, keepSubscriberReferenceAlive);

        public void Publish(TPayload payload) => Publish<Action<TPayload>>(a => a(payload));
    }
}
