/*
 * Maps string tags to lists of handlers; a tag can be registered ahead with Publish or created on
 * its first Subscribe. FireEvent calls each handler of a tag in subscription order on the calling
 * thread. One lock guards the table, and handlers run outside it.
 */
using System;
using System.Collections.Generic;

namespace UEventPools
{
    /// <summary>
    /// Пул событий: подписчики по меткам, обработчики вызываются в потоке, который возбудил событие.
    /// </summary>
    public class EventPool : IEventPool
    {
        private readonly Dictionary<string, List<MulticastDelegate>> _handlers = new Dictionary<string, List<MulticastDelegate>>();
        private readonly object _lock = new object();

        public void Publish(params string[] tags)
        {
            lock (_lock)
            {
                // Tags that are already present keep their handlers.
                foreach (string tag in tags)
                    if (!_handlers.ContainsKey(tag))
                        _handlers.Add(tag, new List<MulticastDelegate>());
            }
        }

        public void UnPublish(params string[] tags)
        {
            lock (_lock)
            {
                // Removing a tag drops all its handlers; an unknown tag is ignored.
                foreach (string tag in tags)
                    _handlers.Remove(tag);
            }
        }

        public void Subscribe(string tag, EventHandler eventHandler, bool loose)
        {
            Subscribe(tag, new MulticastDelegate(eventHandler));
        }

        public void Subscribe(string tag, MulticastDelegate curdelegate)
        {
            lock (_lock)
            {
                // Subscribing to a tag that was never published creates its list, so Publish is
                // not required first.
                if (!_handlers.TryGetValue(tag, out List<MulticastDelegate> list))
                    _handlers.Add(tag, list = new List<MulticastDelegate>());
                // Duplicates are allowed, so a handler added twice is called twice per fire.
                list.Add(curdelegate);
            }
        }

        public void UnSubscribe(string tag, MulticastDelegate curdelegate)
        {
            lock (_lock)
            {
                // List.Remove takes out only the first matching entry, so a handler added twice
                // needs two calls.
                if (_handlers.TryGetValue(tag, out List<MulticastDelegate> list))
                    list.Remove(curdelegate);
            }
        }

        public void FireEvent(string tag)
        {
            FireEvent(tag, null, EventArgs.Empty);
        }

        public void FireEvent(string tag, EventArgs args)
        {
            FireEvent(tag, null, args);
        }

        public void FireEvent(string tag, object sender)
        {
            FireEvent(tag, sender, EventArgs.Empty);
        }

        public void FireEvent(string tag, object sender, EventArgs args)
        {
            MulticastDelegate[] copy;
            lock (_lock)
            {
                // A tag with no list fires nothing.
                if (!_handlers.TryGetValue(tag, out List<MulticastDelegate> list))
                    return;
                // Handlers run from a snapshot outside the lock, so they can subscribe,
                // unsubscribe or fire again without deadlock. An exception from one handler stops
                // the remaining ones.
                copy = list.ToArray();
            }
            foreach (MulticastDelegate handler in copy)
                handler(sender, args);
        }
    }
}
