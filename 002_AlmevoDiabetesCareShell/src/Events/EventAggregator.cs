using System;
using System.Collections.Generic;
using System.Linq;

namespace Almevo.DiabetesCare.Shell.Events
{
    /// <summary>
    /// Holds its listeners weakly, so screens left behind are not kept alive by it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _listeners = new List<WeakReference>();

        public void AddListener<T>(IEventListener<T> listener)
        {
            lock (_listeners)
                _listeners.Add(new WeakReference(listener));
        }

        /// <summary>
        /// Runs on the caller's thread; listeners that touch the UI move onto the dispatcher
        /// themselves.
        /// </summary>
        public void Publish<T>(T message)
        {
            List<IEventListener<T>> listeners;
            lock (_listeners)
            {
                _listeners.RemoveAll(l => !l.IsAlive);
                listeners = _listeners.Select(l => l.Target).OfType<IEventListener<T>>().ToList();
            }
            foreach (var listener in listeners)
                listener.HandleMessage(message);
        }
    }
}
