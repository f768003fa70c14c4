using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    /// <summary>
    /// Runs an action until it succeeds, up to a number of attempts in all. Only the exceptions that
    /// RetryOn accepts are retried; any other is thrown at once.
    /// </summary>
    public class Retry
    {
        /// <summary>
        /// This counts every attempt, the first included: 1 means no retry, and 3 means at most
        /// three calls with two sleeps between them. Zero or less acts like 1.
        /// </summary>
        private int _numOfRetries = 1;
        private TimeSpan _sleepInBetween = TimeSpan.Zero;
        private Action<string, Exception> _log = (message, exception) => { };
        private Func<Exception, bool> _retryOn = exception => true;
        private Func<Task> _onError = () => Task.CompletedTask;
        private Action _onFinalError = () => { };

        public Retry SetNumOfRetries(int numOfRetries)
        {
            _numOfRetries = numOfRetries;
            return this;
        }

        public Retry SetSleepInBetween(TimeSpan sleepInBetween)
        {
            _sleepInBetween = sleepInBetween;
            return this;
        }

        public Retry WithLog(Action<string, Exception> log)
        {
            _log = log;
            return this;
        }

        public Retry RetryOn(Func<Exception, bool> retryOn)
        {
            _retryOn = retryOn;
            return this;
        }

        /// <summary>
        /// Runs after each failed attempt.
        /// </summary>
        public Retry OnError(Action onError) => OnError(() => SyncTask.Run(onError));

        public Retry OnError(Func<Task> onError)
        {
            _onError = onError;
            return this;
        }

        /// <summary>
        /// Runs once when the last attempt has failed; replaces the one set before.
        /// </summary>
        public Retry OnFinalError(Action onFinalError)
        {
            _onFinalError = onFinalError;
            return this;
        }

        /// <summary>
        /// Void lets the action share the generic loop.
        /// </summary>
        public void ThrowIfAllFail(Action action) => ThrowIfAllFail(() => { action(); return new Void(); });

        public T ThrowIfAllFail<T>(Func<T> func)
        {
            // The loop ends only by returning a result or by throwing.
            for (var attempt = 1; ; attempt++)
            {
                // An exception that RetryOn rejects leaves at once, with no log, no error handler
                // and no sleep.
                try
                {
                    return func();
                }
                catch (Exception e) when (_retryOn(e))
                {
                    _log($"Attempt {attempt} of {_numOfRetries} failed", e);
                    // This blocks on the async handler. It runs after every failed attempt, the
                    // last one included, before the final handler.
                    _onError().GetAwaiter().GetResult();
                    if (attempt >= _numOfRetries)
                    {
                        _onFinalError();
                        // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                }
                // Reached only after a failed attempt that was not the last; this blocks the
                // calling thread.
                Thread.Sleep(_sleepInBetween);
            }
        }

        public Task ThrowIfAllFail(Func<Task> func) => ThrowIfAllFail(async () => { await func(); return new Void(); });

        public async Task<T> ThrowIfAllFail<T>(Func<Task<T>> func)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await func();
                }
                catch (Exception e) when (_retryOn(e))
                {
                    _log($"Attempt {attempt} of {_numOfRetries} failed", e);
                    await _onError();
                    if (attempt >= _numOfRetries)
                    {
                        _onFinalError();
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                }
                // Unlike the sync loop, this does not block a thread.
                await Task.Delay(_sleepInBetween);
            }
        }

        public void IgnoreIfAllFail(Action action) => FallbackIfAllFail(() => { action(); return new Void(); }, new Void());

        public Task IgnoreIfAllFail(Func<Task> func) => FallbackIfAllFail(async () => { await func(); return new Void(); }, new Void());

        /// <summary>
        /// Only the exceptions that RetryOn accepts are turned into the fallback; any other still
        /// propagates.
        /// </summary>
        public T FallbackIfAllFail<T>(Func<T> func, T fallback)
        {
            try
            {
                return ThrowIfAllFail(func);
            }
            catch (Exception e) when (_retryOn(e))
            {
                return fallback;
            }
        }

        public async Task<T> FallbackIfAllFail<T>(Func<Task<T>> func, T fallback)
        {
            try
            {
                return await ThrowIfAllFail(func);
            }
            catch (Exception e) when (_retryOn(e))
            {
                return fallback;
            }
        }
    }
}
