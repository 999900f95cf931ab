using System;

namespace Almevo.DiabetesCare.Shell.Services
{
    public class ServiceMessageEventArgs : EventArgs
    {
        public ServiceMessageEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; private set; }
    }
}
