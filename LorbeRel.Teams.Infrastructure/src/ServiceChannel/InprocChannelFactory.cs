/*
 * Builds WCF client proxies that talk over named pipes on the local machine and wraps each one in
 * a SafeChannel. The overload that takes a callback object builds a duplex channel, whose
 * InstanceContext receives the service's calls. The other overload builds a plain one-way channel.
 */
using System.ServiceModel;

namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    public class InprocChannelFactory : IInprocChannelFactory
    {
        public SafeChannel<T> Create<T>(string endpoint, object callback)
            where T : class
        {
            var channel = new DuplexChannelFactory<T>(
                new InstanceContext(callback),
                new NetNamedPipeBinding(),
                GetEndPointAddress(endpoint))
                .CreateChannel();

            return new SafeChannel<T>(channel);
        }

        public SafeChannel<T> Create<T>(string endpoint) where T : class
        {
            var channel = new ChannelFactory<T>(
                new NetNamedPipeBinding(),
                GetEndPointAddress(endpoint))
                .CreateChannel();

            return new SafeChannel<T>(channel);
        }

        private static EndpointAddress GetEndPointAddress(string endpointName)
        {
            return new EndpointAddress("net.pipe://localhost/" + endpointName);
        }
    }
}
