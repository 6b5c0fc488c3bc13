// Stand-in for Caliburn.Micro 1.x: the event aggregator with the one-argument Publish and the
// synchronous IHandle<T>.Handle. A message reaches, on the UI thread, every live subscriber that
// handles its type or a base type of it; subscribers are held weakly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Publish(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Any(s => s.Target == subscriber))
                    _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Publish(object message)
        {
            object[] subscribers;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => !s.IsAlive);
                subscribers = _subscribers.Select(s => s.Target).Where(s => s != null).ToArray();
            }

            Execute.OnUIThread(() =>
            {
                foreach (var subscriber in subscribers)
                {
                    foreach (var handler in subscriber.GetType().GetInterfaces())
                    {
                        if (handler.IsGenericType && handler.GetGenericTypeDefinition() == typeof(IHandle<>) &&
                            handler.GetGenericArguments()[0].IsInstanceOfType(message))
                            handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                    }
                }
            });
        }
    }
}
