// Stands in for Windows.Foundation of the Windows Runtime: the asynchronous operation the Bluetooth
// calls return (its status, error and result, and await on it) and the typed event handler.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum AsyncStatus
    {
        Started,
        Completed,
        Error
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        TResult GetResults();
        TaskAwaiter<TResult> GetAwaiter();
    }

    // Runs the work on the thread pool; the status follows the work.
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;

        public AsyncOperation(Func<TResult> work)
        {
            _task = Task.Run(work);
        }

        public AsyncStatus Status => _task.IsFaulted ? AsyncStatus.Error : _task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

        public Exception ErrorCode => _task.Exception?.InnerException;

        public TResult GetResults() => _task.Result;

        public TaskAwaiter<TResult> GetAwaiter() => _task.GetAwaiter();
    }
}
