/*
 * Keeps the callback channels of WCF clients and delivers events to them. Register stores the
 * channel of the current WCF call. SafeCall sends one event to a snapshot of all stored channels,
 * one after another, retrying a failed send. It drops a channel whose sends keep failing with a
 * communication-type exception.
 */
using LorbeRel.Teams.VpnService.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using DalnoTro.Utils;
using static DalnoTro.Utils.Retry;

namespace LorbeRel.Teams.VpnService.Vpn
{
    public class VpnEventsCallback<T>
    {
        protected readonly ILog Log;
        /// <summary>
        /// Set to 3 retries 500 ms apart, logging at warning level, and retrying only on exceptions
        /// that IsCommunicationException accepts.
        /// </summary>
        private readonly Retry _safeCallRetry;
        /// <summary>
        /// Serializes whole deliveries, so the sends of two events never interleave.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private readonly List<T> _callbacks = new List<T>();

        public VpnEventsCallback(ILog log)
        {
            Log = log;

            _safeCallRetry = new Retry()
                .SetNumOfRetries(3)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(500))
                .WithLog(Log.Warn)
                .RetryOn(IsCommunicationException);
        }

        /// <summary>
        /// Must run inside a WCF call that has a callback contract, since the channel comes from
        /// OperationContext.Current.
        /// </summary>
        public void Register()
        {
            Log.Info("Registering new callback");
            // The list is changed only under its own lock, as a delivery copies and removes entries.
            lock (_callbacks)
                _callbacks.Add(OperationContext.Current.GetCallbackChannel<T>());
            Log.Info("Registered new callback");
        }

        protected async void SafeCall(Action<T> callbackAction)
        {
            using (await _asyncLock.LockAsync())
            {
                List<T> callbacks;
                // The snapshot lets Register or a removal change the list while this loop awaits.
                lock (_callbacks)
                    callbacks = _callbacks.ToList();
                foreach (var callback in callbacks)
                {
                    // The shared Retry is given this callback's removal action for each callback
                    // while the async lock is held.
                    await _safeCallRetry
                        .OnFinalError(() =>
                                      {
                                          Log.Warn("SafeCall communication exception, removing callback");
                                          lock (_callbacks)
                                              _callbacks.Remove(callback);
                                      })
                        .IgnoreIfAllFail(() =>
                                         {
                                             return SyncTask.Run(() =>
                                                         {
                                                             callbackAction.Invoke(callback);
                                                             Log.Info("SafeCall completed");
                                                         }
                                                     );
                                         }
                                     );
                }
            }
        }

        /// <summary>
        /// CommunicationException covers faulted or aborted WCF channels; other exception types are
        /// not retried.
        /// </summary>
        private static bool IsCommunicationException(Exception ex) =>
            ex is CommunicationException
            || ex is ObjectDisposedException
            || ex is TimeoutException;
    }
}
