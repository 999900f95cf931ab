using System;

namespace Almevo.DiabetesCare.Shell.Services
{
    /// <summary>
    /// Marks a handler (object sender, ServiceMessageEventArgs e) for the messages of the given
    /// type that the given service signals.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ServiceEventSubscriberAttribute : Attribute
    {
        public ServiceEventSubscriberAttribute(Type serviceType, Type messageType)
        {
            ServiceType = serviceType;
            MessageType = messageType;
        }

        public Type ServiceType { get; private set; }

        public Type MessageType { get; private set; }
    }
}
