/*
 * Wraps a WCF proxy. Callers use it through Proxy, and the same object, cast to
 * ICommunicationObject, supplies its state, its fault notification and its shutdown.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Infrastructure.ServiceChannel
{
    public class SafeChannel<T> where T : class
    {
        private readonly ICommunicationObject _channel;

        public SafeChannel(T instance)
        {
            Proxy = instance ?? throw new ArgumentNullException(nameof(instance));
            _channel = (ICommunicationObject)instance;
        }

        public event EventHandler Faulted
        {
            add => _channel.Faulted += value;
            remove => _channel.Faulted -= value;
        }

        public T Proxy { get; }

        public bool IsFaulted => _channel.State == CommunicationState.Faulted;

        public async Task CloseAsync()
        {
            try
            {
                await Task.Factory.FromAsync(
                    _channel.BeginClose,
                    _channel.EndClose,
                    new object()); // We do not need state
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                // A broken channel can raise communication and timeout errors when it closes.
                // These errors abort the channel and are swallowed. Any other error also aborts
                // the channel but is then rethrown.
                _channel.Abort();
            }
            catch (Exception)
            {
                _channel.Abort();
                throw;
            }
        }
    }
}
