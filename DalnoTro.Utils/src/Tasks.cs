using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    public static class Tasks
    {
        /// <summary>
        /// Runs all together. The first failure cancels the others and is thrown once all have ended.
        /// </summary>
        public static async Task WhenAllSuccessful(IEnumerable<Func<CancellationToken, Task>> tasks, CancellationToken cancellationToken)
        {
            using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                Exception firstError = null;
                // ToList starts every task at once; a lazy Select would start none of them until
                // enumerated.
                var running = tasks.Select(async task =>
                {
                    try
                    {
                        await task(cancellation.Token);
                    }
                    catch (Exception e)
                    {
                        // Only the first failure is kept. Later ones, often the cancellations it
                        // triggered, are dropped.
                        Interlocked.CompareExchange(ref firstError, e, null);
                        cancellation.Cancel();
                    }
                }).ToList();

                // Waits for every task, so none still runs once the error is thrown or the token
                // source is disposed.
                await Task.WhenAll(running);
                if (firstError != null)
                    ExceptionDispatchInfo.Capture(firstError).Throw();
            }
        }
    }
}
