using System.Collections.Generic;
using System.Linq;

namespace Almevo.DiabetesCare.Shell.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _listeners = new List<object>();

        public void AddListener<T>(IEventListener<T> listener)
        {
            lock (_listeners)
                _listeners.Add(listener);
        }

        /// <summary>
        /// Runs on the caller's thread; listeners that touch the UI move onto the dispatcher
        /// themselves.
        /// </summary>
        public void Publish<T>(T message)
        {
            List<IEventListener<T>> listeners;
            lock (_listeners)
                listeners = _listeners.OfType<IEventListener<T>>().ToList();
            foreach (var listener in listeners)
                listener.HandleMessage(message);
        }
    }
}
