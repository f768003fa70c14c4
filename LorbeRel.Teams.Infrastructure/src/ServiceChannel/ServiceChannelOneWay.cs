using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Events;

namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    /// <summary>
    /// Base for services reached by plain request calls with no callback registration.
    /// </summary>
    public abstract class ServiceChannelOneWay<T> : ServiceChannelBase<T>
        where T : class
    {
        private readonly IInprocChannelFactory _channelFactory;
        private readonly string _endpoint;

        protected ServiceChannelOneWay(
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
        /// Creates a new channel without registering for callbacks, since we're running
        /// to a different service (i.e. UI -> GUI) that we don't need to be notified of the callbacks.
        /// </summary>
        protected override Task<SafeChannel<T>> CreateChannelAsync()
        {
            // Channel creation is synchronous here; the task only fits the base class signature.
            return Task.FromResult(_channelFactory.Create<T>(_endpoint));
        }
    }
}
