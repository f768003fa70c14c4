/*
 * A line-based text channel to the OpenVPN management interface: connect, exchange lines, then
 * disconnect.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.OpenVPNNetworkSdk.Internal.Management
{
    internal interface IManagementStream
    {
        Task Connect(string host, ManagementPortGenerator portGenerator, CancellationToken cancellationToken);
        Task WriteLine(string message);
        /// <summary>
        /// The TCP implementation returns null when a socket read yields no text.
        /// </summary>
        Task<string> ReadLine(CancellationToken cancellationToken);
        void Disconnect();
    }
}
