using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    /// <summary>
    /// Runs the queued items one after another, in the order they were queued.
    /// </summary>
    public class TaskQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// The returned task ends when this item ends; an item cancelled before it starts ends as cancelled.
        /// </summary>
        public Task Enqueue(Func<CancellationToken, Task> item)
        {
            lock (_lock)
            {
                var token = _cancellation.Token;
                var task = _last.ContinueWith(_ => token.IsCancellationRequested
                        ? Task.FromCanceled(token)
                        : item(token),
                    CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
                _last = task;
                return task;
            }
        }

        /// <summary>
        /// Cancels the running item and the queued ones; items queued later run as usual.
        /// </summary>
        public void CancelAll()
        {
            CancellationTokenSource cancelled;
            lock (_lock)
            {
                cancelled = _cancellation;
                _cancellation = new CancellationTokenSource();
            }
            cancelled.Cancel();
        }
    }
}
