using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.ServiceContracts;

namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    /// <summary>
    /// Base for duplex services: the subclass instance itself receives the service callbacks.
    /// </summary>
    public abstract class ServiceChannelWithCallback<T> : ServiceChannelBase<T>
        where T : class, IServiceWithCallback
    {
        private readonly IInprocChannelFactory _channelFactory;
        private readonly string _endpoint;

        protected ServiceChannelWithCallback(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            string endpoint)
            : base(events, log)
        {
            _channelFactory = channelFactory;
            _endpoint = endpoint;
        }

        /// <summary>
        /// Creates channel that is registered for callbacks from the service.
        /// </summary>
        protected override async Task<SafeChannel<T>> CreateChannelAsync()
        {
            // Passing this routes callbacks to the subclass, which must implement the callback
            // contract.
            var channel = _channelFactory.Create<T>(_endpoint, this);
            Log.Info($"Registering callback for '{_endpoint}'");
            // Runs on every recreated channel, so callbacks are registered again after the service
            // restarts; a failure here closes the channel and falls to the caller's retry.
            try
            {
                await channel.Proxy.RegisterCallback();
            }
            catch
            {
                await channel.CloseAsync();
                throw;
            }
            Log.Info($"Registered callback for '{_endpoint}'");
            return channel;
        }
    }
}
