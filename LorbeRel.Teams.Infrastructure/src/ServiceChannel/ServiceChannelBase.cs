using System;
using System.Threading.Tasks;
using System.ServiceModel;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Service;

namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    /// <summary>
    /// Service channel that is asynchronous. It contains a safe channel that is accessed through the Invoke methods
    /// that handle all exceptions and retry service connect on communication error.
    /// This class is inherited for more specialized implementations where
    /// we can create callbacks or register for events.
    /// </summary>
    /// <typeparam name="T">Service contract interface.</typeparam>
    public abstract class ServiceChannelBase<T> where T : class
    {
        protected readonly IEvents Events;
        protected readonly ILog Log;
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private readonly Retry _retry;

        private SafeChannel<T> _channel;

        protected ServiceChannelBase(IEvents events, ILog log)
        {
            Events = events;
            Log = log;
            // Retries communication failures forever, two seconds apart, so a call waits until the
            // service comes back.
            _retry = new Retry()
                .SetNumOfRetries(int.MaxValue)
                .SetSleepInBetween(TimeSpan.FromSeconds(2))
                .WithLog(Log.Warn)
                .RetryOn(IsCommunicationException)
                .OnError(OnError);
        }

        protected abstract Task<SafeChannel<T>> CreateChannelAsync();

        /// <summary>
        /// Calls the service proxy.
        /// </summary>
        protected async Task<R> Invoke<R>(Func<T, Task<R>> serviceCall)
        {
            try
            {
                return await InternalInvoke(serviceCall);
            }
            catch (FaultException e)
            {
                throw new Domain.Exceptions.ServiceFaultException(e, Log.Error);
            }
            catch (EndpointNotFoundException e)
            {
                // Must come before the communication catch, since EndpointNotFoundException is a
                // CommunicationException and here means the service is not running.
                throw new Domain.Exceptions.ServiceNotRunningException(e, Log.Error);
            }
            catch (Exception e) when (IsCommunicationException(e))
            {
                throw new Domain.Exceptions.ServiceCommunicationException(e, Log.Error);
            }
        }

        /// <summary>
        /// Calls the service proxy.
        /// </summary>
        protected async Task Invoke(Func<T, Task> serviceCall)
        {
            await Invoke(async x =>
            {
                await serviceCall(x);
                // Adapts a call with no result to the generic path so both share retry and error
                // mapping.
                return new DalnoTro.Utils.Void();
            });
        }

        /// <summary>
        /// On error we must safely create a new channel.
        /// </summary>
        protected async Task<SafeChannel<T>> CreateOrGetChannel()
        {
            // Only a live, unfaulted channel is reused; null or faulted ones are replaced.
            if (_channel?.IsFaulted == false)
            {
                return _channel;
            }

            await CloseChannel();

            _channel = await CreateChannelAsync();
            // Subscribed only on a new channel, and removed in CloseChannel, so each channel has
            // exactly one handler.
            _channel.Faulted += OnChannelFaulted;

            return _channel;
        }

        private async Task OnError()
        {
            Events.PublishAndForget(new ServiceNotRunningEvent());

            await CloseChannel();
        }

        private async Task CloseChannel()
        {
            try
            {
                var channel = _channel;
                if (channel != null)
                {
                    // Cleared before closing so a fault raised during close does not see the old
                    // channel as current.
                    _channel = null;
                    channel.Faulted -= OnChannelFaulted;
                    await channel.CloseAsync();
                }
            }
            catch (Exception e)
            {
                // Close failures are only logged, so replacing a channel is never blocked by the
                // old one.
                Log.Error("Failed to close channel", e);
            }
        }

        private async Task<R> InternalInvoke<R>(Func<T, Task<R>> serviceCall)
        {
            // Calls are serialized: one service call or channel rebuild at a time over the shared
            // channel.
            using (await _asyncLock.LockAsync())
            {
                return await _retry.ThrowIfAllFail(async () =>
                {
                    var channel = await CreateOrGetChannel();
                    return await serviceCall(channel.Proxy);
                });
            }
        }

        /// <summary>
        /// Task run in background to recreate the channel in case of a communication exception.
        /// This needs to be run separately, because it must continue to re-create the channel 
        /// while in the middle of service communication call which can be invoked after the service restarts...
        /// </summary>
        private async void OnChannelFaulted(object sender, EventArgs e)
        {
            // It will retry, however log even if the retry fails since this method
            // is run in background thread that doesn't log exceptions.
            await _asyncLock.DoIfNotLocked(async () =>
            {
                try
                {
                    await _retry.ThrowIfAllFail(CreateOrGetChannel);
                }
                catch (Exception e)
                {
                    Log.Error($"OnChannelFaulted({typeof(T).Name}) unexpected exception while recreating channel", e);
                }
            });
        }
            
        /// <summary>
        /// ObjectDisposedException counts because a closed or aborted proxy throws it on use. A
        /// FaultException is the service's own answer, not a failed communication, so it does not.
        /// </summary>
        private static bool IsCommunicationException(Exception ex)
        {
            return ex is CommunicationException && !(ex is FaultException)
                || ex is TimeoutException
                || ex is ObjectDisposedException;
        }
    }
}
