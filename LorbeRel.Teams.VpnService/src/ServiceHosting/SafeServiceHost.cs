using System;
using System.ServiceModel;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// The service side of LorbeRel.Teams.Infrastructure's SafeChannel: closing never leaves the host half open.
    /// </summary>
    public class SafeServiceHost : IDisposable
    {
        private readonly ServiceHost _host;

        public SafeServiceHost(ServiceHost host)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public void Open() => _host.Open();

        public void Dispose()
        {
            try
            {
                _host.Close();
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                // A host that failed to close gracefully is aborted so its resources are freed;
                // these errors are swallowed.
                _host.Abort();
            }
            catch (Exception)
            {
                // Anything else still aborts the host but is rethrown.
                _host.Abort();
                throw;
            }
        }
    }
}
