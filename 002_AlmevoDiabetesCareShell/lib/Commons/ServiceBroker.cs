using System.Threading;

namespace Almevo.DiabetesCare.Commons
{
    public static class ServiceBroker
    {
        /// <summary>
        /// A background thread does not keep the process alive when it exits.
        /// </summary>
        public static void RunInThread(string threadName, bool isBackground, ThreadStart method)
        {
            new Thread(method) { Name = threadName, IsBackground = isBackground }.Start();
        }

        /// <summary>
        /// argument reaches method as its only parameter.
        /// </summary>
        public static void RunInThread(string threadName, bool isBackground, ParameterizedThreadStart method, object argument)
        {
            new Thread(method) { Name = threadName, IsBackground = isBackground }.Start(argument);
        }
    }
}
